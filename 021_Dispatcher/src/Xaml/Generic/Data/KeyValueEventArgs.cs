using System;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// The item the client picked in a list popup.
    /// </summary>
    public class KeyValueEventArgs : EventArgs
    {
        public KeyValueEventArgs(LiveValue selectedLiveValue)
        {
            SelectedLiveValue = selectedLiveValue;
        }

        public LiveValue SelectedLiveValue { get; }
    }
}
