/*
 * Builds the rows of payment details shown for the client service manager's current service. Rows
 * are localized, sorted and published through ItemsSource. Update runs once on initialization and
 * again whenever the language context reports a change to its BindablePath property. When details
 * do not all fit, DetailsBtnVisibility is shown; the ShowPaymentDetails command then opens the
 * full requisites box for the same current service.
 */
namespace Dispatcher.Controls.Primitive
{
	using Base;
	using Controls.Commands;
	using Interfaces;
	using Interfaces.ClientService;
	using Interfaces.Language;
	using Interfaces.UI;

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;

	using Garvifen.BusinessObjects;

	using Utilities;

	public class PaymentDetailsDisplayer : BaseControl
	{
		static PaymentDetailsDisplayer()
		{
			ItemsSourceProperty = DependencyProperty.Register(
				"ItemsSource",
				typeof(IEnumerable<DetailsData>),
				typeof(PaymentDetailsDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback)
				);

			DetailsBtnVisibilityProperty = DependencyProperty.Register(
				"DetailsBtnVisibility",
				typeof(Visibility),
				typeof(PaymentDetailsDisplayer),
				new PropertyMetadata(Visibility.Collapsed, PropertyChangedCallback)
				);

			ShowPaymentDetailsProperty = DependencyProperty.Register(
				"ShowPaymentDetails",
				typeof(ICommand),
				typeof(PaymentDetailsDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback)
				);

			MaxDetailsCountProperty = DependencyProperty.Register(
				"MaxDetailsCount",
				typeof(int),
				typeof(PaymentDetailsDisplayer),
				new PropertyMetadata(5, PropertyChangedCallback)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(PaymentDetailsDisplayer), new FrameworkPropertyMetadata(typeof(PaymentDetailsDisplayer)));
		}

		/// <summary>
		/// Entries under these keys are flagged IsMessage. Unless they carry their own SortOrder,
		/// they get priority -100, which sorts them below the other rows.
		/// </summary>
		private readonly string[] MessegeDetailsKeys = { "display_data_override", "familnyj_message", "_display_data_" };

		private readonly IClientServiceManager _clientServiceManager  = DependencyManager.Resolve<IClientServiceManager>();
		private readonly IUIManager _uiManager = DependencyManager.Resolve<IUIManager>();

		/// <summary>
		/// This is read on each access. It is null when the manager did not resolve or has no
		/// current item, and Update then does nothing.
		/// </summary>
		private IClientService _currentService
		{
			get { return _clientServiceManager?.CurrentItem; }
		}

		protected ILanguageContext LanguageContext
		{
			get { return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>()); }
		}

		public IEnumerable<DetailsData> ItemsSource
		{
			get { return (IEnumerable<DetailsData>)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public Visibility DetailsBtnVisibility
		{
			get { return (Visibility)GetValue(DetailsBtnVisibilityProperty); }
			set { SetValue(DetailsBtnVisibilityProperty, value); }
		}

		public ICommand ShowPaymentDetails
		{
			get { return (ICommand)GetValue(ShowPaymentDetailsProperty); }
			set { SetValue(ShowPaymentDetailsProperty, value); }
		}

		public int MaxDetailsCount
		{
			get { return (int)GetValue(MaxDetailsCountProperty); }
			set { SetValue(MaxDetailsCountProperty, value); }
		}

		private ILanguageContext _languageContext;

		public static readonly DependencyProperty ItemsSourceProperty;

		public static readonly DependencyProperty DetailsBtnVisibilityProperty;

		public static readonly DependencyProperty ShowPaymentDetailsProperty;

		public static readonly DependencyProperty MaxDetailsCountProperty;

		public PaymentDetailsDisplayer()
		{
			// The handler is removed on unload so the language context no longer references this
			// control, and attached again when the control is loaded again.
			Loaded += PaymentDetailsDisplayer_Loaded;
			Unloaded += PaymentDetailsDisplayer_Unloaded;

			ShowPaymentDetails = new RelayCommand(ExecuteShowPaymentDetails);

			// The handler is attached here, before loading. Loaded removes it before adding it
			// again, so it is never attached twice.
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged += OnLanguageChanged;
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			Update();
		}

		private void PaymentDetailsDisplayer_Loaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged -= OnLanguageChanged;
				LanguageContext.PropertyChanged += OnLanguageChanged;
			}
			// The Unloaded handler detaches itself, so each load adds it back; removing it first
			// keeps only one copy attached.
			Unloaded -= PaymentDetailsDisplayer_Unloaded;
			Unloaded += PaymentDetailsDisplayer_Unloaded;
		}

