using LocalStorage.StorageMembers;

namespace LocalStorage
{
    /// <summary>
    /// Everything kept in the local storage file, one member per section.
    /// </summary>
    public class Storage
    {
        public AfterStartData AfterStart { get; set; } = new AfterStartData();

        public SettingsData Settings { get; set; } = new SettingsData();

        public ValidatorData ValidatorData { get; set; } = new ValidatorData();
    }
}
