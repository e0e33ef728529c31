/*
 * Builds a short list of labelled payment details from the first entry of Payments and publishes
 * it through ItemsSource for the control's template. Update is the only builder. It runs when
 * Payments changes, when the control loads, and when the language context reports a change to its
 * bindable path, so the labels follow the current language. The blacklist comes from a database
 * details manager that is resolved once and shared by every instance. The details button opens the
 * requisites box for whichever client service is current at the moment of the click.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls.Base;
using Interfaces.DB;
using Interfaces.Language;
using Utilities;
using Utilities.ExtensionHelpers;
using Interfaces.ClientService;
using Interfaces.UI;
using Garvifen.BusinessObjects.Payments;
using Dispatcher.Controls.Commands;

namespace Dispatcher.Controls.Primitive
{
	public class InfoPaymentDetailsDisplayer : BaseControl
	{
		private ILanguageContext _languageContext;
		private readonly IClientServiceManager _clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();
		private readonly IUIManager _uiManager = DependencyManager.Resolve<IUIManager>();
		private static IDBDetailsManager _detailsProvider;

		static InfoPaymentDetailsDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(InfoPaymentDetailsDisplayer),
				new FrameworkPropertyMetadata(typeof(InfoPaymentDetailsDisplayer)));
		}

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register(
				"ItemsSource",
				typeof(IEnumerable<DetailsData>),
				typeof(InfoPaymentDetailsDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty PaymentsProperty =
			DependencyProperty.Register(
				"Payments",
				typeof(IEnumerable<Payment>),
				typeof(InfoPaymentDetailsDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty DetailsBtnVisibilityProperty =
			DependencyProperty.Register(
				"DetailsBtnVisibility",
				typeof(Visibility),
				typeof(InfoPaymentDetailsDisplayer),
				new PropertyMetadata(Visibility.Collapsed, PropertyChangedCallback));

		public static readonly DependencyProperty ShowPaymentDetailsProperty =
		 DependencyProperty.Register(
				"ShowPaymentDetails",
				typeof(ICommand),
				typeof(InfoPaymentDetailsDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback));

		private IClientService _currentService => _clientServiceManager?.CurrentItem;

		protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

		private static IDBDetailsManager DetailsProvider => _detailsProvider ?? (_detailsProvider = DependencyManager.Resolve<IDBDetailsManager>());

		/// <summary>
		/// Recomputed on each access: the stored blacklist keys merged with the default list, with
		/// duplicates removed by Union.
		/// </summary>
		private List<string> BlackListDatails => DetailsProvider.GetBlacklistDetailsKeys().Union(DetailsProvider.BlackListOfPaymentDetailsDefault).ToList();

		public IEnumerable<DetailsData> ItemsSource
		{
			get => (IEnumerable<DetailsData>) GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public IEnumerable<Payment> Payments
		{
			get => (IEnumerable<Payment>) GetValue(PaymentsProperty);
			set => SetValue(PaymentsProperty, value);
		}

		public Visibility DetailsBtnVisibility
		{
			get => (Visibility) GetValue(DetailsBtnVisibilityProperty);
			set => SetValue(DetailsBtnVisibilityProperty, value);
		}

		public ICommand ShowPaymentDetails
		{
			get => (ICommand) GetValue(ShowPaymentDetailsProperty);
			set => SetValue(ShowPaymentDetailsProperty, value);
		}

		public InfoPaymentDetailsDisplayer()
		{
			// Set as a local value in the constructor, so a command assigned or bound from outside
			// later replaces this one.
			ShowPaymentDetails = new RelayCommand(ExecuteShowPaymentDetails);

			Loaded += (s, e) =>
			{
				if (LanguageContext != null)
				{
					// Removing before adding keeps a single handler when Loaded fires again
					// without an Unloaded in between.
					LanguageContext.PropertyChanged -= OnLanguageChanged;
					LanguageContext.PropertyChanged += OnLanguageChanged;
					Update();
				}
			};
			Unloaded += (s, e) =>
			{
				if (LanguageContext != null)
				{
					LanguageContext.PropertyChanged -= OnLanguageChanged;
				}
			};
		}

		public void Update()
		{
			var payment = Payments?.FirstOrDefault();
			// With no payment the method returns before touching ItemsSource, so the previously
			// built rows stay displayed.
			if (payment == null) return;

			var maskedProperties = payment.Properties.GetMaskedProperties(BlackListDatails);
			// A serv_name already in the masked set is kept; otherwise the payment's service name
			// fills it, still subject to the seven-entry cut below.
			if (!maskedProperties.ContainsKey("serv_name"))
			{
				maskedProperties.Add("serv_name", payment.ServiceNane);
			}

			var details = new List<DetailsData>();

			var unpaidAmountLoc = ParameterLocalizer.GetLocalizedParameter("unpaid_amount");

			var payIdLoc = ParameterLocalizer.GetLocalizedParameter("pay_id");

			//первые два, не важно какие значения могут быть, захардкодены
			details.Add(new DetailsData() { Name = unpaidAmountLoc.LocalizedUid, Value = $"{payment.PayAmount.ToString("N2", ConverterHelper.Culture)} грн", Priority = -100 });
			details.Add(new DetailsData() { Name = payIdLoc.LocalizedUid, Value = $"{payment.PayID}", Priority = 1000 });

			// Only the first seven enumerated entries are considered, and those without a
			// localized label are dropped afterwards, so fewer than seven extra rows can appear.
			foreach (var maskedProperty in maskedProperties.Take(7))
			{
				var paramLoc = ParameterLocalizer.GetLocalizedParameter(maskedProperty.Key);
				if (!string.IsNullOrEmpty(paramLoc.LocalizedUid))
				{
					details.Add(new DetailsData() { Name = paramLoc.LocalizedUid, Value = $"{maskedProperty.Value.TrimStart()}", Priority = paramLoc.Priority });
				}
			}

			// Higher priority comes first: with one extra row of priority 5 the order is pay_id
			// (1000), that row, then the unpaid amount (-100).
			details = details.OrderByDescending(x => x.Priority).ToList();

			if (details.Any())
			{
				// The list always holds at least the two fixed rows here, so the last-row flag is
				// always set.
				details.Last().IsLast = true;
			}

			ItemsSource = details;
		}

		private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == LanguageContext.BindablePath)
			{
				Update();
			}
		}

		private void ExecuteShowPaymentDetails(object obj)
		{
			// The service is read when the command runs, and is null if no client service manager
			// was resolved.
			_uiManager.ShowRequisitesBox(_currentService);
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs e)
		{
			// Rebuilds only when Payments changes; every change is still passed on to the base
			// implementation.
			if (e.Property.Name == "Payments")
			{
				Update();
			}
			base.OnPropertyUpdated(e);
		}
	}
}
