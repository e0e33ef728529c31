/*
 * Handles card-reader results and a set of popup and page flows for the static UI dispatcher. A
 * card read is guarded against re-entry, and its details are written as additional variables on
 * the current client service. A tokenized number is swapped for the real card number through the
 * payments service, with optional wait callbacks around the server call. Other methods blur and
 * unblur the main window and popups under one shared lock, open message boxes and popup pages, and
 * chain the phone-number and amount checks before validation. The rest map validation error codes
 * to popups, start push identification flows, and queue actions until the default page loads.
 */
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Handlers;
using Dispatcher.MessageBoxes;
using Dispatcher.MessageBoxes.Requisite;
using Dispatcher.Xaml;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using Dispatcher.Xaml.PhoneNumberVerification.PopupWindows;
using Dispatcher.Xaml.PopupPages;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Event;
using Interfaces.RequisitesValidation;
using Interfaces.UI.Interfaces;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.TerminalServer.PaymentsService;
using PaymentModules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Utilities;
using Utilities.Evaluation;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers
{
	public static partial class UIDispatcher
	{
		/// <summary>
		/// Handles one card-reader result. The read is only logged and dropped while requisite
		/// validation is running, or when the _onCardInserted gate can't be taken at once;
		/// WaitOne(0) tests it without blocking. If validation is running, the gate is never
		/// touched.
		/// </summary>
		public static void VerificationByCardCardReaderOnCardInserted(CommandResult<CardData> e, Action<CardData> successCallback, bool needCloseDialogWindow = true)
		{
			bool validationInProgress = ModuleContext.RequisitesValidator.ValidationInProgress;
			if (validationInProgress || !_onCardInserted.WaitOne(0))
			{
				// Null-conditional access keeps this log from throwing. The masked PAN and the
				// issuer are added only for a successful read.
				Logger.Warn(string.Format("Потік {0} ще не завершив роботу. Відсканована карка буде проігнорована.\nResult:{1}{2}.", validationInProgress ? "валідації" : "обробки номеру карти", e?.Result, e?.Result == OperationResult.Success ? string.Format(", PAN:{0}, Issuer:{1}", MaskPanForLog(e.Value?.Number), e.Value?.Issuer) : string.Empty));
				return;
			}
			try
			{
			switch (e.Result)
			{
			case OperationResult.Success:
			{
				IClientService item = ModuleContext.ClientServiceManager.CurrentItem;
				CardData value = e.Value;
				Logger.Info(string.Format("Readed card. Issuer:{0}, IsToken:{1}{2}", value.Issuer, value.IsToken, value.IsToken ? (", TokenRequestor:" + value.TokenRequestor + ".") : "."));
				// NFC use is recorded twice: as a flag on the item and as the additional variable
				// "nfc_used".
				item.IsNfcUsed = true;
				item.SetValue("nfc_used", "1", VariableType.Additional);
				// The token flag and BIN report use the number as it was read. After the next
				// step, value.Number may already hold the real card number instead of the token.
				if (value.IsToken)
				{
					item.SetValue("is_token_card", "1", VariableType.Additional);
					ReportUnknownVirtualTokenBin(value.Number);
				}
				// The number is replaced in place. If it doesn't match a token BIN, or the lookup
				// fails, it stays as read. needCloseDialogWindow decides whether the wait window
				// is closed afterwards.
				value.Number = GetRealCardNumberFromVirtualToken(value.Number, needCloseDialogWindow);
				item.SetValue("card_reader_value", value.Number, VariableType.Additional);
				if (SendCardExpirationDateViaNfcReader)
				{
					item.SetValue("card_reader_valid_till_value", value.ValidTill.Date, VariableType.Additional);
				}
				// Requestors whose name starts with "Unknown" are not sent, even when
				// SendTokenRequestor is on.
				if (SendTokenRequestor && !value.TokenRequestor.StartsWith("Unknown"))
				{
					item.SetValue("token_requestor", value.TokenRequestor, VariableType.Additional);
				}
				successCallback(e.Value);
				break;
			}
			// SuccessWithAlarm only shows a message box. Every other non-success result is also
			// logged as an error before its own message box.
			case OperationResult.SuccessWithAlarm:
				ShowInfoMessageBox(2076);
				break;
			default:
				Logger.Error($"{e.Result} {e.Description}");
				ShowInfoMessageBox(2077);
				break;
			}
			}
			finally
			{
				// Reopens the gate on every path, including an exception thrown by
				// successCallback, so the next card can be accepted.
				_onCardInserted.Set();
			}
		}

		/// <summary>
		/// Reports a token BIN that is not in TokenBinsList, only when
		/// SendUnknownVirtualTokenBinEvents is on. The event is logged and queued only when
		/// _virtualTokenBinsHelper.TryRegisterReport accepts the BIN for the current time. Any
		/// exception is logged and swallowed, so reporting can never break card handling.
		/// </summary>
		private static void ReportUnknownVirtualTokenBin(string tokenNumber)
		{
			try
			{
				if (SendUnknownVirtualTokenBinEvents && !string.IsNullOrEmpty(tokenNumber) && !VirtualTokenBinsHelper.IsKnownBin(tokenNumber, TokenBinsList))
				{
					string bin = VirtualTokenBinsHelper.GetBin(tokenNumber);
					if (_virtualTokenBinsHelper.TryRegisterReport(bin, DateTime.Now))
					{
						Logger.Info("BIN токена " + bin + " відсутній у списку бінів віртуальних токенів терміналу.");
						DBContext.EventManager?.AddToEventLogOnBackground(EventSource.ExternalPaymentAppLauncherWish, EventCode.UnknownVirtualTokenBinDetected, bin);
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Error("Помилка під час відправки події про невідомий бін токена.", exception);
			}
		}

		/// <summary>
		/// Wires the kiosk UI around the lookup: the timer stops and a wait window appears before
		/// the server call. Afterwards the dialog is closed if requested and the timer restarts.
		/// Both steps run only if a lookup actually begins.
		/// </summary>
		public static string GetRealCardNumberFromVirtualToken(string tokenNumber, bool needCloseDialogWindow = true)
		{
			return GetRealCardNumberFromVirtualToken(tokenNumber, delegate
			{
				StopTimer();
				ShowWaitWindow(2260);
			}, delegate
			{
				if (needCloseDialogWindow)
				{
					CloseDialogWindow();
				}
				StartTimer();
			});
		}

		/// <summary>
		/// Returns the real card number for a token, or the input unchanged. That covers null or
		/// empty input, no entry of TokenBinsList being a prefix, an empty server answer, and any
		/// exception. Example: with a list holding "123456", "1234567890123456" goes to the server,
		/// while "9999000011112222" returns at once without any wait action.
		/// </summary>
		public static string GetRealCardNumberFromVirtualToken(string tokenNumber, Action stratWaitAction = null, Action endWaitAction = null, bool needSetToken = true, IClientService currentItem = null)
		{
			bool startwait = false;
			try
			{
				if (string.IsNullOrEmpty(tokenNumber))
				{
					return tokenNumber;
				}
				if (!TokenBinsList.Any((string x) => tokenNumber.StartsWith(x)))
				{
					return tokenNumber;
				}
				if (stratWaitAction != null)
				{
					stratWaitAction();
				}
				Logger.Info("Отримання номера карти з токена (Token - " + tokenNumber.HidePan() + ").");
				// startwait is set only after stratWaitAction has run. If that action throws,
				// endWaitAction is skipped in finally.
				startwait = true;
				using (IPaymentsService paymentsService = ModuleContext.ConnectionManager.PaymentsService)
				{
					// With no item passed, the manager's current item is used for the pay id, lock
					// id and token variable.
					currentItem = currentItem ?? ModuleContext.ClientServiceManager.CurrentItem;
					long payId = currentItem.GetPayId();
					// A KioskLockId of zero is treated as unset and filled with the pay id before
					// the server call; an existing lock id is kept.
					if (currentItem.KioskLockId == 0L)
					{
						currentItem.KioskLockId = payId;
					}
					Logger.Info($"Отримання номера карти з токена PayId: {payId}.");
					Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card.CardData currentCardData = paymentsService.GetCardNumberFromToken(currentItem.KioskLockId, tokenNumber);
					if (currentCardData != null && !string.IsNullOrEmpty(currentCardData.RealCardNumber))
					{
						Logger.Info("Отримання номера карти з токена успішно завершено. Token - " + tokenNumber.HidePan() + ", CardNumber - " + currentCardData.RealCardNumber.HidePan() + " ");
						// Keeps the original token as "card_reader_token_value", so the item
						// carries both the token and, through the caller, the real number.
						if (needSetToken)
						{
							currentItem.Variables.Add(new Variable("card_reader_token_value", tokenNumber, VariableType.Additional));
						}
						return currentCardData.RealCardNumber;
					}
				}
				Logger.Info("Не вдалося отримати номер карти з токена.");
				return tokenNumber;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				// On failure the dialog window is closed here directly. endWaitAction still runs
				// afterwards in finally if the wait had started.
				CloseDialogWindow();
				return tokenNumber;
			}
			finally
			{
				if (startwait && endWaitAction != null)
				{
					endWaitAction();
				}
			}
		}

		/// <summary>
		/// Opens the duplicate-receipt summary for the payments of one ncp id. It returns false
		/// without any work while another call holds _loadFinalPageByNcpIdEvent. Reset closes the
		/// gate during the load, and finally reopens it on every path.
		/// </summary>
		public static bool LoadFinalPageByNcpId(int ncpId, bool showMessagebox = true)
		{
			if (!_loadFinalPageByNcpIdEvent.WaitOne(0))
			{
				return false;
			}
			_loadFinalPageByNcpIdEvent.Reset();
			try
			{
				if (showMessagebox)
				{
					ShowWaitWindow(2260);
				}
				List<Payment> payments = ModuleContext.PaymentsReceiver.LoadPaymentsByNcpId(new long[] { ncpId });
				// Only a non-null, non-empty list opens the page. Otherwise the method returns
				// false, with a text box only when showMessagebox is set.
				if (payments != null && payments.Count > 0)
				{
					LoadPage<PrintPaymentsModel>("MultiplyServices/PaymentSummary", new PrintPaymentsModel
					{
						CheckType = CheckType.Duplicate,
						Payments = payments
					}, isBackProcess: false, needBackResult: false, isDataContext: true);
					return true;
				}
				if (showMessagebox)
				{
					ShowTextMessageBox($"Платіж із #{ncpId} неоплачено", 5);
				}
				return false;
			}
			finally
			{
				_loadFinalPageByNcpIdEvent.Set();
			}
		}

		/// <summary>
		/// Applies or removes one shared BlurEffect (radius 20) on the screen content and
		/// main-window chrome. _BlurLocker is shared with BlurPopup, so their effect changes never
		/// interleave.
		/// </summary>
		public static void BlurWindow(bool blur = true, bool needBlurPopupContent = false)
		{
			lock (_BlurLocker)
			{
				if (blur)
				{
					BlurEffect blurEffect = new BlurEffect();
					blurEffect.Radius = 20.0;
					// Both ScreenContent and MainWindow must exist, or blurring does nothing. Page
					// animation is paused only when the active skin enables animations.
					if (ScreenContent != null && MainWindow != null)
					{
						Page page = screenContent as Page;
						if (page != null && SkinManager.ActiveSkin.AnimationsEnabled)
						{
							page.AnimationIsEnabled = false;
						}
						ScreenContent.Effect = blurEffect;
						MainWindow.Header.Effect = blurEffect;
						MainWindow.SnowOnButtons.Effect = blurEffect;
						MainWindow.HeaderBackground.Effect = blurEffect;
						MainWindow.FooterForAllBackground.Effect = blurEffect;
						MainWindow.FooterClock.IsPageBlured = true;
						// The keyboard is blurred only while visible. Unblurring clears it
						// whatever its visibility, so a keyboard hidden in between doesn't stay
						// blurred.
						if (MainWindow.KeyboardContainer != null && MainWindow.KeyboardContainer.Visibility == Visibility.Visible)
						{
							MainWindow.KeyboardContainer.Effect = blurEffect;
						}
						if (needBlurPopupContent && PopupContent != null)
						{
							PopupContent.Effect = blurEffect;
						}
					}
				}
				else if (ScreenContent != null && MainWindow != null && !_isPopupBlured)
				{
					if (screenContent is Page page2 && SkinManager.ActiveSkin.AnimationsEnabled)
					{
						page2.AnimationIsEnabled = true;
					}
					ScreenContent.Effect = null;
					MainWindow.Header.Effect = null;
					MainWindow.SnowOnButtons.Effect = null;
					MainWindow.HeaderBackground.Effect = null;
					MainWindow.FooterForAllBackground.Effect = null;
					MainWindow.FooterClock.IsPageBlured = false;
					if (MainWindow.KeyboardContainer != null)
					{
						MainWindow.KeyboardContainer.Effect = null;
					}
					if (needBlurPopupContent && PopupContent != null)
					{
						PopupContent.Effect = null;
					}
				}
				else if (_isPopupBlured && needBlurPopupContent && PopupContent != null)
				{
					PopupContent.Effect = null;
				}
			}
		}

		/// <summary>
		/// Same blur and unblur for the popup layer. The second-level popup is touched only when
		/// needBlurPopupContent is set.
		/// </summary>
		public static void BlurPopup(bool blur = true, bool needBlurPopupContent = false)
		{
			lock (_BlurLocker)
			{
				if (blur)
				{
					BlurEffect blurEffect = new BlurEffect();
					blurEffect.Radius = 20.0;
					if (PopupContent != null)
					{
						PopupContent.Effect = blurEffect;
					}
					if (needBlurPopupContent && PopupForPopupContent != null)
					{
						PopupForPopupContent.Effect = blurEffect;
					}
				}
				else
				{
					if (PopupContent != null)
					{
						PopupContent.Effect = null;
					}
					if (needBlurPopupContent && PopupForPopupContent != null)
					{
						PopupForPopupContent.Effect = null;
					}
				}
			}
		}

		public static void ShowRequisitesBox(IClientService clientService)
		{
			// The second argument of ShowMessageBox is its timeout, matching how
			// ShowChooseConfirmMethodPopup passes its timeout parameter.
			ShowMessageBox(new RequisiteMessageBox
			{
				ClientService = clientService
			}, 60);
		}

		public static void ShowRequisitesBoxForPopup(IClientService clientService)
		{
			ShowMessageBoxForPopup(new RequisiteMessageBox
			{
				IsForPopup = true,
				ClientService = clientService
			});
		}

		public static void ShowRepeatPaymentMessageBox(IClientService clientService)
		{
			ShowMessageBox(new RepeatPaymentMessageBox(clientService), 30);
		}

		public static void ShowReceiptPopup(PrintPaymentsModel printPayments, long selectedPayment)
		{
			ShowMessageBox(new ReceiptPopup(printPayments, selectedPayment), 60, showTimer: true);
		}

		public static void ShowServiceQrPopup(IClientService clientService)
		{
			ShowMessageBox(new ServiceQrPopup(), 60);
		}

		/// <summary>
		/// Maps a path such as "PopupPages/Foo" to the type "Dispatcher.Xaml.PopupPages.Foo" in the
		/// executing assembly. It builds the type through its parameterless constructor and shows
		/// it. Returns false for empty input, paths without the "PopupPages" prefix, or a type that
		/// isn't found.
		/// </summary>
		public static bool LoadPopupPage(string page)
		{
			if (string.IsNullOrEmpty(page) || !page.StartsWith("PopupPages"))
			{
				return false;
			}
			string pageName = page.Replace("/", ".");
			string typeName = "Dispatcher.Xaml." + pageName;
			Type type = Assembly.GetExecutingAssembly().GetType(typeName);
			if (type != null)
			{
				ShowMessageBox(Activator.CreateInstance(type) as UIElement, 60);
				Logger.Info("Відкриття попап-сервіса: " + pageName);
				return true;
			}
			Logger.Info("Тип (" + pageName + ") не знайдено.");
			return false;
		}

		public static void ShowChooseConfirmMethodPopup(Action sendCodeInTelegramAction = null, Action callMeAction = null, Action notSelectAction = null, Action callYourselfAction = null, bool blurBackground = true, int timeout = 30, bool isFirtsSelect = false, bool useCallButton = true)
		{
			// Building and showing run on the UI thread, so callers may be on any thread.
			// Exceptions are only logged.
			Run.OnUiThread(null, delegate
			{
				try
				{
					ShowMessageBox(new ChooseConfirmMethodPopup(isFirtsSelect, useCallButton)
					{
						SendCodeInTelegramAction = sendCodeInTelegramAction,
						CallMeAction = callMeAction,
						NotSelectAction = notSelectAction,
						CallYourselfAction = callYourselfAction
					}, timeout, blurBackground, showTimer: false, needBlurPopupContent: true);
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message);
				}
			});
		}

		/// <summary>
		/// Decides whether the phone page comes before the amount check. In both branches the phone
		/// page is skipped only when a barcode was read and "tel_number" is already set (&amp; on
		/// bools gives the same result as &amp;&amp;). The required setting always shows the page
		/// and continues through a command.
		/// </summary>
		public static void CheckIfNeedEnterPhoneNumber(Action noNeedEnterPhoneNumber)
		{
			bool needEnterPhoneNumber = ModuleContext.ServiceDictionary.GetValue("NeedEnterPhoneNumber", defaultValue: false);
			bool requiredEnterPhoneNumber = ModuleContext.ServiceDictionary.GetValue("RequiredEnterPhoneNumber", defaultValue: false);
			bool needPhoneConfirmationIsTrue = ModuleContext.ClientServiceManager.CurrentItem.Service.Service.NeedPhoneConfirmation;
			bool hasCustomerPhone = ModuleContext.ClientServiceManager.CurrentItem.HasNotNullVariable("tel_number");
			if (requiredEnterPhoneNumber && !(ScreenPage.IsBarcodeReaded & hasCustomerPhone))
			{
				LoadPhoneEnterPage(new RelayCommand(delegate
				{
					noNeedEnterPhoneNumber?.Invoke();
				}));
				return;
			}
			if (needEnterPhoneNumber && !(ScreenPage.IsBarcodeReaded & hasCustomerPhone))
			{
				int? payMethodType = ModuleContext.ClientServiceContext.PayMethod.PayMethodType();
				int cardTypeId = PaymentMethodTypes.Card.GetId();
				// With the optional setting, card payments for services that need phone
				// confirmation skip the page, unless NFC confirmation is both allowed and found.
				// Example: card, confirmation needed, NFC allowed and found gives confirmedByCard
				// false, so the page is shown.
				bool confirmedByCard = payMethodType == cardTypeId && needPhoneConfirmationIsTrue && !(AllowClientConfirmationViaNfс && NfcFound);
				if (!confirmedByCard)
				{
					// A continue command is passed only for Apple Pay. For other methods the page
					// gets null, and the continuation is not called here.
					LoadPhoneEnterPage((noNeedEnterPhoneNumber != null && ModuleContext.ClientServiceContext.PayMethod == PaymentMethod.ApplePay.GetId()) ? new RelayCommand(delegate
					{
						noNeedEnterPhoneNumber?.Invoke();
					}) : null);
					return;
				}
			}
			CheckIfNeedEnterPayAmont(noNeedEnterPhoneNumber);
		}

		/// <summary>
		/// Runs before a router loads the receive page: true when a page had to come first (the
		/// amount page of a service whose amount must be entered before paying) and was loaded
		/// instead.
		/// </summary>
		public static bool BeforeRouterNext()
		{
			var otherPageLoaded = true;
			// The callback runs synchronously only on the no-amount branch, where it clears the
			// flag. When the amount page loads instead, the flag stays true.
			CheckIfNeedEnterPayAmont(() => otherPageLoaded = false);
			return otherPageLoaded;
		}

		public static void CheckIfNeedEnterPayAmont(Action noNeedEnterPayAmont)
		{
			IClientService currentItem = ModuleContext.ClientServiceManager.CurrentItem;
			// The amount page appears only when NeedEnterAmount is set and the client has not
			// entered an amount. After entry, the Validate command runs instead of the
			// continuation.
			if (ModuleContext.ServiceDictionary.GetValue("NeedEnterAmount", defaultValue: false) && !currentItem.UserMoneyInput.HasValue)
			{
				LoadServiceAmountEnterPage(delegate
				{
					WindowCommands.Validate.Execute(null);
				});
			}
			else
			{
				noNeedEnterPayAmont?.Invoke();
			}
		}

		public static void SelectPaySumMessageBox(decimal paySum)
		{
			ShowMessageBox(new SelectPaySumMessageBox(paySum), 30);
		}

		/// <summary>
		/// Returns true when a stored error code was shown as a popup. Only then is
		/// "validate_message" removed.
		/// </summary>
		public static bool HandleValidationErrorCode()
		{
			if (HandleValidationErrorCodeInternal())
			{
				ClientServiceManager.CurrentItem.Variables.RemoveVariable("validate_message");
				return true;
			}
			return false;
		}

		private static bool HandleValidationErrorCodeInternal()
		{
			if (ClientServiceManager.CurrentItem.Variables.HasVariable("error_code"))
			{
				// A missing value or a code outside the handled cases gives false, so the caller's
				// normal validation message path is used.
				long? errorCode = ClientServiceManager.CurrentItem.Variables.PopValue<long>("error_code");
				if (errorCode.HasValue)
				{
					switch (errorCode.Value)
					{
					case 1000005L:
						ShowІncorrectСodePopup(2644.ToString(), 2645.ToString());
						return true;
					case 1000010L:
					case 1000013L:
						ShowWelvitoResendLimitPopup();
						return true;
					case 1000014L:
					{
						bool agreeWithCall = ClientServiceManager.CurrentItem.HasVariable("agree_with_call", "1");
						// The recall-limit popup needs the force-code marker plus either an agreed
						// call or SendSMSIfDisagreeWithCall. The marker is then removed from
						// ClientServiceContext.AllVariables, so the next 1000014 falls to the
						// resend popup.
						if (ClientServiceManager.CurrentItem.HasNotNullVariable("force_enter_welvito_code_ft") && (agreeWithCall || SendSMSIfDisagreeWithCall))
						{
							ShowWelvitoRecallLimitPopup();
							ModuleContext.ClientServiceContext.AllVariables.Remove("force_enter_welvito_code_ft");
						}
						else
						{
							ShowWelvitoResendLimitPopup();
						}
						return true;
					}
					case 1000011L:
						ShowІncorrectСodePopup(2646.ToString(), 2647.ToString());
						return true;
					}
				}
			}
			return false;
		}

		public static void LoadMonoPushIdentificationPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool usePush = true)
		{
			IRequisitesValidator validator = ModuleContext.RequisitesValidator;
			// Starts phone verification with a push request: the first callback loads the push
			// page and the second loads the FinTel verification page. DoNotCloseValidationScreen
			// keeps the validation screen open during the request. The three methods below differ
			// only in page path and request name.
			validator.PhoneNumberVerificationRequest(delegate
			{
				LoadPage("PhoneNumberVerification/MonoPushIdentification/MonoPushIdentification", isBackProcess, needBackResult: false, isDataContext: true, overrideUids);
			}, delegate
			{
				LoadFinTelVerificationPage();
			}, new ValidationParam("send_monobank_push")
			{
				DoNotCloseValidationScreen = true
			});
		}

		public static void LoadTelriRenPushIdentificationPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool usePush = true)
		{
			IRequisitesValidator validator = ModuleContext.RequisitesValidator;
			validator.PhoneNumberVerificationRequest(delegate
			{
				LoadPage("PhoneNumberVerification/TelriRenPushIdentification/TelriRenPushIdentification", isBackProcess, needBackResult: false, isDataContext: true, overrideUids);
			}, delegate
			{
				LoadFinTelVerificationPage();
			}, new ValidationParam("send_telriren_push")
			{
				DoNotCloseValidationScreen = true
			});
		}

		public static void LoadMelsaTiaPushIdentificationPage(Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool usePush = true)
		{
			IRequisitesValidator validator = ModuleContext.RequisitesValidator;
			validator.PhoneNumberVerificationRequest(delegate
			{
				LoadPage("PhoneNumberVerification/MelsaTiaPushIdentification/MelsaTiaPushIdentification", isBackProcess, needBackResult: false, isDataContext: true, overrideUids);
			}, delegate
			{
				LoadFinTelVerificationPage();
			}, new ValidationParam("send_brisatia_push")
			{
				DoNotCloseValidationScreen = true
			});
		}

		public static void LoadBankPushIdentificationPage(string bank, Dictionary<string, string> overrideUids = null, bool isBackProcess = false, bool usePush = true)
		{
			IRequisitesValidator validator = ModuleContext.RequisitesValidator;
			validator.PhoneNumberVerificationRequest(delegate
			{
				LoadPage("PhoneNumberVerification/BankPushIdentification/BankPushIdentification", isBackProcess, needBackResult: false, isDataContext: true, overrideUids);
			}, delegate
			{
				LoadFinTelVerificationPage();
			}, new ValidationParam("send_" + bank + "_push")
			{
				DoNotCloseValidationScreen = true
			});
		}

		public static void ClearTokenBinsListCache()
		{
			// Both cache fields are reset together, so the raw text and the parsed list never
			// disagree.
			_tokenBinsListRaw = "-1";
			_tokenBinsList = null;
		}

		public static void ClearKioskPropertiesCache()
		{
			_ncpPaymentMethodsWithClientIdentification = null;
		}

		/// <summary>
		/// Runs the action at once on the start or default page, otherwise queues it. With
		/// allowSameCommands false, a name already queued is not added again. Exceptions are
		/// logged, not rethrown.
		/// </summary>
		public static void InvokeOnDefaultPage(Action action, string name, bool allowSameCommands = true)
		{
			try
			{
				if (IsStartOrDefaultPage)
				{
					action?.Invoke();
					return;
				}
				Logger.Info("Термінал не на сторінці сервісів. ставимо задачу " + name + " в чергу...");
				if (allowSameCommands)
				{
					AddActionAfterLoadDefaultPage(action, name);
				}
				else
				{
					AddIfNotContainsActionAfterLoadDefaultPage(action, name);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		public static void AddActionAfterLoadDefaultPage(Action action, string name)
		{
			lock (_actionAfterLoadDefaultPage)
			{
				_actionAfterLoadDefaultPage.Add(new ActionItem(action, name));
			}
		}

		/// <summary>Runs, once, the actions queued for the default page (called when it has loaded).</summary>
		private static void InvokeActionAfterLoadDefaultPage()
		{
			// Takes a snapshot and clears the queue under the lock, then runs the actions outside
			// it. Actions may queue new ones without deadlock; those wait for the next load. A
			// failing action is logged and the rest still run.
			ActionItem[] items;
			lock (_actionAfterLoadDefaultPage)
			{
				items = _actionAfterLoadDefaultPage.ToArray();
				_actionAfterLoadDefaultPage.Clear();
			}

			foreach (var item in items)
			{
				try
				{
					item.Action?.Invoke();
				}
				catch (Exception ex)
				{
					Logger.Error($"Помилка дії після завантаження головної сторінки ({item.Name})", ex);
				}
			}
		}

		public static void AddIfNotContainsActionAfterLoadDefaultPage(Action action, string name)
		{
			lock (_actionAfterLoadDefaultPage)
			{
				// Names are compared exactly: the first queued action for a name is kept and later
				// ones are dropped.
				if (!_actionAfterLoadDefaultPage.Any((ActionItem x) => x.Name == name))
				{
					_actionAfterLoadDefaultPage.Add(new ActionItem(action, name));
				}
			}
		}

		/// <summary>
		/// Rating types 1 and 2 show fixed boxes. Any other type, including a null config, needs
		/// valid config data and then picks a box by subtype. The return is false whenever nothing
		/// was shown.
		/// </summary>
		public static bool ShowEvaluatingMessageBox(TerminalEvaluationConfig rateConfig)
		{
			switch (rateConfig?.RatingType)
			{
			case 1:
				ShowMessageBox(new RateTerminal());
				break;
			case 2:
				ShowMessageBox(new TerminalIsClean());
				break;
			default:
				if (rateConfig == null || !rateConfig.HasValidConfigData)
				{
					Logger.Warn($"Вісутнє запитання в (RatingType:{rateConfig?.RatingType}).");
					return false;
				}
				switch (rateConfig?.RatingSubType)
				{
				case 1:
					ShowMessageBox(new BinaryRate());
					break;
				case 2:
					ShowMessageBox(new MultipleChoiceRate());
					break;
				default:
					Logger.Warn($"Невідомий підтип ({rateConfig?.RatingSubType}) тип вікна для опитування.");
					return false;
				}
				break;
			}
			return true;
		}

		public static bool ShowNextEvaluation()
		{
			// The client count is raised before the helper decides, and ShowEvaluatingMessageBox
			// is passed as the callback that shows the box.
			TerminalEvaluationHelper.IncreaseClientCount();
			return TerminalEvaluationHelper.ShowNextEvaluation(ShowEvaluatingMessageBox);
		}
	}
}
