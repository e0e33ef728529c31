/*
 * Shows an on-screen keyboard attached to an IBaseInput, with optional parameters and client
 * service, and hides it again.
 */
using System.Collections.Generic;
using Interfaces.ClientService;

namespace Interfaces.UI.Interfaces
{
    public interface IAnimatableKeyboard
    {
        void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null, IClientService clientService = null);

        void HideControl();
    }
}
