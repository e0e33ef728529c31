/*
 * Guides a service engineer through registering a bank card for login on this terminal: the
 * card-reader event supplies a card, the page asks for a PIN twice, then hands the card, PIN and
 * user ID to ServiceCardRegistrationService.Register. The _step field gates every handler, so
 * cards and OK presses only act in the step that expects them. _card and _firstPin carry data
 * between steps and are wiped on finish or on leaving the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using AuthorizeLocker;

using Dispatcher.Controls;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Helpers;

using Interfaces;

using Utilities;


namespace Dispatcher.ServiceMenu
{
  public partial class ServiceMenuCardRegistration : ServiceMenuPage
  {
    /// <summary>
    /// Steps advance WaitCard, EnterPin, ConfirmPin, then Done; nothing on this page leaves Done,
    /// so a new attempt needs the page loaded again.
    /// </summary>
    private enum Step
    {
      WaitCard,
      EnterPin,
      ConfirmPin,
      Done
    }

    private Step _step = Step.WaitCard;
    private CardData _card;
    private string _firstPin;

    public ServiceMenuCardRegistration()
    {
      InitializeComponent();

      ButtonOk.IsEnabled = false;
      // OK stays disabled until the typed text passes IsValidPin, and the check reruns on every
      // text change.
      PinBox.TextChanged += (sender, args) => UpdateOkState();
    }

    private void UpdateOkState()
    {
      ButtonOk.IsEnabled = ServiceCardRegistrationService.IsValidPin(PinBox.UnmaskedText);
    }

    private ServiceCardRegistrationService RegistrationService => DependencyManager.Resolve<ServiceCardRegistrationService>();

    protected override void OnPageLoaded()
    {
      // Both refusal branches set Done up front, so HandleCard ignores any card presented
      // afterwards.
      if (!RegistrationService.IsEnabled)
      {
        StatusText.Text = "Вхід по картці вимкнено для цього терміналу";
        _step = Step.Done;
      }
      else if (!ServiceMenuContext.Instance.IsSystemUser || ServiceMenuContext.Instance.UserID <= 0)
      {
        StatusText.Text = "Реєстрація картки доступна лише після входу під обліковим записом сервісного інженера";
        _step = Step.Done;
      }
      else
      {
        StatusText.Text = "Прикладіть банківську картку до NFC-рідера";
      }
      
      // обновим пепер
      Run.OnBackgroundThread(() =>
                             {
                               // This refresh runs in every branch, including when registration is
                               // disabled or the user may not register.
                               DependencyManager.Resolve<ServiceCardSyncService>().RefreshPepper();
                             }, 2);

      base.OnPageLoaded();
    }

    protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e)
    {
      // Failed or empty reads are dropped silently and the status text stays as it was.
      if (e == null || e.Result != OperationResult.OK || e.Value == null)
      {
        return;
      }

      CardData card = e.Value;
      // HandleCard changes controls and _step, so it goes through Run.InvokeOnUiThread instead of
      // running directly in the reader callback.
      Run.InvokeOnUiThread(null,() => HandleCard(card));
    }

    private void HandleCard(CardData card)
    {
      // Once a card is accepted, later taps are ignored, so _card cannot be swapped during PIN
      // entry.
      if (_step != Step.WaitCard)
      {
        return;
      }

      if (!RegistrationService.IsAllowed(card))
      {
        StatusText.Text = "Токенізовані картки (гаманці) на цьому терміналі заборонені. Прикладіть фізичну картку";
        // A rejected card leaves the step at WaitCard, so another card can be presented straight
        // away.
        return;
      }

      _card = card;
      ShowPinStep(Step.EnterPin, "Картку прочитано. Задайте пінкод (4-8 цифр) і натисніть OK");
    }

    private void ShowPinStep(Step step, string message)
    {
      _step = step;
      // Clearing the box and rechecking the input disables OK until a valid PIN is typed for this
      // step.
      PinBox.ClearAll();
      UpdateOkState();
      PinPanel.Visibility = Visibility.Visible;
      KeyPad.Visibility = Visibility.Visible;
      StatusText.Text = message;

    }

    private void ButtonOkClick(object sender, RoutedEventArgs e)
    {
      // Presses in WaitCard or Done do nothing.
      if (_step == Step.EnterPin || _step == Step.ConfirmPin)
      {
        Confirm();
      }
    }

    private void Confirm()
    {
      string pin = PinBox.UnmaskedText;
      if (!ServiceCardRegistrationService.IsValidPin(pin))
      {
        StatusText.Text = "Пінкод має містити від 4 до 8 цифр";
        return;
      }

      if (_step == Step.EnterPin)
      {
        _firstPin = pin;
        ShowPinStep(Step.ConfirmPin, "Повторіть пінкод і натисніть OK");
        return;
      }

      // A mismatch goes back to EnterPin, not ConfirmPin, so both entries must be typed again.
      if (pin != _firstPin)
      {
        _firstPin = null;
        ShowPinStep(Step.EnterPin, "Пінкоди не збігаються. Задайте пінкод ще раз");
        return;
      }

      Register(pin);
    }

    private void Register(string pin)
    {
      try
      {
        // Every outcome ends in Finish, so at most one registration attempt is made per page load.
        switch (RegistrationService.Register(_card, pin, ServiceMenuContext.Instance.UserID))
        {
          case ServiceCardRegisterResult.Registered:
            Finish("Картку зареєстровано. На цьому терміналі вона діє одразу, на інших — після підтвердження в студії");
            // Sending pending registrations starts only after the Registered result, on a
            // background thread.
            Run.OnBackgroundThread(() =>
                                   {
                                     RegistrationService.SendPending();
                                   }, 2);
            break;
          case ServiceCardRegisterResult.Disabled:
            Finish("Вхід по картці вимкнено для цього терміналу");
            break;
          case ServiceCardRegisterResult.NotConfigured:
            Finish("Вхід по картці не налаштовано для цього терміналу");
            break;
          case ServiceCardRegisterResult.Tokenized:
            Finish("Токенізовані картки (гаманці) не підтримуються");
            break;
          default:
            Finish("Не вдалося зареєструвати картку");
            break;
        }
      }
      catch (Exception e)
      {
        // An exception ends the flow with the same message as the default failure case.
        Logger.Error(e.Message, e);
        Finish("Не вдалося зареєструвати картку");
      }
    }

    private void Finish(string message)
    {
      _step = Step.Done;
      _card = null;
      _firstPin = null;
      PinBox.ClearAll();
      PinPanel.Visibility = Visibility.Hidden;
      KeyPad.Visibility = Visibility.Hidden;
      StatusText.Text = message;

    }

    private void ButtonBackClick(object sender, RoutedEventArgs e)
    {
      _card = null;
      _firstPin = null;
      PinBox.ClearAll();
      // State is cleared before a new ServiceMenuBase page replaces this one.
      UIDispatcher.LoadPage(new ServiceMenuBase());
    }
  }
}
