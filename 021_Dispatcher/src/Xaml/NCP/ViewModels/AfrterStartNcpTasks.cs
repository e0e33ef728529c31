/*
 * Runs an optional follow-up step after an NCP starts, chosen by payment method id from a static
 * table. Only ByQrNbu has an entry. Its step sets each client service's cash sums to its pay sum
 * with commission, then pays and delivers the services.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Dispatcher.Context;
using log4net;

namespace Dispatcher.Xaml.NCP.ViewModels;

public static class AfrterStartNcpTasks
{
    private static readonly ILog Logger = LogManager.GetLogger("AfrterStartNcpTasks");

    public static readonly IDictionary<int, Func<bool>> AfterStartTasks = new Dictionary<int, Func<bool>>
    {
        {(int) PaymentProcessings.ByQrNbu, AfterQrNbu }
    };

    public static bool AfterStartNcp(int payMethodId)
    {
        // An id with no entry counts as success: any id other than ByQrNbu returns true and runs
        // nothing.
        return !AfterStartTasks.TryGetValue(payMethodId, out Func<bool> task) || task();
    }

    public static bool AfterQrNbu()
    {
        try
        {
            foreach (var clientService in ModuleContext.ClientServiceManager.ClientServices)
            {
                // Chained assignment: PaySumWithCommission goes to TotalCashSum, then to
                // UserMoneyCash.
                clientService.UserMoneyCash = clientService.TotalCashSum = clientService.PaySumWithCommission;
            }
            ModuleContext.PaymentsReceiver.PayClientServices(StatusCodes.AuthTransactionTimeoutExceeded);
            ModuleContext.PaymentsReceiver.DeliverPayments();
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from these steps is logged and turns into false.
            Logger.Error(ex);
        }
        return false;
    }
}
