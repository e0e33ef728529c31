/*
 * Parses a scanned barcode for the given service, or for the current one, using that service's
 * dictionary settings. It strips a required prefix, splits both the code and a field-name template
 * by the separator characters, and stores each value in user variables under the matching template
 * name. A field named pay_sum becomes a fixed payment amount when the service accepts it. On a
 * limit breach it flags verification, opens the verification page or a limit message, and returns
 * false. On success it marks the current item as read and, on the UI thread, refreshes command
 * states and raises BarcodeParsed.
 */
using Dispatcher.Commands;
using Interfaces;
using Interfaces.ClientService;
using log4net;
using Garvifen.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;
using Utilities.ServiceHelpers;
using System.Linq;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dispatcher.Helpers
{
    public static class BarcodeParserHelper
    {
        /// <summary>
        /// Template names are lowercased before this comparison, so "PAY_SUM" also marks the amount
        /// field.
        /// </summary>
        public const string PaySum = "pay_sum";
        /// <summary>
        /// Raised with a null sender from the UI thread after a successful parse; the args carry
        /// the code with its prefix already removed.
        /// </summary>
        public static event EventHandler<BarcodeParsedEventArgs> BarcodeParsed;
        static ILog Log = LogManager.GetLogger("BarcodeParserHelper");

        public static bool ParseCode(string code, IClientService service = null)
        {
            // Falls back to the manager's current item when no service is passed.
            service = service == null ? Context.ModuleContext.ClientServiceManager.CurrentItem : service;
            //если команда пустая или не заданы - выбываем 
            if (string.IsNullOrEmpty(code) || !Context.ModuleContext.ServiceDictionary.GetValue<bool>(service.ServiceId, "BarcodeReader", "UseBarcodeReader", false))
            {
                Log.Info($"Код буде проігноровано так як UseBarcodeReader - не задано або false.");
                return false;
            }
            //провіряємо префікс 
            string barcodePrefix = Context.ModuleContext.ServiceDictionary.GetValue<string>(service.ServiceId, "BarcodeReader", "BarcodePrefix");
            // Example: with prefix "AB", the code "AB123;456" becomes "123;456"; a code without
            // the prefix is rejected.
            if (!string.IsNullOrEmpty(barcodePrefix))
            {
                if (!code.StartsWith(barcodePrefix))
                {
                    Log.Info($"Неможливо обробити код. BarcodePrefix не співпадає із зчитаним кодом.");
                    return false;
                }
                else
                    code = code.Substring(barcodePrefix.Length);
            }

            string template = Context.ModuleContext.ServiceDictionary.GetValue<string>(service.ServiceId, "BarcodeReader", "BarcodeTemplate");
            string separator = Context.ModuleContext.ServiceDictionary.GetValue<string>(service.ServiceId, "BarcodeReader", "BarcodeTemplateSeparator");

            // Only a null value gets a default; an empty string in the dictionary is kept and
            // rejected below.
            template = template ?? "tel_number;acc_number";
            separator = separator ?? ";";

            if (string.IsNullOrEmpty(template))
            {
                Log.Info($"Неможливо обробити код. Не задано BarcodeTemplate в налаштуваннях сервісу.");
                return false;
            }
            if (string.IsNullOrEmpty(separator))
            {
                Log.Info($"Неможливо обробити код. Не задано BarcodeTemplateSeparator в налаштуваннях сервісу.");
                return false;
            }

            // Each separator character is its own delimiter. With the default template,
            // "0501234567;12345" gives tel_number=0501234567 and acc_number=12345.
            string[] templatePrefixes = template.Split(separator.ToCharArray());
            string[] data = code.Split(separator.ToCharArray());

            if (data != null && data.Any() && templatePrefixes != null && templatePrefixes.Any())
            {
                int ind = 0;
                bool cantSetPaySum = false;
                decimal? paySum = null;
                foreach (var item in data)
                {
                    // Data fields beyond the template are ignored; when there are fewer data
                    // fields, the remaining template names are left unset.
                    if (ind >= templatePrefixes.Length)
                        break;
                    if (templatePrefixes[ind].ToLower() == PaySum)
                    {
                        // An unparseable amount leaves paySum null, so no amount is applied; the
                        // raw text is still stored as a user variable below.
                        paySum = ConverterHelper.ToNullableDecimal(item);
                        if (paySum != null)
                        {
                            bool limitExceeded;

                            // limitExceeded tells a limit breach, which leads to verification,
                            // apart from other rejections, which are only logged while parsing
                            // goes on.
                            if (service.CanSetUserMoneyInput(paySum, out limitExceeded))
                            {
                                Log.Info($"Встановлюємо суму оплати з коду paySum:{paySum:C2}₴.");
                                service.SetPaySum(paySum);
                                // Validation data gets the value the service holds after
                                // SetPaySum, not the raw parsed amount.
                                service[ValidationDataKey.PaySum] = service.UserMoneyInput.Value;
                                service.IsFixedPrice = true;
                            }
                            else if (limitExceeded)
                            {
                                Log.Info($"Неможливо втановити суму оплати сервісу, буде запропоново пройти верифікацію. paySum:{paySum:C2}₴, servMin:{service.PayMin:C2}₴, servMax:{service.PayMax:C2}₴.");
                                // The amount is kept in global variables so that it can be applied
                                // after verification.
                                Context.ModuleContext.ClientServiceManager.GlobalVariables.SetValue("verification_required", true);
                                Context.ModuleContext.ClientServiceManager.GlobalVariables.SetValue("PaySumToSetAfterVerification", paySum);
                                cantSetPaySum = true;
                            }
                            else
                            {
                                Log.Info($"Неможливо втановити суму оплати сервісу. paySum:{paySum:C2}₴, servMin:{service.PayMin:C2}₴, servMax:{service.PayMax:C2}₴.");
                            }
                        }
                    }
                    // Every field, pay_sum included, is stored as raw text; if a template name
                    // repeats, the later value wins.
                    Context.ModuleContext.ClientServiceContext.UserVariables[templatePrefixes[ind]] = item;

                    ind++;
                }
                // This check runs after all fields are stored, so user variables are filled even
                // when false is returned.
                if (cantSetPaySum)
                {
                    if (Context.ModuleContext.ClientServiceManager.CanBeVerified)
                    {
                        Log.Info($"Відкриття сторінки верифікації.");
                        WindowCommands.LoadStartVerificationPage.Execute(null);
                    }
                    else
                    {
                        Log.Info($"Верифікація недоступна.");
                        UIDispatcher.ShowMessageBoxLimitExceededMessageBox(paySum, 10, clearCurrentPage: true, canBeVerified: false);
                    }
                    return false;
                }

                // This marks the manager's current item, which is the parsed service only when no
                // service was passed in.
                Context.ModuleContext.ClientServiceManager.CurrentItem.BarcodeReaded = true;
                // The command-state refresh and the event are posted through Run.OnUiThread so
                // they run on the UI thread.
                Run.OnUiThread(null, () =>
                {
                    CommandManager.InvalidateRequerySuggested();
                    OnBarcodeParsed(code);
                });
                return true;
            }
            return false;
        }

        private static void OnBarcodeParsed(string code) => BarcodeParsed?.Invoke(null, new BarcodeParsedEventArgs(code));
    }

    public class BarcodeParsedEventArgs : EventArgs
    {
        public BarcodeParsedEventArgs(string code)
        {
            this.Barcode = code;
        }

        public string Barcode { get; set; }
    }
}
