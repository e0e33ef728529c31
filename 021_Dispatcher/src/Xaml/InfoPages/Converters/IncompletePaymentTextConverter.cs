/*
 * Turns the first bound value into a translated message. If that value converts to true, it uses
 * the first incomplete-payment message; if it converts to false, it uses the second. The result is
 * null when the module has no language context.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Xaml.InfoPages.Converters
{
    class IncompletePaymentTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only values[0] is read, so any further bindings in the multi-binding have no effect
            // on the text.
            var isPaymentIncomplete = Utilities.ExtensionHelpers.ConverterHelper.ToBoolean(values[0]);
            return Context.ModuleContext.LanguageContext?.Translate(isPaymentIncomplete 
                                                                    ? (int)Interfaces.DB.Enums.Terminal1LangMessage.IncompletePayment1
                                                                    : (int)Interfaces.DB.Enums.Terminal1LangMessage.IncompletePayment2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter only works one way, so bindings that use it must not write back.
            throw new NotSupportedException();
        }
    }
}
