/*
 * Handles a panel listing services, with groups, a button view and search. One routed handler on
 * the panel catches Clicked events bubbling up from child controls. For each service button it
 * records a statistic source and then shows that service. The back action unwinds step by step
 * through a shared services page context: button view first, then a selected category group, then
 * a caller-supplied action, else closing the dialog.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using static Dispatcher.Context.ModuleContext;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Xaml.Search;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Statistic;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for MultiplyServicesShow.xaml
    /// </summary>
    public partial class MultiplyServicesShowClass
    {
        public Action BackButtonAction;

        /// <summary>
        /// The field holds the context object read from ServiceContext when the panel is created.
        /// Both the group list and the back logic act on it.
        /// </summary>
        private readonly PageContext.ServicesPageContext context = ServiceContext.MultipleServicesContext;

        private readonly RoutedEventHandler serviceButtonClickedHandler;
        public bool IsServiceForRest
        {
            get
            {
                // This is true whenever the global "ValidationForCommunalChangeService" variable
                // exists. The getter has no backing field, so bindings only refresh when a change
                // notification is raised.
                return ModuleContext.ClientServiceManager.GlobalVariables.HasVariable<Variable>("ValidationForCommunalChangeService");
            }

        }
        public MultiplyServicesShowClass()
        {
            InitializeComponent();

            // The delegate is stored so the exact same instance can be passed to RemoveHandler.
            serviceButtonClickedHandler = ServiceButtonClicked;
            AddHandler(BaseControl.ClickedEvent, serviceButtonClickedHandler);
            NotifyPropertyChanged("IsServiceForRest");
        }

        ~MultiplyServicesShowClass()
        {
            RemoveHandler(BaseControl.ClickedEvent, serviceButtonClickedHandler);
        }

        private void ServiceButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // Clicks from controls other than ServiceButton pass through without action.
            var keyEmulator = routedEventArgs.OriginalSource as ServiceButton;

            if (keyEmulator != null)
            {
                SetServiceStatisticType(routedEventArgs.OriginalSource);

                Helpers.UIDispatcher.ShowService(keyEmulator);
            }
        }

        private static void SetServiceStatisticType(object originalSource)
        {
            // TopServiceButton maps to TopButtons and MainBigServiceButton to MainButtons; any
            // other service button stays None.
            var serviceStatisticType = ServiceStatisticType.None;

            if (originalSource is TopServiceButton)
            {
                serviceStatisticType = ServiceStatisticType.TopButtons;
            }
            else if (originalSource is MainBigServiceButton)
            {
                serviceStatisticType = ServiceStatisticType.MainButtons;
            }

            // A source is written only when none is stored yet, or the stored one is None. After a
            // top button click stores TopButtons, a later main button click is ignored. After a
            // plain button stores None, a later top button click is recorded.
            if (ModuleContext.StatisticAccounter.HasVariable("ServiceSourceStatistic") &&
                        !ModuleContext.StatisticAccounter.HasVariable("ServiceSourceStatistic", ServiceStatisticType.None)) return;
            ModuleContext.StatisticAccounter.AddVariable("ServiceSourceStatistic", (int)serviceStatisticType);
        }

        private void GroupsListBoxMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            context.IsButtonView = false;
        }

        private void SwitchToServices(object sender, RoutedEventArgs e)
        {
            // The context first tries to leave the button view. Only when that returns false does
            // Back move on to the group, the caller's action or closing the dialog.
            if (!context.ReturnFromButtonView())
            {
                if (context.IsCategoryGroupSelected)
                {
                    context.ResetGroup();
                }
                else if (BackButtonAction!=null)
                {
                    BackButtonAction?.Invoke();
                }
                else
                {
                    Helpers.UIDispatcher.CloseDialogWindow();
                }
            }
        }
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Search opens as a popup through the message-box mechanism rather than as a page.
            UiManager.ShowMessageBox(new SearchPopup());
        }
    }
}
