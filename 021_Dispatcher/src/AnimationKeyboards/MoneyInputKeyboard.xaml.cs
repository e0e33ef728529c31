using System.Collections.Generic;

using Interfaces.ClientService;

using Utilities.ExtensionHelpers;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Keyboard for the amount a client pays for a service. It has its own amount box, and Next
    /// writes the amount to the service (UserMoneyInput and UserMoneyCash) and hands it on to the
    /// next callback. The amount must lie within the service's PayMin and PayMax; zero passes
    /// only when the caller allows it ("allowSetZeroSum").
    /// </summary>
    public partial class MoneyInputKeyboard
    {
        private IClientService _clientService;
        private bool _allowSetZeroSum;

        public MoneyInputKeyboard()
        {
            InitializeComponent();
        }

        public decimal PayAmount => MoneyBox.Text.SafeDecimal();

        protected override void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService)
        {
            // Without a given service the keyboard works on the client's current one.
            _clientService = clientService ?? ClientService;
            _allowSetZeroSum = parameters.SafeValue("allowSetZeroSum") as bool? ?? false;

            MoneyBox.Text = _clientService?.UserMoneyInput?.ToMoneyString() ?? string.Empty;
            NumPad.AttachedControl = MoneyBox;
        }

        protected override void OnHideKeyboard()
        {
            NumPad.AttachedControl = null;
        }

        protected override bool CanNext()
        {
            if (_clientService == null)
                return false;

            var amount = PayAmount;
            if (amount == decimal.Zero)
                return _allowSetZeroSum;

            return amount >= _clientService.PayMin && amount <= _clientService.PayMax;
        }

        protected override object OnNext()
        {
            var amount = PayAmount;
            _clientService.UserMoneyInput = amount;
            _clientService.UserMoneyCash = amount;
            return amount;
        }
    }
}
