using LocalStorage.StorageMembers.BaseMember;

namespace LocalStorage.StorageMembers
{
    /// <summary>
    /// Values kept for the settings (SettingsBackup: a Base64URL copy of the settings file).
    /// </summary>
    public class SettingsData : BaseStorageMember
    {
    }
}
