using System;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    /// <summary>
    /// A list field whose items the server looks up for the typed Filter; LivePropertyChanged asks
    /// the page to load them.
    /// </summary>
    public interface ILiveValue : ISelectValue
    {
        string Filter { get; }

        event EventHandler LivePropertyChanged;
    }
}
