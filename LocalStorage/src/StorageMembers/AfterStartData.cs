using LocalStorage.StorageMembers.BaseMember;

namespace LocalStorage.StorageMembers
{
    /// <summary>
    /// Flags left for the next start of the program (LastExitCode, OnNeedSearchPos).
    /// </summary>
    public class AfterStartData : BaseStorageMember
    {
    }
}
