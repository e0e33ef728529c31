/*
 * Builds the rows of commission text for one payment service and publishes them through
 * ItemsSource for the control's style to show. The service comes from CurrentService, and Update
 * turns the commissions in force right now into VisualComission rows, sorted by lower bound, with
 * the used commission's row marked selected and the final row marked last. Update runs from the
 * constructor, after each accepted bill, when the language context's BindablePath property
 * changes, and when ExactService, ExactServiceInfo or PayAmonut change while the control is
 * visible. The language and bill handlers are attached in the constructor, re-attached on Loaded
 * and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Dispatcher.Controls.Base;
using Interfaces.ClientService;
using Interfaces.Language;
using Interfaces.PaymentReceiver;
using Interfaces.UI;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities;

namespace Dispatcher.Controls.Primitive
{
	public class ComissionGrid : BaseControl
	{
		#region Private

		/// <summary>
		/// Cache for LanguageContext; it stays null until the first read.
		/// </summary>
		private ILanguageContext _languageContext;

		/// <summary>
		/// Resolved during field initialisation, before the constructor body runs, so Update can
		/// already use it from the constructor; CurrentService falls back to its CurrentItem.
		/// </summary>
		private readonly IClientServiceManager
			_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>();

		/// <summary>
		/// Source of BillAccepted; it may resolve to null, so every subscription checks it first.
		/// </summary>
		private readonly IPaymentsReceiver _paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>();

		#endregion

		#region Конструкторы

		/// <summary>
		/// Every property shares the base PropertyChangedCallback; IsShown defaults to true and the
		/// others default to null.
		/// </summary>
		static ComissionGrid()
		{
			ExactServiceProperty = DependencyProperty.Register("ExactService", typeof(IClientService),
				typeof(ComissionGrid),
				new PropertyMetadata(null, PropertyChangedCallback));
			ExactServiceInfoProperty = DependencyProperty.Register("ExactServiceInfo", typeof(ServiceInfo),
				typeof(ComissionGrid),
				new PropertyMetadata(null, PropertyChangedCallback));
			IsShownProperty = DependencyProperty.Register("IsShown", typeof(bool?), typeof(ComissionGrid),
				new PropertyMetadata(true, PropertyChangedCallback));
			PayAmonutProperty = DependencyProperty.Register("PayAmonut", typeof(decimal?),
				typeof(ComissionGrid),
				new PropertyMetadata(null, PropertyChangedCallback));
			ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<VisualComission>),
				typeof(ComissionGrid), new PropertyMetadata(null, PropertyChangedCallback));
			SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(Object),
				typeof(ComissionGrid), new PropertyMetadata(null, PropertyChangedCallback));
			// Points the default style key at this type, so WPF looks up the theme style written
			// for ComissionGrid rather than the base control's style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ComissionGrid),
				new FrameworkPropertyMetadata(typeof(ComissionGrid)));
		}

		/// <summary>
		/// These handlers are attached here and on each Loaded, and removed on Unloaded. Update runs
		/// once before any property is set, so it sees the manager's current item.
		/// </summary>
		public ComissionGrid()
		{
			if (LanguageContext != null)
				LanguageContext.PropertyChanged += OnLanguageChanged;
			if (_paymentsReceiver != null)
				_paymentsReceiver.BillAccepted += OnBillAccepted;
			Update();
			Loaded += ComissionGridLoaded;
			Unloaded += ComissionGridUnloaded;
		}

		/// <summary>
		/// Removing before adding keeps exactly one subscription, even when the constructor already
		/// attached it or Loaded fires again after an unload.
		/// </summary>
		private void ComissionGridLoaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged -= OnLanguageChanged;
				LanguageContext.PropertyChanged += OnLanguageChanged;
			}
			if (_paymentsReceiver != null)
			{
				_paymentsReceiver.BillAccepted -= OnBillAccepted;
				_paymentsReceiver.BillAccepted += OnBillAccepted;
			}
			// The Unloaded handler removes itself, so it is put back here for the next unload.
			Unloaded -= ComissionGridUnloaded;
			Unloaded += ComissionGridUnloaded;
		}

		private void OnBillAccepted(object sender, PaymentEventArgs e)
		{
			// The rebuild is handed to Run.OnUiThread at Normal priority instead of running on the
			// thread that raised BillAccepted, because Update sets a dependency property of this
			// control.
			Run.OnUiThread(
				null,
				() =>
				{
					Update();
				}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Detaches both external handlers, so the language context and the payment receiver stop
		/// calling Update on this control while it is out of the tree.
		/// </summary>
		private void ComissionGridUnloaded(object sender, RoutedEventArgs e)
		{
			Unloaded -= ComissionGridUnloaded;
			if (LanguageContext != null)
				LanguageContext.PropertyChanged -= OnLanguageChanged;
			if (_paymentsReceiver != null)
				_paymentsReceiver.BillAccepted -= OnBillAccepted;
		}

		private void OnLanguageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change of the property named by BindablePath triggers a rebuild, because the
			// row texts are built from translated strings.
			if (e.PropertyName == LanguageContext.BindablePath)
				Update();
		}

		#endregion

		#region Public

		/// <summary>
		/// Resolved on first use and cached; if resolution yields null, the next read tries again.
		/// </summary>
		protected ILanguageContext LanguageContext
		{
			get { return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>()); }
		}

		#endregion

		#region Свойства

		#region ExactServiceProperty

		public static readonly DependencyProperty ExactServiceProperty;

		/// <summary>
		/// Если установлено, то отображает информацию для заданного сервиса, если не установлено - для текущего сервиса из менеджера
		/// </summary>
		public IClientService ExactService
		{
			get { return (IClientService) GetValue(ExactServiceProperty); }
			set { SetValue(ExactServiceProperty, value); }
		}

		#endregion

		#region ExactServiceInfoProperty

		public static readonly DependencyProperty ExactServiceInfoProperty;

		/// <summary>
		/// Если установлено, то отображает информацию для заданного сервиса, если не установлено - для текущего сервиса из менеджера
		/// </summary>
		public ServiceInfo ExactServiceInfo
		{
			get { return (ServiceInfo) GetValue(ExactServiceInfoProperty); }
			set { SetValue(ExactServiceInfoProperty, value); }
		}

		#endregion

		#region IsShown

		public static readonly DependencyProperty IsShownProperty;

		/// <summary>
		/// Если установлено, то показывает либо скрывает комиссионный блок, иначе ориентируется на наличие списка комиссий
		/// </summary>
		public bool? IsShown
		{
			get { return (bool?) GetValue(IsShownProperty); }
			set { SetValue(IsShownProperty, value); }
		}

		#endregion
		
		#region PayAmonutProperty

		public static readonly DependencyProperty PayAmonutProperty;
		/// <summary>
		/// Показывает действующую комиссии для категории и для суммы оплаты
		/// </summary>
		public decimal? PayAmonut
		{
			get { return (decimal?)GetValue(PayAmonutProperty); }
			set { SetValue(PayAmonutProperty, value); }
		}

		#endregion

		#region ItemsSourceProperty

		/// <summary>
		/// Precedence: ExactServiceInfo as is, else the Service of ExactService, else the Service
		/// of the manager's CurrentItem. With none of these available the access throws, and the
		/// exception lands in Update's catch.
		/// </summary>
		private ServiceInfo CurrentService
		{
			get
			{
				return (ExactServiceInfo ?? (ExactService ?? _clientServiceManager.CurrentItem).Service);
			}
		}

		/// <summary>
		/// Builds one row. With no commission it returns a single row for the service's whole pay
		/// range, already selected and last; otherwise the text joins the amount range with a fixed
		/// sum, a percentage rate, or both.
		/// </summary>
		private VisualComission GetTextComission(Commission comission = null)
		{
			// A missing service limit counts as 0, and the same value fills a commission's open
			// bound below.
			var minPaySum = CurrentService.Service.PayMin ?? 0;
			var maxPaySum = CurrentService.Service.PayMax ?? 0;
			var comissionSumAddition = string.Empty;
			var commissionRateAddition = new StringBuilder();

			// The translated range format receives the lower and upper sums as {0} and {1}; the
			// short format receives only the lower sum.
			var forSumRangeFormatter = LanguageContext.Translate(1648) + " – ";
			var ltSumFormatter = LanguageContext.Translate(2419);

			Func<decimal, decimal, string> getBetweenTranslation = (min, max) =>
				string.Format(forSumRangeFormatter, Common.FormatNumber(min), Common.FormatNumber(max));

			// Whole values are formatted with "N0" and other values with FormatNumber's default,
			// so 100 and 2.5 take different paths; the helper also formats sums and rates, not
			// only lower bounds.
			Func<decimal, string, string> getBetweenTranslationShort = (min, format) =>
				string.Format(format, min % 1 == 0 ? Common.FormatNumber(min, "N0") : Common.FormatNumber(min));

			if (comission == null)
			{
				var rubleTranslation = LanguageContext.Translate(445);
				return new VisualComission
				{
					TextView = getBetweenTranslation(minPaySum, maxPaySum) + rubleTranslation,
					IsSelected = true,
					IsLast = true
				};
			}

			// Open bounds take the service limits: with AmountFrom null and PayMin 10, the row
			// starts at 10.
			var amountFrom = comission.AmountFrom ?? minPaySum;
			var amountTo = comission.AmountTo ?? maxPaySum;
			var amountText = getBetweenTranslation(amountFrom, amountTo);
			var amountTextShort = getBetweenTranslationShort(amountFrom, ltSumFormatter);

			if (comission.CommissionSum != null)
				comissionSumAddition = getBetweenTranslationShort(comission.CommissionSum.Value, "{0}") + " " + LanguageContext.Translate(206);

			if (comission.CommissionRate != null)
			{
				// Rates are fractions scaled to percent: 0.02 becomes 2.00, which has no remainder
				// mod 1 and is formatted with "N0", while 0.015 becomes 1.5 and keeps its
				// fraction; the rate is null-checked above, so the ?? 0 never applies.
				commissionRateAddition.Append(getBetweenTranslationShort((comission.CommissionRate ?? 0) * 100, "{0}") + "%");
				// Each cap is appended after a comma, with its translated label before the amount
				// and the translated currency text after it.
				if (comission.CommissionMin != null)
					commissionRateAddition.AppendFormat(", {0} {1} {2}", LanguageContext.Translate(1426), getBetweenTranslationShort(comission.CommissionMin.Value, "{0}"), LanguageContext.Translate(206));
				if (comission.CommissionMax != null)
					commissionRateAddition.AppendFormat(", {0} {1} {2}", LanguageContext.Translate(1427), getBetweenTranslationShort(comission.CommissionMax.Value, "{0}"), LanguageContext.Translate(206));
			}
			else
			{
				// Without a rate the row shows only the range and the fixed sum; TextRate is the
				// fixed-sum text, which is empty when the commission has no sum either.
				return new VisualComission
				{
					CommissionID = comission.CommissionID,
					TextView = amountText + comissionSumAddition,
					TextViewShort = amountTextShort,
					TextRate = (comissionSumAddition)
				};
			}


			// Rate only: the range and the rate text are joined by a space.
			if (string.IsNullOrEmpty(comissionSumAddition))
				return new VisualComission
				{
					CommissionID = comission.CommissionID,
					TextView = string.Format("{0} {1}", amountText, commissionRateAddition),
					TextViewShort = amountTextShort,
					TextRate = commissionRateAddition.ToString()
				};

			// Both parts present: the fixed sum and the rate are joined with " + ".
			return new VisualComission
			{
				CommissionID = comission.CommissionID,
				TextView =
					string.Format("{0}{1} + {2}", amountText, comissionSumAddition, commissionRateAddition),
				TextViewShort = amountTextShort,
				TextRate = string.Format("{0} + {1}", comissionSumAddition, commissionRateAddition),
			};
		}

		public static readonly DependencyProperty ItemsSourceProperty;

		public IEnumerable<VisualComission> ItemsSource
		{
			get { return (IEnumerable<VisualComission>)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		#endregion

		#region SelectedValueProperty

		public static readonly DependencyProperty SelectedValueProperty;

		public object SelectedValue
		{
			get { return GetValue(SelectedValueProperty); }
			set { SetValue(SelectedValueProperty, value); }
		}


		#endregion

		/// <summary>
		/// Rebuilds ItemsSource from the current service's commissions. Any exception is passed to
		/// cu.Error and leaves ItemsSource unchanged; ItemsSource also stays unchanged when no
		/// client service can be obtained.
		/// </summary>
		public void Update()
		{
			try
			{
				IClientService clientServiceVariable;
				//получаем комиссию для заданной суммы оплаты
				if (BindingOperations.GetBinding(this, PayAmonutProperty) != null)
				{
					// A fresh variable takes the payment method of the manager's current item, and
					// the commission chosen for the pay sum becomes UsedCommission, which marks
					// its row selected further down.
					clientServiceVariable = _clientServiceManager.CreateVariable(CurrentService);
					clientServiceVariable.PaymentMethod = _clientServiceManager.CurrentItem.PaymentMethod;
					Commission comission;
					clientServiceVariable.GetCommissionByPaySum(PayAmonut ?? 0, out comission);
					clientServiceVariable.UsedCommission = comission;
				}
				//получаем действующую комиссии 
				else
				{
					// Prefers the manager's existing client service for this service info, then a
					// new variable; if both are null, Update returns without touching ItemsSource.
					clientServiceVariable = _clientServiceManager.ClientServiceByServiceInfo(CurrentService);
					if (clientServiceVariable == null)
					{
						clientServiceVariable = _clientServiceManager.CreateVariable(CurrentService);
						if (clientServiceVariable == null)
							return;
					}
				}

				// Keeps only the commissions that IsComissionInDateTimeRange accepts for the
				// current moment, passing DateTime.Now and its GetSeconds value.
				var comissions = clientServiceVariable.Commissions.Where(o =>
					CommissionProcessorBase.IsComissionInDateTimeRange(o, DateTime.Now, DateTime.Now.GetSeconds())).ToArray();
				// Null lower bounds sort as 0; OrderBy is stable, so commissions with equal bounds
				// keep their original order.
				comissions = comissions.OrderBy(x => x.AmountFrom ?? 0).ToArray();
				// The list is never empty: when no commission is in force, a single fallback row
				// is built instead.
				var visualComissions = new List<VisualComission>(comissions.Any()
					? comissions.Select(GetTextComission)
					:/*возвращает нулевую комиссию*/ new[] { GetTextComission() });

				// Matching is by CommissionID; if the used commission was filtered out above, no
				// row is marked.
				if (clientServiceVariable.UsedCommission != null)
				{
					VisualComission selectedComission =
						visualComissions.Where(o => o.CommissionID == clientServiceVariable.UsedCommission.CommissionID)
							.FirstOrDefault();
					if (selectedComission != null)
						selectedComission.IsSelected = true;
				}
				//Last для кнопки OK
				visualComissions.Last().IsLast = true;
				// A new list is assigned on every run, so the property always receives a new
				// reference and bound views refresh; IsSelected and IsLast must be set before this
				// line, because VisualComission raises no change notification.
				ItemsSource = visualComissions;
			}
			catch (Exception ex)
			{
				cu.Error("Ошибка при формировании данных для ComissionGrid", ex);
			}
		}

		#endregion

		#region Методы

		/// <summary>
		/// Ignores changes while the control is not Visible. Only the service and sum inputs
		/// trigger Update, so the ItemsSource assignment inside Update does not call back into it.
		/// </summary>
		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			if (Visibility != Visibility.Visible)
				return;

			if (args.Property == ExactServiceProperty ||
				args.Property == ExactServiceInfoProperty ||
				args.Property == PayAmonutProperty)
				Update();
		}

		#endregion
	}

	/// <summary>
	/// Plain row model filled by GetTextComission; it has no change notification, so its values
	/// should be final before the list reaches ItemsSource.
	/// </summary>
	public class VisualComission
	{
		public string AmountFrom { get; set; }
		public string AmountTo { get; set; }
		public string ComissionAmount { get; set; }
		public string ComissionRate { get; set; }
		/// <summary>
		/// Compared with UsedCommission.CommissionID in Update to find the row to select.
		/// </summary>
		public decimal CommissionID { get; set; }
		public string TextView { get; set; }
		public string TextViewShort { get; set; }
		public string TextRate { get; set; }
		public bool IsSelected { get; set; }
		public bool IsLast { get; set; }
	}
}
