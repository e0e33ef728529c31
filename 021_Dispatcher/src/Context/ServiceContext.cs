/*
 * Holds two fixed page layouts for service lists, a plain one and a cart one, each created once
 * and handed out as the same shared instance.
 */
using Dispatcher.PageContext;

namespace Dispatcher.Context
{
    public static class ServiceContext
    {
        private static readonly ServicesPageContext ServicePageContext = new ServicesPageContext
        {
            PageSize = 20,
            PageSizeOffset = 5,
            ColumnCount = 5,
            DisplayGroupCount = 10,
            IncludePayoutService = true
        };

        /// <summary>
        /// Cart layout: 15 items per page against 20, 12 display groups against 10, a big button
        /// among main services, and no payout service.
        /// </summary>
        private static readonly ServicesPageContext MultipleServicePageContext = new ServicesPageContext
        {
            PageSize = 15,
            PageSizeOffset = 5,
            ColumnCount = 5,
            DisplayGroupCount = 12,
            IncludeBigButtonInMainServices = true,
            IncludePayoutService = false,
            IsCart = true
        };

        /// <summary>
        /// Returns the shared object, so a change to one of its writable properties is seen by
        /// every later caller.
        /// </summary>
        public static ServicesPageContext ServicesContext => ServicePageContext;

        public static ServicesPageContext MultipleServicesContext => MultipleServicePageContext;
    }
}
