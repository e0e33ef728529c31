using System.Collections.Generic;

using Interfaces.ClientService;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Number keyboard for an input: the keys write into the attached control, and Next is
    /// allowed once the input is complete.
    /// </summary>
    public partial class NumberPad
    {
        public NumberPad()
        {
            InitializeComponent();
        }

        protected override void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService)
        {
            NumPad.AttachedControl = AttachedControl;
        }

        protected override void OnHideKeyboard()
        {
            NumPad.AttachedControl = null;
        }
    }
}
