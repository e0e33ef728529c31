using System;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// Bill validator section. Setters notify only on a real change.
    /// </summary>
    [Serializable]
    public class ValidatorSettings : SettingsSection
    {
        private string _selectedValidator;
        private int _casetteCapacity = 1000;
        private bool _allowWorkWithOutValidator;
        private bool _secureMode;
        private int _jammDelay = 60;
        private bool _blockValidatorOnError;

        public string SelectedValidator { get { return _selectedValidator; } set { Set(ref _selectedValidator, value); } }

        public int CasetteCapacity { get { return _casetteCapacity; } set { Set(ref _casetteCapacity, value); } }

        public bool AllowWorkWithOutValidator { get { return _allowWorkWithOutValidator; } set { Set(ref _allowWorkWithOutValidator, value); } }

        public bool SecureMode { get { return _secureMode; } set { Set(ref _secureMode, value); } }

        /// <summary>
        /// Seconds to wait after a jam before the validator is checked again.
        /// </summary>
        public int JammDelay { get { return _jammDelay; } set { Set(ref _jammDelay, value); } }

        public bool BlockValidatorOnError { get { return _blockValidatorOnError; } set { Set(ref _blockValidatorOnError, value); } }
    }
}
