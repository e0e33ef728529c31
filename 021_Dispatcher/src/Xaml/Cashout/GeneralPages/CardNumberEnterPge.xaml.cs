/*
 * On initialization, closes any kiosk lock, clears the client service's validation variables and
 * binds the page to the CardNumberEnterViewModel obtained from VariableCachedData.
 */
namespace Dispatcher.Xaml.Cashout.GeneralPages
{
    using System;

    using Dispatcher.Controls;
    using Dispatcher.Xaml.Cashout.GeneralPages.ViewModels;

    public partial class CardNumberEnterPge : Dispatcher.Controls.Page
    {
        public CardNumberEnterPge()
        {
            this.InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            RequisitesValidator.CloseKioskLock(null);
            this.ClientService.ClearValidationVariables();
            var pageVM = VariableCachedData.ModelFor<CardNumberEnterViewModel>();
            this.DataContext = pageVM;
        }
    }
}
