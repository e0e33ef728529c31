using LocalStorage.StorageMembers.BaseMember;

namespace LocalStorage.StorageMembers
{
    /// <summary>
    /// State of the bill validator that outlives a restart (BlockedState).
    /// </summary>
    public class ValidatorData : BaseStorageMember
    {
    }
}
