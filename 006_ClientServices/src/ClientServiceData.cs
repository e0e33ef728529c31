/*
 * Holds the state of one client payment for a service at a kiosk: the client's variables
 * (details), the amounts entered and received, and the commission rules for the current payment
 * method. From these it derives the commission, payable sum and cash limits shown on screen and
 * written to the receipt. Money values flow from UserMoneyCash, UserMoneyInput and TotalCashSum
 * through GetCommissionByPaySum and CommissionByCashSum. Those methods pass the Commissions list,
 * filtered by payment method, to a CommissionProcessor that is also chosen by payment method. Most
 * derived sums are recomputed on every read and record the rule they used in _usedCommission as a
 * side effect. Setters raise PropertyChanged for dependent sums, kiosk and dictionary settings are
 * cached per instance in nullable fields, and a few dependencies are static and resolved lazily
 * for all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using ClientServices.Annotations;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.Details;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;
using Utilities;
using Utilities.ExtensionHelpers;
using BusinessObjects = Garvifen.BusinessObjects;

namespace ClientServices
{
	/// <summary>
	/// Nearly every money getter dereferences Service.Service, so an instance is only usable once a
	/// ServiceInfo with a Service has been assigned.
	/// </summary>
	public class ClientServiceData : IClientService, IClientServiceConvertible, INotifyPropertyChanged
	{
		#region Variables

		/// <summary>
		/// Nullable caches for settings: null means the setting has not been read yet, and the
		/// first read stores the value for the rest of this instance's life.
		/// </summary>
		private bool? _isCommissionForFixedPriceFromTotalCashSumEnabled;
		private ServiceInfo _serviceInfo;
		private bool _isPaid;
		private decimal? _userMoneyCash;
		private decimal? _userMoneyInput;
		private bool _isFixedPrice;
		private bool _isUserSelected;
		private bool _isRecommendedPrice;
		private bool _isMarkedAsInvalid;
		private bool _isDelivery;
		private bool _isValid;
		private bool _prohibitEditingOnMultipleServicesPage;
		private bool? _isPaidBrfore;
		private bool? _displayOnlyUserInputDetails;
		private Commission _usedCommission;
		private CommissionProcessorBase _commissionProcessor;
		private decimal _totalCashSum;
		private ClientServiceVerificationLimitGroup _verificationLimitGroup;
		/// <summary>
		/// One VAT processor is shared by all instances. CommissionProcessor returns it for most
		/// payment methods, and VatCommissionByPaySum always uses it.
		/// </summary>
		private static readonly CommissionProcessorVat VatCommissionProcessor = new CommissionProcessorVat();
		private IPaymentMethodTypeProvider _paymentMethodTypeProvider;
		/// <summary>
		/// Static and resolved on first use, so every instance shares the same details manager and
		/// service dictionary.
		/// </summary>
		private static IDBDetailsManager _detailsProvider;
		private static IServiceDictionary _serviceDictionary;
		private bool? _isDisplayedMinOrFixedCommission;
		private bool? _useLastHighestCommission;
		private bool? _needEnterPhoneNumber;
		private bool? _verificationPassed;
		private CommunalInfo _communalInfoContext;

		#region Properties

		#region Settings

		/// <summary>
		/// True for any value of FixedPriceCommissionFromRecept other than "1". The kiosk property
		/// is read once and then served from the cache.
		/// </summary>
		private bool IsCommissionForFixedPriceFromTotalCashSumEnabled
		{
			get { return (_isCommissionForFixedPriceFromTotalCashSumEnabled ??
					  (_isCommissionForFixedPriceFromTotalCashSumEnabled = _kioskData.GetKioskProperty(KioskPropertyKeys.FixedPriceCommissionFromRecept) != "1")).Value; }
		}
		/// <summary>
		/// Resolved from DependencyManager on first access and then reused by all instances.
		/// </summary>
		public static IServiceDictionary ServiceDictionary
		{
			get { return _serviceDictionary ?? (_serviceDictionary = DependencyManager.Resolve<IServiceDictionary>()); }
		}

		/// <summary>
		/// Enabled only when the kiosk property is exactly "1". TotalCommSum uses it to preview a
		/// commission before any cash has arrived.
		/// </summary>
		private bool IsDisplayedMinOrFixedCommission
		{
			get
			{
				return (_isDisplayedMinOrFixedCommission ?? (_isDisplayedMinOrFixedCommission =_kioskData.GetKioskProperty(KioskPropertyKeys.DisplayMinOrFixedCommission) == "1")).Value;
			}
		}
		/// <summary>
		/// Enabled for any value other than "0". The flag is passed to every commission processor
		/// call.
		/// </summary>
		private bool UseLastHighestCommission
		{
			get { return (_useLastHighestCommission ?? (_useLastHighestCommission = _kioskData.GetKioskProperty(KioskPropertyKeys.UseLastHighestCommission) != "0")).Value; }
		}

		#endregion

		#region Settings

		/// <summary>
		/// Read from the service dictionary once per instance. If the dictionary resolves to null,
		/// the cached value is false.
		/// </summary>
		private bool NeedEnterPhoneNumber
		{
			get
			{
				if (_needEnterPhoneNumber.HasValue)
					return _needEnterPhoneNumber.Value;

				_needEnterPhoneNumber = ServiceDictionary?.GetValue("NeedEnterPhoneNumber", false) ?? false;
				return _needEnterPhoneNumber.Value;
			}
		}

		#endregion Settings
		#endregion properties

		/// <summary>
		/// Signature variables are shown in DisplayDetails even when their value repeats a value
		/// that is already listed.
		/// </summary>
		private readonly VariableType[] _varTypesToIgnoreDuplicateValues = new[] { VariableType.Signature };
		/// <summary>
		/// Names that ClearValidationVariables keeps, in addition to every ClientPays variable.
		/// </summary>
		private readonly string[] _notClearValidationVars = new[] { "DoNotCloseKioskLock", "verification_id_first", "verification_id" };
		/// <summary>
		/// Fallback used by DetailsForCheckingDuplicates when the service group defines no list of
		/// its own.
		/// </summary>
		private readonly List<string> _default_DetailsForCheckingDuplicates = new List<string>() { "tel_number", "acc_number", "card_number" };

		/// <summary>
		/// Resolved per instance when the object is created. The setting properties above read from
		/// it.
		/// </summary>
		private IDBKioskData _kioskData = DependencyManager.Resolve<IDBKioskData>();

		#endregion

		/// <summary>
		/// An ObservableCollection, so bound views see adds and removes. SetDisplayRequisite keeps
		/// it free of identical entries.
		/// </summary>
		public ICollection<ServiceDisplayRequisite> DisplayRequisites { get; } = new ObservableCollection<ServiceDisplayRequisite>();
		public bool IsInitialValidation { get; set; } = true;
		public bool IsNfcUsed { get; set; }
		public bool BarcodeReaded { get; set; }
		public string PhoneNumber { get; set; } = string.Empty;
		/// <summary>
		/// Starts as the CashOnly method id.
		/// </summary>
		public int LastValidatedPaymentMethod { get; set; } = Garvifen.BusinessObjects.Payments.PaymentMethod.CashOnly.GetId();

		/// <summary>
		/// List of the dedais that should be hidden (do not show on commondetails and on expanded details)
		/// </summary>
		public List<string> HiddenDetails { get; set; } = new List<string>();

		/// <summary>
		/// The payment method type provider is resolved before Service is assigned because the
		/// Service setter calls CheckIfPaymentMethodVerified. The standard processor stored here is
		/// only returned by CommissionProcessor for service-card or cash-only methods.
		/// </summary>
		public ClientServiceData(ServiceInfo serviceInfo)
		{
			Variables = new List<Variable>();
			CommissionProcessor = new CommissionProcessorStandart();
			_paymentMethodTypeProvider = DependencyManager.Resolve<IPaymentMethodTypeProvider>();
			Service = serviceInfo;
		}

		/// <summary>
		/// Defaults to Terminal. Its type decides which commission processor and which Commissions
		/// entries apply.
		/// </summary>
		private int _paymentMethod = Garvifen.BusinessObjects.Payments.PaymentMethod.Terminal.GetId();

		public CommissionProcessorBase CommissionProcessor
		{
			// Unless the method type is SrvCard or the method is CashOnly, the shared VAT
			// processor is returned and the stored processor is ignored. With the default Terminal
			// method, reads therefore return the VAT processor unless Terminal's type is SrvCard.
			get
			{
				if (PaymentMethodType != PaymentMethodTypes.SrvCard.GetId() && !Garvifen.BusinessObjects.Payments.PaymentMethod.CashOnly.IsEqual(PaymentMethod))
					return VatCommissionProcessor;

				return _commissionProcessor;
			}
			set
			{
				_commissionProcessor = value;
			}
		}


		/// <summary>
		/// total sum from external sourse (terminal or receipt)
		/// </summary>
		public decimal TotalCashSum
		{
			get
			{
				return _totalCashSum;
			}
			// The sums notified here have no backing fields. They are recomputed from
			// TotalCashSum, so bound views must be told to re-read them.
			set
			{
				_totalCashSum = value;
				NotifyPropertyChanged(nameof(TotalCashSum));
				NotifyPropertyChanged(nameof(TotalCommSum));
				NotifyPropertyChanged(nameof(TotalPaySum));
				NotifyPropertyChanged(nameof(Commission));
				NotifyPropertyChanged(nameof(MinRequiredCommission));
			}
		}

		//hidden in the interface, shown on the receipt
		public decimal TotalCommSum
		{
			get
			{
				// Before any cash arrives, and if the kiosk displays minimum or fixed commissions,
				// this previews the commission on the entered amount, or on the service PayMin (1
				// when unset). The preview is returned only if the chosen rule has a fixed sum or
				// a minimum; otherwise the code falls through.
				if (TotalCashSum == 0 && IsDisplayedMinOrFixedCommission)
				{
					var checkSum = UserMoneyInput.HasValue ? UserMoneyInput.Value : Service.Service.PayMin.GetValueOrDefault(1);
					var sum = GetCommissionByPaySum(checkSum, out _usedCommission);

					if (UsedCommission != null && (UsedCommission.CommissionSum.HasValue || UsedCommission.CommissionMin.HasValue))
					{
						return sum;
					}
				}

				// For a fixed, non-recommended price, the commission is capped by the cash
				// actually received. For example, a commission of 3 with only 2 received gives 2.
				if (IsFixedPrice && !IsRecommendedPrice)
				{
					// For a service card with the setting enabled, when the cash differs from the
					// entered amount plus its commission, the commission is computed on the cash
					// itself rather than on the entered amount.
					if (PaymentMethodType == PaymentMethodTypes.SrvCard.GetId() && IsCommissionForFixedPriceFromTotalCashSumEnabled && FixedPriceTotalPaySum != TotalCashSum)
					{
						var comm = GetCommissionByPaySum(TotalCashSum, out _usedCommission);
						return TotalCashSum < comm ? TotalCashSum : comm;
					}
					else
					{
						// Requires UserMoneyInput to have a value. Under a fixed price, its getter
						// derives one from UserMoneyCash when none is stored.
						var comm = GetCommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
						return comm > TotalCashSum ? TotalCashSum : comm;
					}
				}

				// For free amounts, the commission is whatever cash is not paid out. For example,
				// 103 received with a TotalPaySum of 100 gives 3.
				return TotalCashSum - TotalPaySum;
			}
		}

		/// <summary>
		/// The entered amount plus its commission, or TotalCashSum when there is no fixed price or
		/// no entered amount. For example, 100 + 3 = 103. The fixed-price branches compare this
		/// with the cash received.
		/// </summary>
		private decimal FixedPriceTotalPaySum
		{
			get
			{
				if (IsFixedPrice)
				{
					if (UserMoneyInput.HasValue)
					{
						return UserMoneyInput.Value + GetCommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
					}
				}
				return TotalCashSum;
			}
		}

		/// <summary>
		/// платёж, который будет вызван непосредственно- суммы без учета комиссий терминала
		/// </summary>
		public decimal? PayAmount
		{
			get
			{
				return TotalPaySum;
			}
		}

		//hidden in the interface, shown on the receipt
		public decimal TotalPaySum
		{
			get
			{
				decimal com;

				//для переводов своих картю комиссии получ и не получ должны быть одинаковы, т.е убираем региональные и минимальные
				if (PaymentMethodType == PaymentMethodTypes.SrvP2P.GetId())
				{
					com = GetCommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
				}
				else if (IsFixedPrice && !IsRecommendedPrice)
				{
					// This mirrors the service-card branch of TotalCommSum but without the payment
					// method check. The commission on the cash is capped by the cash itself.
					if (IsCommissionForFixedPriceFromTotalCashSumEnabled && FixedPriceTotalPaySum != TotalCashSum)
					{
						var commSumPlusTotalCashSum = GetCommissionByPaySum(TotalCashSum, out _usedCommission);
						com = TotalCashSum < commSumPlusTotalCashSum ? TotalCashSum : commSumPlusTotalCashSum;
					}
					else
					{
						com = GetCommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
					}
				}
				else
				{
					// For free amounts, the commission is derived backwards from the cash received
					// through CommissionByCashSum.
					com = CommissionByCashSum(TotalCashSum, out _usedCommission);
				}

				var paySum = TotalCashSum - com;
				// Clamped so the payout is never negative. For example, 2 received against a
				// commission of 3 gives 0.
				paySum = paySum < 0 ? 0 : paySum;

				return paySum;
			}
		}


		/// <summary>
		/// сколько хочет отдать клиент, c учетом комиссии - т.е. по сути, сколько МЫ ДОЛЖНЫ взять сверх рекомендуемого платежа
		/// </summary>
		public decimal PaySumWithCommission
		{
			get
			{
				// Without an entered amount there is nothing to add a commission to, so 0 is
				// returned. Otherwise, for example, 100 + 3 = 103.
				if (UserMoneyInput == null)
				{
					return 0;
				}
					
				return UserMoneyInput.Value + CommissionByPaySum;
			}
		}

		/// <summary>
		/// комиссия по введенной пользователем сумме
		/// = комиссия, попадающая в процессинг+сумма, на которую понизится платёж, т.ё. Комиссия по триггерам
		/// </summary>
		public decimal CommissionByPaySum
		{
			get
			{
				if (UserMoneyInput == null)
				{
					return 0;
				}

				// Overwrites _usedCommission as a side effect, as every GetCommissionByPaySum call
				// with the field as out argument does.
				return GetCommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
			}
		}

		/// <summary>
		/// итоговая комиссия, которую показываем клиенту и которую запишем в БД (в квитанции)
		/// = комиссия, которую платит и видит клиент
		/// </summary>
		public decimal Commission
		{
			get
			{
				// Takes the larger of the preview and the actual commission. With a fixed price of
				// 100, a commission of 3 and no cash yet, TotalCommSum is capped to 0, so this
				// returns 3.
				return Math.Max(CommissionByPaySum, TotalCommSum);
			}
		}

		/// <summary>
		/// сумма, которую принимаем он клиенту, но за вычетом комиссии (т.к. это менший платёж - если считать что комиссия получается на триггерах)
		/// </summary>
		public decimal MinRequiredCommission
		{
			get
			{
				// Only a delivery with no cash yet uses the cash gap. For example, MinRequiredCash
				// 103 minus PayMin 100 gives 3.
				if (!IsDelivery)
				{
					return Commission;
				}
				else if (IsDelivery && TotalCashSum > 0)
				{
					return Commission;
				}
				else
				{
					return MinRequiredCash - PayMin;
				}
			}
		}

		public decimal? UserMoneyInput
		{
			get
			{
				// A stored value always wins.
				if (_userMoneyInput.HasValue)
				{
					return _userMoneyInput.Value;
				}

				// Under a fixed price, the input is derived as UserMoneyCash minus the commission
				// on the service PayMin. It is written back through the setter, so it becomes
				// stored, updates the category limit and raises notifications. This needs
				// UserMoneyCash and PayMin to have values.
				if (IsFixedPrice && !IsRecommendedPrice)
				{
					var cash = UserMoneyCash.Value;
					return UserMoneyInput = cash - GetCommissionByPaySum(Service.Service.PayMin.Value);
				}

				var cashSum = UserMoneyCash;

				// Otherwise it is derived from UserMoneyCash through CommissionByCashSum without
				// being stored, or null when there is no cash amount.
				return cashSum != null ? (decimal?)(cashSum.Value - CommissionByCashSum(cashSum.Value)) : null;
			}
			set
			{
				// The category limit receives the old and new amounts before the field is
				// overwritten, so it can swap one for the other.
				CategoryLimit?.UpdateUsedPayMaxForCommonCatrgory(_userMoneyInput, value);
				IncludedInCategoryLimit = CategoryLimit != null && value != null && value > 0;

				_userMoneyInput = value;
				// Only non-null values go into the reserve, so RestoreCashAndInputMoney can return
				// to the last real amount after a clear.
				if (value != null)
					UserMoneyInputReserv = value;

				NotifyPropertyChanged(nameof(UserMoneyInput));
				NotifyPropertyChanged(nameof(PaySumWithCommission));
				NotifyPropertyChanged(nameof(CommissionByPaySum));
				NotifyPropertyChanged(nameof(TotalCommSum));
			}
		}

		public decimal? UserMoneyInputReserv { get; set; }

		/// <summary>
		/// Сумма к оплате в терминологии 1+: минимальная возможная сумма к оплате (если раб число, то оно равно PayMin)
		/// </summary>
		public decimal PayMin
		{
			get
			{
				// For a recommended price, this is the partial-pay minimum or the service PayMin,
				// with 0 when both are missing. Otherwise the entered amount is preferred.
				if (IsRecommendedPrice)
				{
					return PayMinPartialPay ?? Service.Service.PayMin.GetValueOrDefault();
				}

				return UserMoneyInput ?? Service.Service.PayMin.GetValueOrDefault();
			}
		}
		// Сумма к оплате в терминологии 1+: максимальная возможная сумма к оплате (если раб число, то оно равно PayMax)
		public decimal PayMax
		{
			get
			{
				// Fallback order: the partial maximum for a recommended price, otherwise the
				// entered amount, then PayMaxOverride, then the verification limit without
				// commission.
				if (IsRecommendedPrice)
				{
					return PayMaxPartialPay ?? VerificationMaxPossibleCashWithoutComission;
				}

				return UserMoneyInput ?? PayMaxOverride ?? VerificationMaxPossibleCashWithoutComission;
			}
		}

		/// <summary>
		/// выводимые на экран значения суммы платежа (если пользователь может запросить платеж до 50, мы должны ему предложить оплатить не более 5000)
		/// </summary>
		public decimal RealPayMax
		{
			get
			{
				// Clears UseMaxNonIdentifiedSum on the shared service object for the duration of
				// one PayMax read, so the non-identified cap is left out, then sets it back to
				// true.
				if (!Service.Service.UseMaxNonIdentifiedSum)
					return PayMax;

				Service.Service.UseMaxNonIdentifiedSum = false;
				var res = PayMax;
				Service.Service.UseMaxNonIdentifiedSum = true;
				return res;
			}
		}

		public decimal? PayMinPartialPay { get; set; }

		public decimal? PayMaxPartialPay { get; set; }

		/// <summary>
		/// Максимальная сумма платежа без подтверждения по путевке
		/// </summary>
		public decimal? PayMaxWithoutClientConfirmation
		{
			// Null once the client is confirmed, so no cap applies.
			get { return IsClientConfirmed ? null : Service.Service.MaxNonIdentifiedSum; }
			set { Service.Service.MaxNonIdentifiedSum = value; }
		}

		/// <summary>
		/// Использовать ли ограничение по максимальной сумме платежа без подтверждения по путевке
		/// </summary>
		public bool UseMaxWithoutClientConfirmation
		{
			get
			{
				// True only for an unconfirmed client with a cap, when the cash is below the cap
				// and the payout is within it. For example, with a cap of 1000, cash of 500 and a
				// payout of 485, it is true.
				if (!IsClientConfirmed && PayMaxWithoutClientConfirmation.HasValue)
				{
					return (UserMoneyCash ?? 0) < PayMaxWithoutClientConfirmation.Value
						&& TotalPaySum <= PayMaxWithoutClientConfirmation.Value;
				}

				return false;
			}
		}

		public decimal? CalculatedMoney
		{
			get
			{
				// Falls back to the service PayMax when nothing has been entered.
				return UserMoneyInput ?? Service.Service.PayMax;
			}
		}

		public decimal? UserMoneyCash
		{
			get
			{
				// A stored cash amount always wins.
				if (_userMoneyCash != null)
				{
					return _userMoneyCash;
				}

				var payMin = Service.Service.PayMin;

				// Under a fixed price, the cash is derived from the service PayMin plus the VAT
				// processor's commission, whatever the payment method. This requires PayMin to be
				// set.
				if (IsFixedPrice && !IsRecommendedPrice)
				{
					return payMin + VatCommissionByPaySum(payMin.Value);
				}
				return null;
			}
			set
			{
				// Only acts when the value changes. ReservMoneyCash follows every change,
				// including null, while UserMoneyCashReserv keeps only non-null values.
				if (_userMoneyCash != value)
				{
					_userMoneyCash = value;
					ReservMoneyCash = value;
					if (value != null)
						UserMoneyCashReserv = value;
					UpdateMoneyValues();
				}
			}
		}
		public decimal? UserMoneyCashReserv { get; set; }


		public void SetFixedPrice(decimal price)
		{
			// The flag is set first so that fixed-price getters apply from here on.
			IsFixedPrice = true;

			UserMoneyInput = price;

			//with use drawable commission
			var cash = price + VatCommissionByPaySum(price);
			UserMoneyCash = cash;

			// Stored as a ClientPays variable, so it appears in DisplayDetails and survives
			// ClearValidationVariables.
			this[ValidationDataKey.PaySum, VariableType.ClientPays] = price;
		}

		public void SetRecommendedPrice(decimal amount, decimal? payMin = null, decimal? payMax = null)
		{
			// согласится ли клиент заплатить неизменную сумму (заплатить другую сумму он не может)

			IsRecommendedPrice = true;
			// The partial bounds are stored before SetFixedPrice runs, leaving both
			// IsRecommendedPrice and IsFixedPrice set.
			PayMaxPartialPay = payMax;
			PayMinPartialPay = payMin;
			SetFixedPrice(amount);
		}

		/// <summary>
		/// Parameters from client
		/// </summary>
		public IList<Variable> Variables { get; }

		/// <summary>
		/// Содержит ли платёж доп. данные
		/// </summary>
		public bool HasProperties
		{
			get
			{
				// Checks only the account-number property types that PropsStr and PropsStrHidden
				// emit.
				return Variables.Any(o => VariableTypeConsts.IsAccNumProperty(o.VarType));
			}
		}

		/// <summary>
		/// доп. данные.
		/// </summary>
		public Dictionary<string, string> Properties
		{
			get { return BuildProperties(t => VariableTypeConsts.IsProperty(t)); }
		}

		/// <summary>
		/// только доп.данные, которые относятся к лиц./сч. - (но не пополнение телефона)
		/// </summary>
		public Dictionary<string, string> AccNumProperties
		{
			get { return BuildProperties(t => VariableTypeConsts.IsAccNumProperty(t)); }
		}

		/// <summary>
		/// When several variables share a name, only the first is kept. Each kept value comes from
		/// Variable.Trim().
		/// </summary>
		private Dictionary<string, string> BuildProperties(Func<VariableType, bool> predicate)
		{
			var lst = new Dictionary<string, string>();

			foreach (var variable in Variables.Where(o => predicate(o.VarType)).ToArray())
			{
				if (!lst.ContainsKey(variable.Name))
				{
					lst.Add(variable.Name, variable.Trim());
				}
			}

			// When a phone number is required but only fin_tel_number was entered, its value is
			// copied under tel_number.
			if (NeedEnterPhoneNumber && !lst.ContainsKey("tel_number") && lst.ContainsKey("fin_tel_number"))
				lst.Add("tel_number", lst["fin_tel_number"]);

			return lst;
		}

		/// <summary>
		/// Доп. данные объединённые строкой
		/// </summary>
		public string PropsStr
		{
			get
			{
				if (!HasProperties)
				{
					return string.Empty;
				}

				var sb = new StringBuilder();

				foreach (var variable in AccNumProperties.OrderBy(o => o.Key))
				{
					// Escapes the pair and entry separators so a value cannot split its entry. For
					// example, acc_number "12;3" becomes "acc_number=12%3B3;". Entries are sorted
					// by key.
					var accnum = variable.Value.Replace(";", "%3B").Replace("=", "%3D");
					sb.Append(variable.Key + "=" + accnum + ";");
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Доп.данные, оъединённые строкой, часть скрыта звездочками
		/// </summary>
		public string PropsStrHidden
		{
			get
			{
				if (!HasProperties)
				{
					return string.Empty;
				}

				var sb = new StringBuilder();

				foreach (var variable in AccNumProperties)
				{
					// Same encoding as PropsStr but in dictionary order, with the middle of each
					// value masked by HideMiddle.
					var accnum = variable.Value.Replace(";", "%3B").Replace("=", "%3D");
					sb.Append(variable.Key + "=" + StringHelper.HideMiddle(accnum, '*') + ";");
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Сервис
		/// </summary>
		public ServiceInfo Service
		{
			// OverrideService wins on reads, but the setter only replaces the base service.
			get { return OverrideService ?? _serviceInfo; }
			set
			{
				if (_serviceInfo != value)
				{
					_serviceInfo = value;

					// Recomputes the verified flag on the newly assigned service for the current
					// payment method.
					_serviceInfo.Service.IsPaymentMethodVerified = CheckIfPaymentMethodVerified(PaymentMethod);

					NotifyPropertyChanged(nameof(Service));
				}
			}
		}

		public int ServiceGroupId
		{
			get
			{
				return Service?.Service?.ServicesGroup?.GroupID ?? 0;
			}
		}

		public List<string> DetailsForCheckingDuplicates
		{
			get
			{
				return Service?.Service?.ServicesGroup?.DetailsForCheckingDuplicates?.GetList() ?? _default_DetailsForCheckingDuplicates;
			}
		}

		/// <summary>
		/// комиссии для данного типа способа оплаты
		/// </summary>
		public IList<Commission> Commissions
		{
			get
			{
				// UseBaseCommissionForOverrideService forces the base service's commissions even
				// while an override is set. Each read builds a new list holding only the rules for
				// the current PaymentMethod.
				var service = UseBaseCommissionForOverrideService ? _serviceInfo : Service;

				if (service == null)
				{
					return null;
				}

				return service.PayCommissions.Where(o => o.PaymentMethod == PaymentMethod).ToList();
			}
		}

		public PaymentSource PaymentSource { get; set; }

		/// <summary>
		/// способы оплаты, доступные для сервиса
		/// </summary>
		public IEnumerable<int> AvailablePaymentMethods
		{
			get
			{
				// Each payment method appears once, even when it has several commission rules.
				// Null without a service.
				return Service?.PayCommissions.Select(o => o.PaymentMethod).Distinct();
			}
		}

		public int ServiceId
		{
			get
			{
				return Service?.Service?.ServiceID ?? 0;
			}
		}

		public DateTime? PayOpenTime { get; set; }
		public DateTime? PayCloseTime { get; set; }

		public DateTime? GetPayCloseTime()
		{
			// Without TimeOffset there is no close time.
			if (TimeOffset != null)
			{
				var now = DateTime.UtcNow;

				var max = TimeOffset.Value / 2;

				// Counts from PayOpenTime when it lies in the future, otherwise from now.
				var start = PayOpenTime > now ? PayOpenTime.GetValueOrDefault(now) : now;

				// Adds a random number of seconds bounded by half of TimeOffset, plus a random
				// offset of up to 999 ms either way. For example, TimeOffset 20 gives max 10, with
				// the inner draw bounded by 3 and 9.
				return start.AddSeconds(RandomHelper.Get(RandomHelper.Get(3, max - 1), max)).AddMilliseconds(RandomHelper.Get(-999, 999));
			}

			return null;
		}
		public int? TimeOffset { get; set; }
		public string EntryPage { get; set; }

		/// <summary>
		/// Write-only from outside. Reads go through Service.
		/// </summary>
		public ServiceInfo OverrideService { private get; set; }

		public bool IsValid
		{
			get { return _isValid; }
			set
			{
				if (_isValid != value)
				{
					_isValid = value;
					NotifyPropertyChanged(nameof(IsValid));
				}
			}
		}

		public bool IsPaid
		{
			get { return _isPaid; }
			set
			{
				if (_isPaid != value)
				{
					_isPaid = value;
					// The close time is generated once, on the first switch to paid, and is kept
					// if it was already set.
					if (_isPaid && PayCloseTime == null)
						PayCloseTime = GetPayCloseTime();
					NotifyPropertyChanged(nameof(IsPaid));
				}
			}
		}

		public bool IsUserSelected
		{
			get { return _isUserSelected; }
			set
			{
				if (_isUserSelected != value)
				{
					_isUserSelected = value;
					NotifyPropertyChanged(nameof(IsUserSelected));
				}
			}
		}

		public bool IsMarkedAsInvalid
		{
			get { return _isMarkedAsInvalid; }
			set
			{
				if (_isMarkedAsInvalid != value)
				{
					_isMarkedAsInvalid = value;
					NotifyPropertyChanged(nameof(IsMarkedAsInvalid));
				}
			}
		}

		public void SetDisplayRequisite(ServiceDisplayRequisite requisite)
		{
			// Removes entries equal in name, IsUid and value before adding, so repeated calls do
			// not duplicate a requisite.
			DisplayRequisites.RemoveWhere(o => o.Name == requisite.Name && o.IsUid == requisite.IsUid && o.Value == requisite.Value);
			DisplayRequisites.Add(requisite);
		}


		public int PaymentMethod
		{
			get { return _paymentMethod; }
			set
			{
				// Raises no change notification but refreshes the verified flag on the current
				// Service, which may be the override.
				_paymentMethod = value;

				Service.Service.IsPaymentMethodVerified = CheckIfPaymentMethodVerified(value);
			}
		}

		/// <summary>
		/// 0 when the method has no known type. 0 matches neither SrvCard nor SrvP2P.
		/// </summary>
		public int PaymentMethodType => _paymentMethod.PayMethodType() ?? 0;

		//информация по оплате (мин сумма, макс)
		public PaymentInfo PayInfo
		{
			get
			{
				// Looks up the rule matching the cash received. Without one, the commission fields
				// are null and the id is 0.
				var comm = GetRequiredCommission(TotalCashSum);

				if (comm != null)
				{
					return new PaymentInfo(Service.Service.PayMin, Service.Service.PayMax,
						Service.Service.Currency.CurrencyShortName, comm.CommissionRate, comm.CommissionSum, comm.CommissionMin, comm.CommissionMax,
						TotalCommSum, TotalPaySum, TotalCashSum, comm.CommissionID);
				}

				return new PaymentInfo(Service.Service.PayMin, Service.Service.PayMax, Service.Service.Currency?.CurrencyShortName,
					null, null, null, null, TotalCommSum, TotalPaySum, TotalCashSum, 0);
			}
		}

		public Commission UsedCommission
		{
			get { return _usedCommission; }
			set { _usedCommission = value; }
		}

		/// <summary>
		/// Payment status with payment gate
		/// </summary>
		public int? StatusCodeId { get; set; }

		/// <summary>
		/// Payment description from payment gate
		/// </summary>
		public string PayDesc { get; set; }

		/// <summary>
		/// Lock Id of payment
		/// </summary>
		public long KioskLockId { get; set; }

		public int? TerminalAddressID { get; set; }

		public decimal AdditionalCommission
		{
			get
			{
				// Recomputed from Variables on each read and added to every commission result
				// except GetRequiredCommission.
				return CommissionProcessor.AdditionalCommission(Variables);
			}
		}

		public decimal? ReservMoneyCash { get; private set; }

		/// <summary>
		/// Идентификатор операции из файла провайдера
		/// </summary>
		public long PayId { get; set; }

		public string DisplayData
		{
			get
			{
				//получение отображаемого значения, исходя из типа платежа и введённых пользователем данных

				if (HasNotNullVariable("display_data_override"))
					return this["display_data_override"].ToString();

				if (HasNotNullVariable("_display_data_"))
					return this["_display_data_"].ToString();

				foreach (var variable in Variables)
				{
					switch (variable.Name)
					{
						case "acc_number":
							// A 16-character account number is masked like a card number.
							if (variable.Value.ToString().Length == 16)
								return StringHelper.HidePan(variable.Value.ToString(), '•', false, true);
							else
								return variable.Value.ToString();

						case "tran_dest":
							return variable.Value.ToString();

						case "tel_number":
							return variable.Value.ToString();

						case "invoice_no":
							return variable.Value.ToString();

						case "invoice_number":
							return variable.Value.ToString();

						case "payer_name":
							return variable.Value.ToString();

						default:
							// Any other variable whose name contains "iban" in any case is shown
							// as is.
							if (variable.Name.ToLower().Contains("iban"))
								return variable.Value.ToString();
							continue;
					}
				}

				return string.Empty;
			}
			set
			{
				// Stored with the default variable type. display_data_override still takes
				// precedence when reading.
				this["_display_data_", default(VariableType)] = value;
			}
		}

		public List<string> BlackListOfPaymentDetails
		{
			get
			{
				// Union also removes names repeated across the three sources.
				return DetailsProvider.GetBlacklistDetailsKeys()
									  .Union(DetailsProvider.BlackListOfPaymentDetailsDefault)
									  .Union(HiddenDetails)
									  .ToList();
			}
		}

		/// <summary>
		/// Should display only details entered by client (now called as DisplayRequisites)
		/// </summary>
		public bool DisplayOnlyUserInputDetails
		{
			get
			{
				// Read once from the service dictionary and cached per instance.
				return (_displayOnlyUserInputDetails ?? (_displayOnlyUserInputDetails = ServiceDictionary.GetValue("DisplayOnlyUserInputDetails", false))).GetValueOrDefault();
			}
		}

		public Dictionary<string, DisplayDetails> DisplayDetails
		{
			get
			{
				var typesToShow = new[] {
					VariableType.ContractResult,
					VariableType.ClientPays,
					VariableType.Signature,
					VariableType.FinTechExtendedDetails
				};


				var blacklist = BlackListOfPaymentDetails;
				var displayDetails = new Dictionary<string, DisplayDetails>();

				// Keeps non-empty, non-blacklisted variables of the shown types, or only
				// ClientPays variables when just user input is displayed, ordered by SortOrder.
				var variablesFiltered = Variables.Where(o =>
				{
					return (!DisplayOnlyUserInputDetails && typesToShow.Contains(o.VarType) || DisplayOnlyUserInputDetails && o.VarType == VariableType.ClientPays) && !blacklist.Contains(o.Name) && !string.IsNullOrEmpty(o.Value?.ToString());
				})
				.OrderBy(x => x.SortOrder);

				// These two entries are added first, so later variables with the same name or the
				// same value are skipped.
				if (HasNotNullVariable("display_data_override"))
					displayDetails.Add("display_data_override", new DisplayDetails(GetVariable("display_data_override"), null));

				if (HasNotNullVariable("familnyj_message"))
					displayDetails.Add("familnyj_message", new DisplayDetails(GetVariable("familnyj_message"), null));

				foreach (var variable in variablesFiltered)
				{
					if (!displayDetails.ContainsKey(variable.Name))
					{
						// A value already listed under another name is skipped, except for
						// signatures. For example, if tel_number and acc_number both hold "123",
						// only the first in sort order is shown.
						if (_varTypesToIgnoreDuplicateValues.Contains(variable.VarType) || displayDetails.Any(x => x.Value.Value == variable.Value?.ToString()) == false)
						{
							switch (variable.Name)
							{
								case "card_number":
									displayDetails.Add(variable.Name, new DisplayDetails(variable, StringHelper.HidePan(variable.Value.ToString(), '•', false, true)));
									break;

								case "acc_number":
									if (variable.Value.ToString().Length == 16)
										displayDetails.Add(variable.Name, new DisplayDetails(variable, StringHelper.HidePan(variable.Value.ToString(), '•', false, true)));
									else
										displayDetails.Add(variable.Name, new DisplayDetails(variable, variable.Value.ToString()));
									break;

								default:
									displayDetails.Add(variable.Name, new DisplayDetails(variable, variable.Value.ToString()));
									break;
							}
						}
					}
				}

				// _display_data_ comes last and is added only if its text is not already shown
				// under another name.
				if (HasNotNullVariable("_display_data_") && !displayDetails.ContainsKey("_display_data_") 
					&& displayDetails.Any(x => x.Value.Value == this["_display_data_"].ToString()) == false)
					displayDetails.Add("_display_data_", new DisplayDetails(GetVariable("_display_data_"), null));

				return displayDetails;
			}
		}

		/// <summary>
		/// Запрет на оплату, если нет цены (т.е. окошка с вводом ею), или же это окошко невидимо
		/// </summary>
		public bool IsFixedPrice
		{
			get
			{
				// True when set explicitly, when a nonzero amount is stored, or when PayMin equals
				// PayMax. Storing any nonzero input therefore switches every fixed-price branch
				// on.
				if (_isFixedPrice)
				{
					return true;
				}

				if (_userMoneyInput != null && _userMoneyInput.Value != 0)
				{
					return true;
				}

				if (Service.Service.PayMin != null && Service.Service.PayMin == Service.Service.PayMax)
				{
					return true;
				}

				return false;
			}
			set
			{
				if (_isFixedPrice != value)
				{
					_isFixedPrice = value;
					// IsFixedPriceReal depends on the same flag, so it is notified too.
					NotifyPropertyChanged(nameof(IsFixedPrice));
					NotifyPropertyChanged(nameof(IsFixedPriceReal));
				}
			}
		}

		public bool IsRecommendedPrice
		{
			get { return _isRecommendedPrice; }
			set
			{
				if (_isRecommendedPrice != value)
				{
					_isRecommendedPrice = value;
					NotifyPropertyChanged(nameof(IsRecommendedPrice));
				}
			}
		}

		public bool IsPartialPaid
		{
			get
			{
				// True once a recommended-price payment pays at least PayMin, for example 60 paid
				// against a PayMin of 50.
				return IsRecommendedPrice && PayMin <= TotalPaySum;
			}
		}

		public bool IsVerified
		{
			get
			{
				// Requires both a passed verification and a limit group set through
				// SetVerificationLimitGroup.
				return VerificationPassed.GetValueOrDefault() && _verificationLimitGroup != null;
			}
		}

		public bool? VerificationPassed
		{
			get { return _verificationPassed; }
			set
			{
				_verificationPassed = value;
				// Mirrored onto the service, where null becomes false.
				Service.Service.VerificationPassed = value.GetValueOrDefault();
				NotifyPropertyChanged(nameof(VerificationPassed));
			}
		}

		public bool? VerificationAllowed { get; set; }

		/// <summary>
		/// Used by PayMax between the entered amount and the verification limit.
		/// </summary>
		public decimal? PayMaxOverride { get; set; }

		/// <summary>
		/// Динамическая (определяемая по ходу ввода) цена
		/// </summary>
		public bool IsFixedPriceReal
		{
			get
			{
				// Like IsFixedPrice, but an entered amount alone does not count.
				if (_isFixedPrice)
				{
					return true;
				}

				if (Service.Service.PayMin != null && Service.Service.PayMin == Service.Service.PayMax)
				{
					return true;
				}

				return false;
			}
		}

		public bool IsDelivery
		{
			get { return _isDelivery; }
			set
			{
				if (_isDelivery != value)
				{
					_isDelivery = value;
					NotifyPropertyChanged(nameof(IsDelivery));
				}
			}
		}

		public decimal MinRequiredCash
		{
			get
			{
				// Nothing more is needed once paid.
				if (IsPaid)
				{
					return 0;
				}

				decimal amount;

				// Below the partial-pay minimum, the shortfall is measured against that minimum. A
				// null UserMoneyCash makes the comparison false.
				if (IsRecommendedPrice && PayMinPartialPay != null && UserMoneyCash < PayMinPartialPay)
				{
					return (PayMinPartialPay.Value - UserMoneyCash ?? 0);
				}

				// A known cash amount is reduced by the cash already received.
				if (UserMoneyCash != null)
				{
					amount = UserMoneyCash.Value;
				}
				else
				{
					// Without a cash amount, the service PayMin (0 when unset) plus its commission
					// is used. For example, 100 + 3 - 0 received gives 103. The result can be
					// negative after overpayment.
					var comm = GetCommissionByPaySum(Service.Service.PayMin ?? 0);
					amount = (Service.Service.PayMin ?? 0) + comm;
				}

				return amount - TotalCashSum;
			}
		}

		public decimal MaxPossibleCash
		{
			get
			{
				if (IsRecommendedPrice)
				{
					return CalculateMaxPossibleCash(PayMaxPartialPay ?? VerificationMaxPossibleCashWithoutComission);
				}

				if (UserMoneyCash != null)
				{
					return UserMoneyCash.Value - TotalCashSum;
				}

				// 4999 is returned when the service has no maximum.
				if (Service.Service.PayMax == null)
					return 4999;

				// For example, PayMax 1000 with a commission of 20 and 300 received gives 720.
				return CalculateMaxPossibleCash(Service.Service.PayMax.Value);
			}
		}

		public decimal VerificationPossiblePayMax
		{
			get
			{
				// When verified, this is the group limit minus the amounts of every payment in the
				// group, capped by the service PayMax or 9999. For example, 15000 - 5000 = 10000,
				// capped at 8000.
				return !IsVerified
					? MaxPossibleCash
					: Math.Min(
						_verificationLimitGroup.PayMaxOverride -
						_verificationLimitGroup.PaymentsLimitGroup.Sum(cs => cs.UserMoneyInput ?? cs.TotalPaySum), Service.Service.PayMax ?? 9999);
			}
		}

		public decimal VerificationMaxPossibleCash
		{
			get
			{
				// When verified, this is the group limit capped by the service PayMax, or by 4999
				// without one.
				return !IsVerified ? MaxPossibleCash : Math.Min(_verificationLimitGroup.PayMaxOverride, Service.Service.PayMax ?? 4999);
			}
		}

		public decimal VerificationMaxPossibleCashWithoutComission
		{
			get
			{
				// Uses 5000 when the service has no maximum. The category limit, which excludes
				// this payment's own amount, can only lower the result.
				var res = !IsVerified
					? (IsRecommendedPrice && PayMaxPartialPay != null ? PayMaxPartialPay.Value : Service.Service.PayMax ?? 5000)
					: Math.Min(_verificationLimitGroup.PayMaxOverride, Service.Service.PayMax ?? 5000);
				if (CategoryLimit != null)
					res = Math.Min(CategoryLimit.GetAvaliablePayMaxWithoutSum(_userMoneyInput), res);
				return res;
			}
		}

		public decimal? PayMaxCategoryLimit
		{
			get
			{
				var res = Service.Service.PayMax;
				// Stays null when the service has no maximum.
				if (CategoryLimit != null && res != null)
					res = Math.Min(CategoryLimit.GetAvaliablePayMaxWithoutSum(_userMoneyInput), res.Value);

				return res;
			}
		}

		/// <summary>
		/// Kept in step by the UserMoneyInput setter and RestoreCashAndInputMoney: true only with a
		/// category limit and a positive amount.
		/// </summary>
		public bool IncludedInCategoryLimit { get; private set; }

		public decimal VerificationMaxPossibleCashWithoutComissionToShow
		{
			get
			{
				// Same temporary toggle as RealPayMax, so the limit is computed without the
				// non-identified cap.
				if (!Service.Service.UseMaxNonIdentifiedSum)
					return VerificationMaxPossibleCashWithoutComission;

				Service.Service.UseMaxNonIdentifiedSum = false;
				var res = VerificationMaxPossibleCashWithoutComission;
				Service.Service.UseMaxNonIdentifiedSum = true;
				return res;
			}
		}

		public decimal MinPossibleCashWithoutComission
		{
			get
			{
				// Defaults to 1 when the service has no minimum.
				return IsRecommendedPrice && PayMinPartialPay != null
					? PayMinPartialPay.Value
					: Service.Service.PayMin ?? 1;
			}
		}

		private decimal CalculateMaxPossibleCash(decimal payMax)
		{
			//сначала считаем по Sum и Rate
			var payMaxByMaxMinMin = payMax;

			// Pay maximum plus its commission, minus the cash already received.
			decimal requiredCommissionSum = GetCommissionByPaySum(payMaxByMaxMinMin);
			var cashSumProposed = payMaxByMaxMinMin + requiredCommissionSum;

			var maxPossibleCash = cashSumProposed - TotalCashSum;

			return maxPossibleCash;

		}

		#region ICSClientService

		public decimal GetCommissionByPaySum(decimal paySum)
		{
			Commission comm;
			return GetCommissionByPaySum(paySum, out comm);
		}

		public decimal GetCommissionByPaySum(decimal paySum, out Commission comm)
		{
			// Rules are evaluated at PayOpenTime, or at the current UTC time before it is set. The
			// variable-based AdditionalCommission is added on top.
			return CommissionProcessor.CommissionByPaySum(Commissions, paySum, PayOpenTime ?? DateTime.UtcNow, out comm, UseLastHighestCommission)
				   + AdditionalCommission;
		}

		public decimal VatCommissionByPaySum(decimal paySum)
		{
			Commission comm;
			return VatCommissionByPaySum(paySum, out comm);
		}

		public decimal VatCommissionByPaySum(decimal paySum, out Commission comm)
		{
			// Always uses the shared VAT processor, whatever the payment method.
			return VatCommissionProcessor.CommissionByPaySum(Commissions, paySum, PayOpenTime ?? DateTime.UtcNow, out comm, UseLastHighestCommission)
				   + AdditionalCommission;
		}

		public decimal CommissionByCashSum(decimal cashSum)
		{
			Commission comm;
			return CommissionByCashSum(cashSum, out comm);
		}

		public decimal CommissionByCashSum(decimal cashSum, out Commission comm)
		{
			// The additional commission is taken out of the cash before the processor works
			// backwards, then added back. For example, 105 received with 2 additional is processed
			// as 103; if the processor returns 3, the result is 5.
			return CommissionProcessor.CommissionByCashSum(Commissions, cashSum - AdditionalCommission, PayOpenTime ?? DateTime.UtcNow, out comm, UseLastHighestCommission)
				   + AdditionalCommission;
		}

		public Commission GetRequiredCommission(decimal totalSumReceived)
		{
			// Unlike the other commission methods, the additional commission is not included here.
			return CommissionProcessor.GetRequiredCommission(Commissions, totalSumReceived, PayOpenTime ?? DateTime.UtcNow, UseLastHighestCommission);
		}
		#endregion

		#region Methods

		public void UpdateMoneyValues()
		{
			// Only raises notifications. No value is recalculated or stored.
			NotifyPropertyChanged("UserMoneyCash");
			NotifyPropertyChanged("UserMoneyInput");
			NotifyPropertyChanged("CommissionByPaySum");
		}

		public void SetVerificationLimitGroup(ClientServiceVerificationLimitGroup group)
		{
			// Raises no notification, although IsVerified and every verification limit depend on
			// it.
			_verificationLimitGroup = group;
		}

		public object this[string name]
		{
			get
			{
				// Matches the first variable by exact, case-sensitive name. HasVariable matches
				// case-insensitively, so it can be true while this returns null.
				var variable = Variables.FirstOrDefault(o => o.Name == name);

				return variable != null ? variable.Value : null;
			}
			set
			{
				var variable = Variables.FirstOrDefault(o => o.Name == name);

				if (variable != null)
				{
					variable.Value = value;
				}
				else
				{
					// A missing name is added with the default variable type.
					Variables.Add(new Variable { Name = name, Value = value });
				}
			}
		}

		/// <summary>
		/// Set-only. Every metadata field is overwritten, so omitted optional arguments reset an
		/// existing variable's sort order, display key, uid and flag to null.
		/// </summary>
		public object this[string name, VariableType type, int? sortOrder = null, string keyDislayValue = null, int? uid = null, bool? showOnlyOnFullDetails = null]
		{
			set
			{
				var variable = Variables.FirstOrDefault(o => o.Name == name);

				if (variable != null)
				{
					variable.Value = value;
					variable.VarType = type;
					variable.SortOrder = sortOrder;
					variable.KeyDislayValue = keyDislayValue;
					variable.Uid = uid;
					variable.ShowOnlyOnFullDetails = showOnlyOnFullDetails;
				}
				else
				{
					Variables.Add(new Variable(name, value, type, sortOrder, keyDislayValue, uid, showOnlyOnFullDetails));
				}
			}
		}

		private Variable GetVariable(string name)
		{
			return Variables.FirstOrDefault(o => o.Name == name);
		}

		public bool HasVariable(string name)
		{
			return Variables?.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase)) != null;
		}

		public bool HasVariable(string name, string value)
		{
			return Variables != null && Variables.Any(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(o.Value.ToString(), value, StringComparison.InvariantCultureIgnoreCase));
		}

		public bool HasVariable<T>(string name, T value)
		{
			// Matches only values of runtime type T, so a null value never matches.
			return Variables != null && Variables.Any(o => 
					string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase) 
					&& o.Value is T t
					&& t.Equals(value));
		}

		public bool HasNotNullVariable(string name)
		{
			return Variables != null && Variables.Any(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase) && o.Value != null);
		}

		public bool TryGetVariable(string name, out Variable variable)
		{
			variable = GetVariable(name);
			return variable != null;
		}

		public bool IsMoneyAmountValid()
		{
			// False when no amount can be determined. Otherwise the bounds check applies to the
			// stored or derived amount.
			return UserMoneyInput != null && IsMoneyAmountValid(UserMoneyInput.Value);
		}

		public bool IsMoneyAmountValid(decimal amount)
		{
			// Both bounds are inclusive, and a missing bound means no limit.
			return (Service.Service.PayMin == null || amount >= Service.Service.PayMin.Value)
				   && (Service.Service.PayMax == null || amount <= Service.Service.PayMax.Value);
		}

		public override string ToString()
		{
			return Service == null ? string.Empty : Service.Name;
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected void NotifyPropertyChanged(string name)
		{
			// The handler is copied so the delegate invoked is the one that was checked.
			var handler = PropertyChanged;

			if (PropertyChanged != null && handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		public bool CheckIfPaymentMethodVerified(int paymentMethod)
		{
			// Reports not verified when the provider or the method type cannot be found.
			return _paymentMethodTypeProvider?.GetPaymentMethodType(PaymentMethod)?.IsPaymentMethodVerified ?? false;
		}

		#endregion

		public void ClearVariables()
		{
			Variables.Clear();
		}

		public void ClearValidationVariables()
		{
			// Keeps ClientPays variables and the names in _notClearValidationVars. Everything else
			// is removed.
			Variables.RemoveWhere(x => x.VarType != VariableType.ClientPays && !_notClearValidationVars.Contains(x.Name));
		}

		public string UtmTags { get; set; }

		public bool HasVerifiedValidation { get; set; }

		public bool IsPreinfoShown { get; set; }

		public bool FixedPriceEntered { get; set; }

		public bool IsClientConfirmed
		{
			// Stored on the service object, where PayMaxWithoutClientConfirmation reads it.
			get { return Service.Service.IsClientConfirmed; }
			set
			{
				if (value != Service.Service.IsClientConfirmed)
					Service.Service.IsClientConfirmed = value;
			}
		}

		public CommunalInfo CommunalInfoContext
		{
			get { return _communalInfoContext; }
			set
			{
				if (_communalInfoContext == value)
					return;
				_communalInfoContext = value;
				NotifyPropertyChanged(nameof(CommunalInfoContext));
			}
		}

		public ServiceTypeIcon ServiceType { get; set; }

		public bool IsRest { get; set; }

		public bool AllowPartialPay
		{
			get { return Service.Service.AllowPartialPay; }
			set { Service.Service.AllowPartialPay = value; }
		}

		public bool ProhibitEditingOnMultipleServicesPage
		{
			get { return _prohibitEditingOnMultipleServicesPage; }
			set
			{
				if (value == _prohibitEditingOnMultipleServicesPage)
					return;
				_prohibitEditingOnMultipleServicesPage = value;
				NotifyPropertyChanged(nameof(ProhibitEditingOnMultipleServicesPage));
			}
		}

		public int? CommonCategoryId => Service?.Service?.ServiceCategory?.CommonServiceCategoryId;
		public CommonCategoryLimit CategoryLimit { get; set; }

		public int? SeviceStatisticId { get; set; }
		public IClientService ParentService { get; set; }

		public IList<Commission> CommissionsOverride
		{
			get { return Service?.CommissionsOverride; }
			// The list is copied onto the current Service, which is the override when one is set.
			set { Service.CommissionsOverride = value.ToList(); }
		}

		public void RestoreCashAndInputMoney(bool restoreMoneyCash = true, bool restoreMoneyInput = true)
		{
			// The fields are written directly, bypassing the setters. The reserves and
			// ReservMoneyCash stay unchanged, and notifications are raised afterwards.
			if (restoreMoneyCash)
				_userMoneyCash = UserMoneyCashReserv;
			if (restoreMoneyInput)
			{
				// Moves the category limit from the current input to the reserved one, as the
				// UserMoneyInput setter does.
				CategoryLimit?.UpdateUsedPayMaxForCommonCatrgory(_userMoneyInput, UserMoneyInputReserv);
				IncludedInCategoryLimit = CategoryLimit != null && UserMoneyInputReserv != null && UserMoneyInputReserv > 0;
				_userMoneyInput = UserMoneyInputReserv;
			}

			UpdateMoneyValues();
			NotifyPropertyChanged(nameof(TotalCommSum));
			NotifyPropertyChanged(nameof(PaySumWithCommission));
		}

		public long ParentPayId { get; set; }
		public bool UseBaseCommissionForOverrideService { get; set; }
		public int? AllowedVerificationTypeId { get; set; }
		/// <summary>
		/// Null when there is no amount_alert variable.
		/// </summary>
		public string AmountAlert => Variables?.ValueForOrDefault<string>("amount_alert", null);

		public long? PaymentBatchId { get; set; }
		public long? PaymentBatchDataId { get; set; }

		public bool? IsPaidBefore
		{
			get { return _isPaidBrfore; }
			set
			{
				if (_isPaidBrfore == value)
					return;
				_isPaidBrfore = value;
				NotifyPropertyChanged(nameof(IsPaidBefore));
			}
		}

		/// <summary>
		/// Id of the last payment
		/// </summary>
		public long? LastPayId { get; set; }

		public bool IsPayoutService => Service?.Service?.IsPayoutService ?? false;

		public long PayoutId { get; set; }

		private decimal _dispensedAmount;
		
		public decimal DispensedAmount
		{
			get
			{
				return _dispensedAmount;
			}
			set
			{
				// Notifies on every assignment, even when the value is the same.
				_dispensedAmount = value;
				NotifyPropertyChanged(nameof(DispensedAmount));
			}
		}

		public BusinessObjects.PayoutStatusCodes PayoutStatusCode { get; set; }

		public DateTime? PayoutOpenTime { get; set; }

		private static IDBDetailsManager DetailsProvider
		{
			// Resolved on first use and shared by all instances. BlackListOfPaymentDetails reads
			// it.
			get { return _detailsProvider ?? (_detailsProvider = DependencyManager.Resolve<IDBDetailsManager>()); }
		}
	}
}
