using System;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// The server sent live values for a field of a kind that cannot take them.
    /// </summary>
    public class PropertyConfigurationException : Exception
    {
        public PropertyConfigurationException(string key, Type inputType)
            : base($"The field \"{key}\" is a {inputType?.Name}, which takes no live values.")
        {
            Key = key;
            InputType = inputType;
        }

        public string Key { get; }

        public Type InputType { get; }
    }
}
