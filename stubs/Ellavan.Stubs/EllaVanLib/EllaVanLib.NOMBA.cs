// Stand-in for EllaVanLib.NOMBA: the kinds of mailbox changes and the stages of a change record.
namespace EllaVanLib.NOMBA
{
    public enum ChangeType
    {
        Unknown = -1,
        ReadPermission,
        ReadContent,
        ModifiedPermissions,
        Removed,
        Added,
        FolderCreated,
        Modified,
        Sent,
        Move,
        FileCopied,
        ChangeOwner,
        Label,
        ModifyExpiration,
        Dynamics365Entity
    }

    public enum ChangeStage
    {
        Change,
        Message
    }
}