		private void PaymentDetailsDisplayer_Unloaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged -= OnLanguageChanged;
			}
			Unloaded -= PaymentDetailsDisplayer_Unloaded;
		}

		public void Update()
		{
			if (_currentService == null)
				return;

			var detailsData = new List<DetailsData>();

			var displayDetails = _currentService.DisplayDetails;

			// The button is shown if there are more entries than MaxDetailsCount (default 5), if
			// any value is longer than 19 characters, or if any entry is full-details only. Update
			// only ever sets Visible here, never Collapsed.
			if (displayDetails.Count > MaxDetailsCount || 
				displayDetails.Any(x => x.Value.Value.Length > 19) ||
				displayDetails.Any(x => x.Value.ShowOnlyOnFullDetails.GetValueOrDefault()))
			{
				DetailsBtnVisibility = Visibility.Visible;
			}

			// Получение списка данных для отображения.
			var listToVisualize = displayDetails.Where(x => !x.Value.ShowOnlyOnFullDetails.GetValueOrDefault()).Take(MaxDetailsCount);
			// Example: 7 entries, one of them full-details only, leave 6 after the filter, and
			// Take(5) keeps the first 5 in dictionary order. Rows dropped below can leave fewer
			// than 5.
			foreach (var keyValue in listToVisualize)
			{
				// The localized parameter may itself be marked full-details only. Such an entry is
				// skipped and the button is shown. Entries with no localized parameter, or an
				// empty LocalizedUid, are dropped without a row.
				var detail = ParameterLocalizer.GetLocalizedParameter(keyValue.Key, keyValue.Value.DisplayKey, keyValue.Value.Uid);
				if (detail != null)
				{
					if (detail.ShowOnlyOnFullDetails.GetValueOrDefault())
					{
						DetailsBtnVisibility = Visibility.Visible;
						continue;
					}
				}

				if (string.IsNullOrEmpty(detail?.LocalizedUid))
					continue;

				var isMessage = MessegeDetailsKeys.Contains(keyValue.Key);

				// The entry's own SortOrder wins. Otherwise message keys get -100 and other keys
				// get the localized parameter's Priority. Leading whitespace is trimmed from the
				// value.
				detailsData.Add(new DetailsData
				{
					Name = detail.LocalizedUid,
					Key = keyValue.Key,
					Value = keyValue.Value.Value.TrimStart(),
					Priority = keyValue.Value.SortOrder ?? (isMessage ? -100 : detail.Priority),
					IsMessage = isMessage,
				});
			}

			// Сортировка.
			detailsData = detailsData.OrderByDescending(x => x.Priority.GetValueOrDefault()).ToList();

			// The sort is descending and a null priority counts as 0. Example: priorities 10, null
			// and -100 order as 10, null, -100, so the -100 row is marked IsLast.
			if (detailsData.Any()) 
			{
				detailsData.Last().IsLast = true;
			}
			// A new list is assigned on every update, so bindings see a new ItemsSource each time.
			ItemsSource = detailsData;
		}

		private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to the context's BindablePath property rebuilds the rows; other
			// property changes are ignored.
			if (e.PropertyName == LanguageContext.BindablePath)
			{
				Update();
			}
		}

		private void ExecuteShowPaymentDetails(object obj)
		{
			// The current service is read at execution time, so the box shows whichever service is
			// current then.
			_uiManager.ShowRequisitesBox(_currentService);
		}
	}

	public class DetailsData
	{
		public string Name { get; set; }

		public string Key { get; set; }

		public string Value { get; set; }

		public int? Priority { get; set; }

		public bool IsLast { get; set; }

		public bool IsMessage { get; set; }
	}
}
