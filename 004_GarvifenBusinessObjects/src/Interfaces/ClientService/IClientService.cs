/*
 * Declares the contract for one service being paid: its service and commission setup, money
 * amounts and limits, named variables, verification and category-limit state, payment method, and
 * batch, parent and payout identifiers. It extends IClientServiceConvertible, so any implementer
 * can be passed where that read-only payment view is expected, and INotifyPropertyChanged, so
 * bound views can observe changes. Only members are declared; totals, limits and commissions are
 * produced by the implementer.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.Verification;
using Garvifen.BusinessObjects.Details;
using System.ComponentModel;
using Garvifen.BusinessObjects.Service;

namespace Interfaces.ClientService
{
    /// <summary>
    /// PayId and ProhibitEditingOnMultipleServicesPage repeat read-only base members with setters
    /// and hide them; one public get/set property in an implementing class satisfies both
    /// declarations at once.
    /// </summary>
    public interface IClientService : IClientServiceConvertible, INotifyPropertyChanged
    {
        CommissionProcessorBase CommissionProcessor { get; set; }
        bool HasProperties { get; }
        Dictionary<string, string> Properties { get; }
        ServiceInfo Service { get; set; }
        int ServiceGroupId { get; }
        List<string> DetailsForCheckingDuplicates { get; }
        IList<Commission> Commissions { get; }
        DateTime? PayOpenTime { get; set; }
        DateTime? PayCloseTime { get; set; }
        int? TimeOffset { get; set; }
        string EntryPage { get; set; }
        /// <summary>
        /// Write-only: callers can assign an override service but cannot read it back through this
        /// interface.
        /// </summary>
        ServiceInfo OverrideService { set; }
        bool IsValid { get; set; }
        bool IsPaid { get; set; }
        bool IsNfcUsed { get; set; }
        bool BarcodeReaded { get; set; }
        string PhoneNumber { get; set; }
        /// <summary>
        /// Of the payment totals, only TotalCashSum can be set; TotalCommSum and TotalPaySum are
        /// readable only.
        /// </summary>
        PaymentInfo PayInfo { get; }
        decimal TotalCashSum { get; set; }
        decimal TotalCommSum { get; }
        decimal TotalPaySum { get; }
        int? StatusCodeId { get; set; }
        string PayDesc { get; set; }
        long KioskLockId { get; set; }
        /// <summary>
        /// The terminal address the payment system (UPS) knows the payment under.
        /// </summary>
        int? TerminalAddressID { get; set; }
        /// <summary>
        /// SetRecommendedPrice takes optional payMin and payMax that default to null when omitted.
        /// </summary>
        void SetFixedPrice(decimal amount);
        void SetRecommendedPrice(decimal amount, decimal? payMin = null, decimal? payMax = null);
        void ClearVariables();
        void ClearValidationVariables();
        /// <summary>
        /// These money values are nullable, so an absent value stays distinct from 0.
        /// </summary>
        decimal? UserMoneyInput { get; set; }
        decimal PayMin { get; }
        decimal PayMax { get; }
        decimal RealPayMax { get; }
        decimal? UserMoneyCash { get; set; }
        decimal AdditionalCommission { get; }
        decimal? ReservMoneyCash { get; }


        /// <summary>
        /// Redeclared with a setter; through an IClientServiceConvertible reference only the getter
        /// is reachable.
        /// </summary>
        long PayId { get; set; }
        string DisplayData { get; set; }
        Dictionary<string, DisplayDetails> DisplayDetails { get; }
        List<string> HiddenDetails { get; set; }
        bool IsFixedPrice { get; set; }
        bool IsRecommendedPrice { get; set; }
        bool IsPartialPaid { get; }
        bool IsVerified { get; }
        bool? VerificationPassed { get; set; }
        decimal? PayMaxOverride { get; set; }
        decimal? PayMinPartialPay { get; set; }
        decimal? PayMaxPartialPay { get; set; }
        decimal? PayMaxWithoutClientConfirmation { get; set; }
        bool UseMaxWithoutClientConfirmation { get; }
        bool IsDelivery { get; set; }

        decimal MinRequiredCash { get; }
        decimal MaxPossibleCash { get; }
        /// <summary>
        /// Each commission lookup has an overload with an out Commission that also hands back the
        /// commission object used, besides the returned amount.
        /// </summary>
        decimal GetCommissionByPaySum(decimal paySum);
        decimal GetCommissionByPaySum(decimal paySum, out Commission commission);
        decimal CommissionByCashSum(decimal cashSum);
        decimal CommissionByCashSum(decimal cashSum, out Commission commission);
        Commission GetRequiredCommission(decimal totalSumReceived);

        Commission UsedCommission { get; set; }
        void UpdateMoneyValues();
        void SetVerificationLimitGroup(ClientServiceVerificationLimitGroup group);
        /// <summary>
        /// Variables by name; the second indexer is set-only and also takes the variable type plus
        /// optional sort order, display key, uid and full-details flag, e.g. service["x",
        /// VariableType.UserInput] = value.
        /// </summary>
        object this[string name] { get; set; }
        object this[string name, VariableType type, int? sortOrder = null, 
            string keyDislayValue = null, int? uid = null, bool? showOnlyOnFullDetails = null] { set; }
        /// <summary>
        /// Presence checks by name alone, or by name and a value given as a string or as any type
        /// T.
        /// </summary>
        bool HasVariable(string name);
        bool HasVariable(string name, string value);
        bool HasVariable<T>(string name, T value);
        bool HasNotNullVariable(string name);
        /// <summary>
        /// Try pattern: the bool result tells whether the variable was found, and the Variable
        /// comes back through the out parameter.
        /// </summary>
        bool TryGetVariable(string name, out Variable variable);

        bool IsMoneyAmountValid();
        bool IsMoneyAmountValid(decimal amount);
        bool IsUserSelected { get; set; }
        bool IsMarkedAsInvalid { get; set; }
        ICollection<ServiceDisplayRequisite> DisplayRequisites { get; }
        void SetDisplayRequisite(ServiceDisplayRequisite requisite);
        DateTime? GetPayCloseTime();
        int PaymentMethod { get; set; }
        int PaymentMethodType { get; }
        int LastValidatedPaymentMethod { get; set; }
        bool IsInitialValidation { get; set; }
        PaymentSource PaymentSource { get; set; }
        IEnumerable<int> AvailablePaymentMethods { get; }
        string UtmTags { get; set; }
        bool IsFixedPriceReal { get; }
        decimal? CalculatedMoney { get; }
        decimal PaySumWithCommission { get; }
        decimal CommissionByPaySum { get; }
        decimal Commission { get; }
        decimal MinRequiredCommission { get; }
        decimal VerificationPossiblePayMax { get; }
        decimal VerificationMaxPossibleCash { get; }
        decimal VerificationMaxPossibleCashWithoutComission { get; }
        decimal MinPossibleCashWithoutComission { get; }
        bool HasVerifiedValidation { get; set; }
        bool IsPreinfoShown { get; set; }
        bool FixedPriceEntered { get; set; }
        bool IsClientConfirmed { get; set; }
        decimal VerificationMaxPossibleCashWithoutComissionToShow { get; }
        CommunalInfo CommunalInfoContext { get; set; }

        ServiceTypeIcon ServiceType { get; set; }
        bool IsRest { get; set; }
        bool AllowPartialPay { get; set; }
        /// <summary>
        /// Redeclared with a setter over the read-only base member, as with PayId.
        /// </summary>
        bool ProhibitEditingOnMultipleServicesPage { get; set; }

        int? CommonCategoryId { get; }
        CommonCategoryLimit CategoryLimit { get; set; }
        decimal? PayMaxCategoryLimit { get; }
        bool IncludedInCategoryLimit { get; }

        int? SeviceStatisticId { get; set; }

        IClientService ParentService { get; set; }

        long ParentPayId { get; set; }

        bool UseBaseCommissionForOverrideService { get; set; }

        /// <summary>
        /// Both flags default to true, so a call with no arguments restores both cash and input
        /// money.
        /// </summary>
        void RestoreCashAndInputMoney(bool restoreMoneyCash = true, bool restoreMoneyInput = true);
        long? PaymentBatchId { get; set; }
        long? PaymentBatchDataId { get; set; }
        bool? IsPaidBefore { get; set; }
        long? LastPayId { get; set; }
        bool DisplayOnlyUserInputDetails { get; }
        bool IsPayoutService { get; }
        long PayoutId { get; set; }
        decimal DispensedAmount { get; set; }
        /// <summary>
        /// Fully qualified because PayoutStatusCodes lives in the root Garvifen.BusinessObjects
        /// namespace.
        /// </summary>
        Garvifen.BusinessObjects.PayoutStatusCodes PayoutStatusCode { get; set; }
        DateTime? PayoutOpenTime { get; set; }
        int? AllowedVerificationTypeId { get; set; }
        string AmountAlert { get; }
        Dictionary<string, string> AccNumProperties { get; }
    }
}
