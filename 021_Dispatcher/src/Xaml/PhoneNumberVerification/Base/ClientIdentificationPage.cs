/*
 * Base page for the phone-verification steps. After each server validation it reads client service
 * variables and sends the user to the next confirmation page or popup; subclasses handle the
 * remaining cases through ValidationCompleteInternal and ValidationFailedInternal. The attempt
 * count and next request type are refreshed from variables before every decision. The
 * confirm-method popup's three callbacks each start a "confirm_ft_recall" validation unless a
 * subclass overrides them, and the answer comes back through ValidationComplete or
 * ValidationFailed. On timeout, cash already taken is finalized rather than dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Modules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PhoneNumberVerification.Base
{
	public class ClientIdentificationPage : Page
	{
		protected IDBKioskData KioskData => kioskData ?? (kioskData = DependencyManager.Resolve<IDBKioskData>());


		public override string PageArea => "PhoneNumberVerification";

		protected int? NumberOfAttempts { get; set; }
		protected string NextRequestType { get; set; }

		private IDBKioskData kioskData;

		protected IConnectionManager ConnectionManager =>
			_connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>());

		/// <summary>
		/// Read once from the kiosk property, with 3 passed as the default, then held in a static
		/// field, so the first page to read it fixes the value for every later instance.
		/// </summary>
		protected int SendSMSAfterAttempt
		{
			get
			{
				if (_sendSMSAfterAttempt != null)
				{
					return _sendSMSAfterAttempt.Value;
				}

				_sendSMSAfterAttempt =
					KioskData?.GetKioskProperty(KioskPropertyKeys.SendSMSAfterAttempt).GetValueOrDefault<int>(3);

				return _sendSMSAfterAttempt.Value;
			}
		}

		/// <summary>
		/// True only when the kiosk property is exactly "1"; a missing property or a null KioskData
		/// gives false. It is cached statically like SendSMSAfterAttempt.
		/// </summary>
		protected bool SendSMSIfDisagreeWithCall
		{
			get
			{
				if (_sendSMSIfDisagreeWithCall != null)
				{
					return _sendSMSIfDisagreeWithCall.Value;
				}

				return (_sendSMSIfDisagreeWithCall = KioskData?.
					GetKioskProperty(KioskPropertyKeys.SendSMSIfDisagreeWithCall) == "1").Value;
			}
		}


		private IConnectionManager _connectionManager;
		private static int? _sendSMSAfterAttempt;
		private static bool? _sendSMSIfDisagreeWithCall;


		static ClientIdentificationPage()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(ClientIdentificationPage), new FrameworkPropertyMetadata(typeof(ClientIdentificationPage)));
		}


		private PaymentFinalizer PaymentFinalizer { get; }
		public bool IsAgreeWithCall { get; set; } = true;

		/// <summary>
		/// Exceptions are logged and swallowed, so a failed lookup does not stop the page from
		/// being built.
		/// </summary>
		public ClientIdentificationPage()
		{
			try
			{
				InitAgreeWithCall();
				PaymentFinalizer = PaymentFinalizer.Instance;
				UpdateParams();
			}
			catch(Exception ex)
			{
				Logger.Error(ex.Message, ex);
			}
		}

		protected override void OnPageLoaded()
		{
			base.OnPageLoaded();

			ShowServerMessage();
		}

		/// <summary>
		/// Paid cash with a service that already holds a nonzero PayId, or with payment paused, is
		/// finalized and the final page is loaded. Any other case, including zero paid cash,
		/// returns to the default page.
		/// </summary>
		public override void TimerTimeout()
		{
			if(ModuleContext.ClientServiceManager.PaidCash > 0M)
			{
				if(ModuleContext.ClientServiceManager.ClientServices.Any(r => r.PayId != 0)
					|| ClientServiceContext.IsPaymentPaused)
				{
					PaymentFinalizer.CompleteReceiveAndLoadFinalPage(true);

					return;
				}
			}

			UIDispatcher.LoadDefaultPage();
		}

		/// <summary>
		/// The checks run in a fixed priority, and the first match navigates and returns, so
		/// reordering them changes which page the user lands on. ValidationCompleteInternal runs
		/// only when no variable-driven page was chosen.
		/// </summary>
		protected override void ValidationComplete(ValidationParam parameters)
		{
			try
			{
				UpdateParams();
				UpdateByValidateParams(parameters);

				// Set only once: an existing DoNotCloseKioskLock variable is left as it is.
				if (!ClientService.Variables.HasVariable("DoNotCloseKioskLock")
				    && ClientService.Variables.ValueFor<string>("client_confirmed") == "1")
				    {
				        ClientService["DoNotCloseKioskLock"] = true.ToString();
				    }

				if(parameters.RequestType == "generate_telegram_qr_code")
				{
				    UIDispatcher.ShowTelegramPopUpQr(70, true);

				    return;
				}

				if(ClientService.Variables.TryPopVariable<string>("need_open_choose_cns_method", out var needOpenChooseCnsMethod))
				{
					Logger.Info("Відкриття вікна вибору метода підтвердження за запитом сервера.");

					ShowChooseMethodPopup();

					return;
				}

				if(ClientService.Variables.ValueFor<string>("use_telegram_code_enter") == "1")
				{
					UIDispatcher.LoadMessengerSmsConfirmAfterCallPage(isUsePhone: this is not PhoneEnter);
					
					// The other method flags are cleared so that a later validation does not also
					// route to the IVR, last-digits or SMS pages.
					ClientService.Variables.RemoveVariable("use_ivr_code_enter");
					ClientService.Variables.RemoveVariable("use_last_digits_of_сalling_number_enter");
					ClientService.Variables.RemoveVariable("use_sms_for_payment_confirm");

					return;
				}

				if(ClientService.Variables.ValueFor<string>("use_ivr_code_enter") == "1" && this is not IvrCodeEnter)
				{
					UIDispatcher.LoadUseIvrCodeEnterPage(isUsePhone: this is not PhoneEnter);

					return;
				}

				if(ClientService.Variables.ValueFor<string>("use_last_digits_of_сalling_number_enter") == "1" 
				   && this is not EnterLastDigitsOfСallingNumber and not PhoneEnter)
				{
					UIDispatcher.LoadFinTelNumberEnterLastDigitsOfСallingNumberPage(null, true);

					return;
				}

				if(ClientService.Variables.ValueFor<string>("use_sms_for_payment_confirm") == "1" 
				   && this is not SmsConfirmAfterCall and not PhoneEnter)
				{
					UIDispatcher.LoadFinTelNumberSmsConfirmAfterCallPage(isUsePhone: this is not PhoneEnter);

					return;
				}

				if(ClientService.Variables.ValueFor<string>("use_сall_yourself_method") == "1" 
				   && this is not CallYourselfEnterCodePage)
				{
					// Removed before loading, so the call-yourself page opens once per server
					// request.
					ClientService.Variables.RemoveVariable("use_сall_yourself_method");
					UIDispatcher.LoadCallYourselfEnterCodePage(isUsePhone: this is not PhoneEnter);

					return;
				}

				if (ClientService.Variables.ValueFor<string>("use_telegram_popup_qr") == "1" && this is PhoneEnter)
				{
				    ClientService.Variables.RemoveVariable("use_telegram_popup_qr");
				    UIDispatcher.ShowTelegramPopUpQr(70, true);

				    return;
				}

				if (UIDispatcher.LoadPageFromValidationVariables(ClientService))
				{
					return;
				}

				ValidationCompleteInternal(parameters);
			}
			finally
			{
				// Runs even after the early returns above. The generate_telegram_qr_code branch is
				// excluded because it has already shown this popup.
				if (parameters.RequestType != "generate_telegram_qr_code"
				    && ClientService.Variables.HasVariable("telegram_qr_cns_confirm"))
				{
				    UIDispatcher.ShowTelegramPopUpQr(70, true);
				}
			}
		}

		protected virtual void ValidationCompleteInternal(ValidationParam parameters)
		{
		}

		protected override void ValidationFailed(ValidationParam parameters)
		{
			UpdateParams();
			UpdateByValidateParams(parameters);

			// Any of these server requirements hands the failure straight to the base handling,
			// ahead of the popups below.
			if(Variables.HasVariable("verification_required")
			   || Variables.HasVariable("date_of_birth_enter_required")
			   || Variables.HasVariable("date_of_birth_recipient_enter_required")
			   || Variables.HasVariable("payer_inn_enter_required"))
			{
				base.ValidationFailed(parameters);

				return;
			}

			if (ClientService.Variables.HasVariable("telegram_qr_cns_confirm"))
			{
			    UIDispatcher.ShowTelegramPopUpQr(70, true);

			    return;
			}

			if(ClientService.Variables.TryPopVariable<string>("need_open_choose_cns_method", out var needOpenChooseCnsMethod))
			{
				Logger.Info("Відкриття вікна вибору метода підтвердження за запитом сервера.");

				ShowChooseMethodPopup();

				return;
			}

			// Except for account validation, a failure drops every pending confirm-method flag, so
			// the next ValidationComplete does not route to a method that just failed.
			if(parameters.RequestType != "ValidateAccount")
			{
				ClientService.Variables.RemoveVariable("use_telegram_code_enter");
				ClientService.Variables.RemoveVariable("use_sms_for_payment_confirm");
				ClientService.Variables.RemoveVariable("use_ivr_code_enter");
				ClientService.Variables.RemoveVariable("use_last_digits_of_сalling_number_enter");
			}

			// A subclass returns true when it has handled the failure itself, which skips the base
			// handling.
			if(ValidationFailedInternal(parameters))
			{
				return;
			}

			base.ValidationFailed(parameters);
		}

		protected virtual bool ValidationFailedInternal(ValidationParam parameters)
		{
			return false;
		}

		protected void ShowServerMessage()
		{
			// Popped, so each server message is shown only once.
			if(ClientService.Variables.TryPopVariable<string>("validate_message", out var message))
			{
				UIDispatcher.ShowInfoMessageBoxWithTryTranslate(
					message, 30, true);
			}
		}

		/// <summary>
		/// Fields change only on a parsable count or a non-empty request type; otherwise the
		/// earlier values remain.
		/// </summary>
		private void UpdateParams()
		{
			if (ClientService.Variables.TryGetVariable<string>("call_number_of_attempts", out var numberOfAttempts)
				&& int.TryParse(numberOfAttempts, out var numberOfAttemptsIntValue))
			{
				NumberOfAttempts = numberOfAttemptsIntValue;
			}

			if(ClientService.Variables.TryGetVariable<string>("next_request_type_to_gen_welvito", out var nextRequestTypeToGenWelvito)
			   && !string.IsNullOrEmpty(nextRequestTypeToGenWelvito))
			{
				NextRequestType = nextRequestTypeToGenWelvito;
			}
		}

		/// <summary>
		/// Without an agree_with_call variable on the current item, "1" is written to UserVariables
		/// and IsAgreeWithCall keeps its default of true.
		/// </summary>
		private void InitAgreeWithCall()
		{
			if(!ClientServiceManager.CurrentItem.Variables.TryGetVariable<string>("agree_with_call", out var agreeWithCall))
			{
				UserVariables["agree_with_call"] = "1";

				return;
			}

			IsAgreeWithCall = agreeWithCall == "1";
		}

		protected void ShowChooseMethodPopup()
		{
            Logger.Info("Відкриття вікна вибору метода підтвердження.");

            // The last argument is true only while fewer than 2 attempts are recorded and the
            // client agreed to a call. A null count counts as 0, so a NumberOfAttempts of 1 gives
            // true and 2 gives false.
            UIDispatcher.ShowChooseConfirmMethodPopup(
				SendTelegramCode, 
				CallMe,
				null,
				CallYourself,
				true,
				30, 
				!IsAgreeWithCall,  
				NumberOfAttempts.GetValueOrDefault() < 2 && IsAgreeWithCall);
		}

		/// <summary>
		/// Subclasses may override each of these callbacks; here all three send the same request
		/// type.
		/// </summary>
		protected virtual void SendTelegramCode()
		{
			var parameters = new ValidationParam("confirm_ft_recall");

			RequisitesValidator.BeginValidate(parameters);
		}

		protected virtual void CallMe()
		{
			var parameters = new ValidationParam("confirm_ft_recall");

			RequisitesValidator.BeginValidate(parameters);
		}

		protected virtual void CallYourself()
		{
			var parameters = new ValidationParam("confirm_ft_recall");

			RequisitesValidator.BeginValidate(parameters);
		}

		private void UpdateByValidateParams(ValidationParam parameters)
		{
			// Records in GlobalVariables that a Telegram code send was attempted.
			if(parameters.RequestType == "try_send_telegram_code")
			{
				GlobalVariables.SetValue("try_send_telegram_code", "1");
			}
		}
	}
}
