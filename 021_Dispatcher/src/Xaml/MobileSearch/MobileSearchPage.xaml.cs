/*
 * MobileSearchVM chooses a service by the code of a phone number. Its services are those under the
 * current button. Each activated service lists its codes in its "Phone"/"Codes" setting, separated
 * by '|'. Setting ActiveCode looks the code up on a background thread and selects the matching
 * service, or the service that was current when the model was built. Selecting a service loads it
 * into the client service context. ValidateCommand stores the phone number, resets the amount, and
 * starts validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MobileSearch;
using Interfaces;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities.ExtensionHelpers;
using Utilities;

namespace Dispatcher.Xaml.MobileSearch
{
	/// <summary>
	/// Логика взаймодействия для MobileSearchPage.xaml
	/// </summary>
	internal class MobileSearchVM : PageVM
	{
		#region Fields

		private ServiceInfo _defaultService;
		private string activeCode;
		private Dictionary<string, int> servicesCodeDictionary;
		private ButtonInfo currentButton;
		private IEnumerable<ServiceInfo> services = new List<ServiceInfo>();
		private ServiceInfo selectedService;

		private bool isPhoneNumberValid;

		#endregion Fields

		#region Constructor

		public MobileSearchVM()
		{
			// Services stays an empty list when neither the current service nor its parent button
			// id yields a button.
			if (CurrentButton != null)
			{
				Services = DBContext.ServiceManager.GetBriefServiceInfoList(CurrentButton.ID);
			}

			// The service current at construction is kept as the fallback for codes that match no
			// service.
			_defaultService = ClientServiceManager.CurrentItem.Service;
		}

		#endregion Constructor

		#region Properties

		public IEnumerable<ServiceInfo> Services
		{
			get { return services; }
			set
			{
				services = value;
				NotifyPropertyChanged("Services");
				NotifyPropertyChanged("AvailableCodes");
			}
		}

		public Dictionary<string, int> ServicesCodeDictionary
		{
			get
			{
				// The dictionary is built on first read and kept. If two services list the same
				// code, the first one in Services keeps it. Example: service 5 with "900|901" and
				// service 7 with "901|902" give 900→5, 901→5 and 902→7.
				if (servicesCodeDictionary == null)
				{
					servicesCodeDictionary = new Dictionary<string, int>();

					foreach (ServiceInfo info in Services.Where(o => o.Service.Activated))
					{
						string codes = ((IServiceParametersProvider)ServiceDictionary).GetValue<string>(info.Service.ServiceID, "Phone", "Codes");
						if (!string.IsNullOrEmpty(codes))
						{
							foreach (string code in codes.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(code => !servicesCodeDictionary.ContainsKey(code)))
							{
								servicesCodeDictionary.Add(code, info.Service.ServiceID);
							}
						}
					}
				}
				return servicesCodeDictionary;
			}
		}

		public string AvailableCodes
		{
			// The codes the page accepts are the dictionary keys, joined with '|'.
			get { return ServicesCodeDictionary.Keys.AggregatedStringWithSeparator("|"); }
		}

		public string ActiveCode
		{
			get { return activeCode; }
			set
			{
				// Setting the same code again does not repeat the lookup.
				if (activeCode == value)
				{
					return;
				}
				activeCode = value;
				// The lookup runs on a background thread. SelectedService may therefore change
				// after ActiveCode has already been reported.
				FindConformingService();
				NotifyPropertyChanged("ActiveCode");
			}
		}

		public bool IsServiceSelected
		{
			get { return SelectedService != null; }
		}

		public bool IsCalculatorEnabled
		{
			// The calculator needs a selected service and a pay method whose type is not
			// PaymentMethodTypes.Qiwi.
			get { return IsServiceSelected && ClientServiceContext.PayMethod.PayMethodType() != PaymentMethodTypes.Qiwi.GetId(); }
		}

		public bool IsPhoneNumberValid
		{
			get
			{
				return isPhoneNumberValid;
			}
			set
			{
				if (isPhoneNumberValid == value)
				{
					return;
				}
				isPhoneNumberValid = value;
				NotifyPropertyChanged("IsPhoneNumberValid");
			}
		}

		public ButtonInfo CurrentButton
		{
			get
			{
				// A found button is cached. A null result is not cached, so the lookup is repeated
				// on each read.
				if (currentButton != null)
				{
					return currentButton;
				}

				if (ClientServiceManager.CurrentItem.Service.ButtonInfo != null)
				{
					currentButton = ClientServiceManager.CurrentItem.Service.ButtonInfo;
				}
				else if (ClientServiceManager.CurrentItem.Service.Service?.ParentButtonId != null)
				{
					currentButton =
						DBContext.ServiceManager.GetButtonInfo(
							ClientServiceManager.CurrentItem.Service.Service.ParentButtonId.GetValueOrDefault());
				}
				return currentButton;
			}
		}

		public ServiceInfo SelectedService
		{
			get { return selectedService; }
			set
			{
				if (selectedService != value)
				{
					selectedService = value;
					if (selectedService != null)
					{
						// Only a non-null selection is loaded into the context. Clearing the
						// selection still raises the three notifications.
						ClientServiceContext.LoadServiceOnly(SelectedService);
					}
					NotifyPropertyChanged("SelectedService");
					NotifyPropertyChanged("IsServiceSelected");
					NotifyPropertyChanged("IsCalculatorEnabled");
				}
			}
		}
		#endregion Properties

		#region Methods

		private void FindConformingService()
		{
			Run.OnBackgroundThread(() =>
			{
				// An empty code, or one without an entry, falls back to _defaultService.
				// SelectedService is set on the background thread, and its notifications are
				// raised there.
				if (!String.IsNullOrEmpty(ActiveCode) && ServicesCodeDictionary.ContainsKey(ActiveCode))
				{
					SelectedService = DBContext.ServiceManager.GetServiceInfo(ServicesCodeDictionary[ActiveCode]);
				}
				else
				{
					SelectedService = _defaultService;
				}
			}, 2, ThreadPriority.Normal);
		}

		#endregion

		#region Команды:Validate
		/// <summary>
		/// Команда нажатия на кнопку продолжения
		/// </summary>
		public ICommand ValidateCommand
		{
			get
			{
				// A new command is created on every read. It is enabled only when a service is
				// selected and the phone number is valid.
				return new RelayCommand(ValidateExecute,
					o => IsServiceSelected && IsPhoneNumberValid);
			}
		}
		/// <summary>
		/// Исполнение кнопки продолжения
		/// </summary>
		/// <param name="o">Параметр выполнения. Не используется</param>
		private void ValidateExecute(object o)
		{
			// The phone number becomes the item's display data. Fixed price, input amount and cash
			// are reset before validation is handed to CheckIfNeedEnterPayAmont.
			ClientServiceManager.CurrentItem.DisplayData = PhoneNumber;
			ClientServiceManager.CurrentItem.IsFixedPrice = false;
			ClientServiceManager.CurrentItem.UserMoneyInput = null;
			ClientServiceManager.CurrentItem.UserMoneyCash = null;
			UIDispatcher.CheckIfNeedEnterPayAmont(() => RequisitesValidator.BeginValidate());
		}
		#endregion
	}
}
