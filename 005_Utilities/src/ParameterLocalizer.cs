using Interfaces.DB;
using Interfaces.Language;
using Garvifen.BusinessObjects;

namespace Utilities
{
    /// <summary>
    /// Локалізація назв параметрів платежу (детальна інформація по платежу).
    /// </summary>
    public static class ParameterLocalizer
    {
        private static ILanguageContext _languageContext;
        private static IDBDetailsManager _detailsProvider;
        /// <summary>
        /// Dependencies are resolved on first use rather than during type initialisation.
        /// </summary>
        private static ILanguageContext LanguageContext 
            => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());
        private static IDBDetailsManager DetailsProvider 
            => _detailsProvider ?? (_detailsProvider = DependencyManager.Resolve<IDBDetailsManager>());

        /// <summary>
        /// Повертає об’єкт із UID і назвою поля платежу для параметра з БД або для заданої назви параметра.
        /// </summary>
        /// <param name="stringValue">Назва/ключ параметра платежу.</param>
        public static PaymentDetailsDictionaryInfo GetParameterInfo(string stringValue)
        {
            // A database entry takes precedence. The built-in keys below apply only when it
            // returns null.
            var info = DetailsProvider.GetUidForDetailsKey(stringValue);

            if (info != null) return info;

            info = new PaymentDetailsDictionaryInfo();
            // Some keys share a UID, such as payer_name and payer_fio. Only the display-data keys
            // and serv_name set Priority. No built-in case sets LocalizedUid, so
            // GetLocalizedParameter translates the UID instead.
            switch (stringValue)
            {
                case "tel_number":
                    info.Uid = Uids.TelNumber;
                    break;
                case "acc_number":
                    info.Uid = Uids.AccNumberParam;
                    break;
                case "tran_dest":
                    info.Uid = Uids.TranDest;
                    break;
                case "credit_mfo":
                    info.Uid = Uids.CreditMfo;
                    break;
                case "dest_okpo":
                    info.Uid = Uids.DestOkpo;
                    break;
                case "recipient_name":
                    info.Uid = Uids.RecipientName;
                    break;
                case "recipient_inn":
                    info.Uid = Uids.RecipientInn;
                    break;
                case "credit_account_number":
                    info.Uid = Uids.CreditAccountNumber;
                    break;
                case "dest_name":
                    info.Uid = Uids.DestName;
                    break;
                case "payer_name":
                case "payer_fio":
                    info.Uid = Uids.PayerName;
                    break;
                case "additional_parameter1":
                    info.Uid = Uids.AdditionalParameter1;
                    break;
                case "date_from":
                    info.Uid = Uids.DateFrom;
                    break;
                case "date_to":
                    info.Uid = Uids.DateTo;
                    break;
                case "bank_name":
                    info.Uid = Uids.BankName;
                    break;
                case "card_number":
                    info.Uid = Uids.CardNumber;
                    break;
                case "receiver_phone":
                case "dest_phone_number":
                    info.Uid = Uids.ReceiverPhone;
                    break;
                case "payer_phone_number":
                case "sender_phone":
                    info.Uid = Uids.SenderPhone;
                    break;
                case "iban":
                    info.Uid = Uids.Iban;
                    break;
                case "display_data_override":
                    info.Uid = Uids.DisplayDataOverride;
                    info.Priority = 100;
                    break;
                case "dest_bank_mfo":
                    info.Uid = Uids.DestBankMfo;
                    break;
                case "dest_bank_name":
                    info.Uid = Uids.DestBankName;
                    break;
                case "_dv_dest_account_number":
                    info.Uid = Uids.DestAccountNumber;
                    break;
                case "_display_data_":
                    info.Uid = Uids.DisplayDataKey;
                    info.Priority = 100;
                    break;
                case "familnyj_message":
                    info.Uid = Uids.FamilnyjMessage;
                    info.Priority = 100;
                    break;
                case "unpaid_amount":
                    info.Uid = Uids.UnpaidAmount;
                    break;
                case "pay_id":
                    info.Uid = Uids.PayId;
                    break;
                case "serv_name":
                    info.Uid = Uids.ServName;
                    info.Priority = 999;
                    break;
                default:
                    // An unknown key gets no UID. Its label is the translation of the key, with
                    // the key itself as fallback text.
                    info.LocalizedUid = LanguageContext.Translate(stringValue, stringValue);
                    break;
            }

            return info;
        }

        /// <summary>
        /// Повертає об’єкт із UID і назвою поля платежу для параметра з БД або для заданої назви параметра.
        /// </summary>
        /// <param name="paramName">Назва/ключ параметра платежу.</param>
        /// <param name="defaultParamName">Назва параметра за замовчуванням.</param>
        /// <param name="uid">UID назви параметра.</param>
        /// <returns>Об’єкт типу PaymentDetailsDictionaryInfo з назвою параметра і з UID.
        /// Якщо вказано uid, повертає об’єкт у якому вказано вказаний UID і назву з локалізації для вказаного UID.
        /// Якщо uid не вказано, повертається об’єкт у якому вказано назву defaultParamName і не вказано uid.
        /// Якщо uid і defaultParamName не вказано, то повертається об’єкт з результатом методу 
        /// GetParameterInfo(paramName)</returns>
        public static PaymentDetailsDictionaryInfo GetLocalizedParameter(string paramName, string defaultParamName = null, int? uid = null)
        {
            var result = new PaymentDetailsDictionaryInfo();

            // An explicit uid or default name skips the key lookup. With a uid, the label is its
            // translation, falling back to defaultParamName, then paramName. Without a uid,
            // defaultParamName is used as is: ("x", "Amount") gives Uid null and label "Amount".
            if (uid.HasValue || !string.IsNullOrEmpty(defaultParamName))
            {
                result.Uid = uid;
                result.LocalizedUid = uid.HasValue
                    ? LanguageContext.TranslateWithDefault(uid.Value, defaultParamName ?? paramName)
                    : defaultParamName ?? paramName;
                return result;
            }

            // This point is reached with defaultParamName null or empty. An empty one is not null,
            // so it, not paramName, becomes the fallback text below.
            result = GetParameterInfo(paramName);
            if (string.IsNullOrEmpty(result.LocalizedUid))
            {
                // The UID number is the translation key, so Uid 1419 looks up "1419". With no UID,
                // the key is empty.
                result.LocalizedUid = LanguageContext.Translate(result.Uid?.ToString() ?? string.Empty
                    , defaultParamName ?? paramName);
            }

            return result;
        }
    }
}
