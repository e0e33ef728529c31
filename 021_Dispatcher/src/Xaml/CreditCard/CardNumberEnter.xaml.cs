/*
 * Shows the card-number entry page: once initialised it closes the kiosk lock, clears earlier
 * validation variables and binds a cached CardNumberEnterVM as its data context, while rejecting
 * the dialog returns to the default page.
 */
using System;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.CreditCard
{
	/// <summary>
	/// Interaction logic for CardNumberEnter.xaml
	/// </summary>
	public partial class CardNumberEnter
	{
		public CardNumberEnter()
		{
			this.InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			RequisitesValidator.CloseKioskLock();
			ClientService.ClearValidationVariables();

			var viewModel = VariableCachedData.ModelFor<CardNumberEnterVM>();
			DataContext = viewModel;
		}

		protected override void DialogReject(object sender)
		{
			UIDispatcher.LoadDefaultPageWithService();
		}
	}
}
