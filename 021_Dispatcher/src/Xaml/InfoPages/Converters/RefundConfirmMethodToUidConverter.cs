/*
 * Turns a refund confirmation method into the translated prompt for a binding, by choosing a
 * translation id and a Ukrainian default text and passing both to the language context.
 * ConvertBack exists only to satisfy the interface and returns null.
 */
using System;
using System.Windows.Data;
using Dispatcher.Helpers;
using Interfaces.Language;
using Garvifen.BusinessObjects.RefundPaymentData;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.Converters
{
    public class RefundConfirmMethodToUidConverter : IValueConverter
    {
        /// <summary>
        /// Id 0 and the default text below are used for null, for values of other types and for
        /// enum members with no case.
        /// </summary>
        private const int DefaultConfirmMethod = 0;

        private const string DefaultConfirmMethodDef = "Введіть код з смс:";

        /// <summary>
        /// The static field lets the resolved language context be shared. The first instance
        /// resolves it, and later instances reuse the stored one through the instance initializer.
        /// </summary>
        private static ILanguageContext _languageContext;

        protected ILanguageContext LanguageContext =
            _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

        /// <summary>
        /// Конвертор Уида варианта подтверждения возврата
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var resultId = DefaultConfirmMethod;
            var resultString = DefaultConfirmMethodDef;
            // The type test also rejects null, and in that case the defaults are returned.
            if (value is RefundConfirmWelvitoMehtod)
            {
                switch ((RefundConfirmWelvitoMehtod)value)
                {
                    case RefundConfirmWelvitoMehtod.QrWelvitoCallRefcode:
                        resultId = 2959;
                        resultString = "Введіть останні 4 цифри номера що вам телефонує:";
                        break;

                    case RefundConfirmWelvitoMehtod.QrWelvitoSmsAndCallCode:
                        resultId = 2960;
                        resultString = "Введіть останні 4 цифри номера що вам телефонує або код який надиктовується:";
                        break;

                    case RefundConfirmWelvitoMehtod.QrWelvitoTelegramCode:
                        resultId = 2961;
                        resultString = "Введіть код з Galdelin бота в Telegram:";
                        break;
                }
            }

            // The chosen id and its fallback text go to TranslateWithDefault together, so an id
            // with no entry still yields the default wording.
            return LanguageContext.TranslateWithDefault(resultId, resultString);
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
