/*
 * Code-behind that binds the card registration page to a CardNumberEnterVM taken from
 * VariableCachedData once the base initialization has run.
 */
using System;
using Dispatcher.Controls;
using Dispatcher.Xaml.MoneyTransfers.ViewModels;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для CardRegistration.xaml
    /// </summary>
    public partial class CardRegistration
    {
        public CardRegistration()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The model comes from VariableCachedData rather than being built here, so its
            // lifetime is decided by that cache.
            var model = VariableCachedData.ModelFor<CardNumberEnterVM>();
            DataContext = model;
        }

    }
}
