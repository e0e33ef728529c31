/*
 * Splits a parameter string into key/value pairs and adds each pair to a client service as a
 * read-only variable. Keys that the localizer maps to a uid also get a display requisite, so the
 * uid is shown instead of the server's name. A "tel_number" value is reformatted without the
 * country code. If that fails and the phone is the only parameter, the service is marked invalid,
 * deselected and keeps the raw value.
 */
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Service;
using Utilities.ExtensionHelpers;
using Utilities;

namespace Dispatcher.Extensions
{
    static class ClientServiceExtensions
    {
        public static void FillServiceVariable(this IClientService serviceVariable, string props)
        {            
            // A null string leaves the service untouched: no variables and no requisites are
            // added.
            if (props == null) 
                return;
            var variable = props.GetParameterDictionary();
            //Берем переменные из строки, добавляем их в сервис и устанавляваем название для отображения вместо тех что с сервера
            foreach (var keyValuePair in variable)
            {
		        string value;
                if (keyValuePair.Key == "tel_number")
                {
                    value = keyValuePair.Value.GetFormattedPhoneWithoutCountryCode();
                    if (value == null && variable.Count == 1)
                    {
                        serviceVariable.IsMarkedAsInvalid = true;
                        serviceVariable.IsUserSelected = false;
                        value = keyValuePair.Value;
                    }
                    // A failed reformat of a phone that is not the only parameter keeps the raw
                    // text without marking the service.
                    if (value == null)
                        value = keyValuePair.Value;
                }
                else
                    value = keyValuePair.Value;

                // Keys with no uid still become variables; they just get no display requisite.
                var uid = TerminalParameterLocalizer.GetParameterUid(keyValuePair.Key);

                if (uid.HasValue)
                    serviceVariable.SetDisplayRequisite(
                        new ServiceDisplayRequisite
                        {
                            Name = uid.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            Value = keyValuePair.Key,
                            IsUid = true
                        });

                serviceVariable.Variables.Add(
                    new Variable(keyValuePair.Key, value, VariableType.ReadOnly));
            }
        }
    }
}
