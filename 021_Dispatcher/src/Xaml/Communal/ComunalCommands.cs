using System;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    /// <summary>
    /// Commands of the communal bill pages. The page commands take the utility (or the bill) they
    /// open as their parameter, and keep the current page in the history.
    /// </summary>
    public static class ComunalCommands
    {
        /// <summary>Ticks or unticks a utility of the bill for payment.</summary>
        public static readonly ICommand SelectToPay = new RelayCommand(o =>
        {
            if (o is CommunalUtility utility)
            {
                utility.UtilityToPay = !utility.UtilityToPay;
            }
        });

        public static readonly ICommand GoToCounterEditPage = LoadPageFor<CommunalUtility>(utility => new CounterEditPage(utility));

        public static readonly ICommand GoToAmountEnterPage = LoadPageFor<CommunalUtility>(utility => new EnterAmountPage(utility));

        public static readonly ICommand GoToDetailsPage = LoadPageFor<CommunalUtility>(utility => new CommunalDetailsPage(utility));

        /// <summary>Opens the period page as a dialog over the bill: its Save and timeout close the dialog.</summary>
        public static readonly ICommand GoToEnterPeriodPage = new RelayCommand(o =>
        {
            if (o is CommunalInfo communalInfo)
            {
                UIDispatcher.ShowMessageBox(new PeriodEnterPage(communalInfo));
            }
        });

        /// <summary>A command that opens the page made for its parameter; other parameters are ignored.</summary>
        private static ICommand LoadPageFor<T>(Func<T, Page> createPage) where T : class
        {
            return new RelayCommand(o =>
            {
                if (o is T parameter)
                {
                    UIDispatcher.LoadPage(createPage(parameter), true);
                }
            });
        }
    }
}
