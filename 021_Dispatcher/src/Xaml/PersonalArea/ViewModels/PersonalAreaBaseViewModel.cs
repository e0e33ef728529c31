/*
 * Shared base for the personal-area page models. It resolves the API client and the session, and
 * sets up per-session caches for payment codes, paid batches, single and multiple templates,
 * payments and client data. Each cache gets a loader that calls the API through
 * HandleResponseError, so a failed call shows a message and yields the returned Data or a default
 * value instead of a ServerCommunicationException. WrapToLoadingWindow runs a callback at once
 * when a cache is already filled for the current token, and otherwise loads the cache first. The
 * phone number is kept in a static field, so every derived page model sees the same value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dispatcher.Controls;
using Dispatcher.Handlers;
using Dispatcher.Helpers;
using Interfaces.Modules;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Data;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Interfaces.Network.Clients;
using Dispatcher.Xaml.PersonalArea.Helpers;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// Логіка: PersonalAreaBaseViewModel
    /// </summary> 
    public class PersonalAreaBaseViewModel : PageVM
    {
        /// <summary>
        /// Both members are resolved for each new instance, before the constructor body runs.
        /// </summary>
        protected IPersonalAreaService ApiClient { get; set; } = DependencyManager.Resolve<IConnectionManager>().PersonalAreaService;

        protected PersonalAreaSession PersonalAreaSession { get; set; } = DependencyManager.Resolve<PersonalAreaSession>();

        /// <summary>
        /// The source of the payments made again from the client's templates.
        /// </summary>
        protected PaymentSource ClientPaymentSource => PaymentSource.PersonalAccountPaymentTemplate;

        /// <summary>
        /// Every cache is created per instance, and each gets a name string alongside its loader.
        /// </summary>
        protected readonly PersonalAreaSessionStorage<IEnumerable<PaymentBatchCode>> PaymentBatchCache;
        protected readonly PersonalAreaSessionStorage<IEnumerable<PaidPaymentBatch>> PaidPaymentBatchCache;
        protected readonly PersonalAreaSessionStorage<IEnumerable<ClientTemplate>> PaymentTemplateCache;
        protected readonly PersonalAreaSessionStorage<IEnumerable<ClientTemplate>> PaymentMultipleTemplateCache;
        protected readonly PersonalAreaSessionStorage<IEnumerable<ClientPaymentDetail>> PaymentsCache;
        protected readonly PersonalAreaSessionStorage<ClientData> ClientCache;


        public PersonalAreaBaseViewModel()
        {
            // Copies the session's phone number into the shared static field each time a page
            // model is built.
            ClientPhoneNumber = PersonalAreaSession.ClientPhoneNumber;

            PaymentBatchCache =
                new PersonalAreaSessionStorage<IEnumerable<PaymentBatchCode>>(
                    () => HandleResponseError(() => ApiClient.GetKoshikPaymentCodes())?.PaymentBatchCodes,
                    "PaymentBatchCache");

            PaidPaymentBatchCache =
                new PersonalAreaSessionStorage<IEnumerable<PaidPaymentBatch>>(
                    () => HandleResponseError(() => ApiClient.GetKoshikPaidPayments())?.PaymentBatches,
                    "PaidPaymentBatchCache");

            PaymentTemplateCache =
                new PersonalAreaSessionStorage<IEnumerable<ClientTemplate>>(
                    () => HandleResponseError(() => ApiClient.GetPaymentsTemplatesAll(false))?.ClientTemplates,
                    "PaymentTemplateCache");

            // Uses the same endpoint as PaymentTemplateCache, called with true instead of false.
            PaymentMultipleTemplateCache =
            new PersonalAreaSessionStorage<IEnumerable<ClientTemplate>>(
               () => HandleResponseError(() => ApiClient.GetPaymentsTemplatesAll(true))?.ClientTemplates,
               "PaymentMultipleTemplateCache");

            PaymentsCache =
                new PersonalAreaSessionStorage<IEnumerable<ClientPaymentDetail>>(
                    () => HandleResponseError(() => ApiClient.GetPayments())?.Payments,
                    "PaymentsCache");

            // Besides returning the client data, this loader stores it in
            // PersonalAreaSession.Client, so filling the cache also updates the session, even when
            // the result is null.
            ClientCache =
                new PersonalAreaSessionStorage<ClientData>(
                    () =>
                    {
                        var client = HandleResponseError(() => ApiClient.GetClient())?.ClientData;
                        PersonalAreaSession.Client = client;
                        return client;
                    },
                    "ClientCache");
        }

        /// <summary>
        /// Static, so one value is shared by every personal-area page model.
        /// </summary>
        private static string _clientPhoneNumber;

        public string ClientPhoneNumber
        {
            get { return _clientPhoneNumber; }
            set
            {
                if (_clientPhoneNumber == value)
                    return;
                _clientPhoneNumber = value;
                NotifyPropertyChanged("ClientPhoneNumber");
            }
        }

        /// <summary>
        /// Keeps only the characters Char.IsDigit accepts: "+38 (050) 123-45-67" becomes
        /// "380501234567". LINQ's Where throws ArgumentNullException for a null string.
        /// </summary>
        protected string SanitizePhoneNumber(string phoneNumber)
        {
            return new string(phoneNumber.Where(Char.IsDigit).ToArray());
        }

        protected void WrapToLoadingWindow<T>(PersonalAreaSessionStorage<T> cache, Action completeCallback)
        {
            // The token is read once, so the check and the load use the same session key.
            var session = PersonalAreaSession.Token;

            // A cache not yet filled for this token shows the validation window and loads on a
            // background task, and the callback then runs only if the loaded value is not null. A
            // filled cache runs the callback at once on the calling thread.
            if (!cache.IsWarmedUp(session))
            {
                UIDispatcher.ShowValidationWindow();
                Task.Factory.StartNew(() => { return cache.GetValue(session); }).ContinueWith(t =>
                {
                    if (t.Result != null)
                    {
                        completeCallback();
                    }
                });
            }
            else
            {
                completeCallback();
            }
        }

        /// <summary>
        /// Runs the call and returns its Data. When the error flag is set, a message for ErrorInfo
        /// is shown but Data is still returned. A ServerCommunicationException is logged with its
        /// response text, a fixed message is shown and default(T) is returned; other exceptions are
        /// not caught here.
        /// </summary>
        protected static T HandleResponseError<T>(Func<KioskApiResult<T>> longTermFunc)
        {
            try
            {
                var response = longTermFunc();
                if (response.Error)
                {
                    UIDispatcher.ShowTextMessageBox(KioskApiErrorHandler.GetApiErrorMessageUid(response.ErrorInfo));
                }
                return response.Data;
            }
            catch (ServerCommunicationException e)
            {
                Logger.Error(e.Description + " Response = <" + e.Response + ">", e);
                UIDispatcher.ShowTextMessageBox(1912);
                return default(T);
            }
        }
    }
}
