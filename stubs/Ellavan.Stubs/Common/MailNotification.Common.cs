// Stand-in for Ellavan.Common.Reporting.MailNotification.Common: the report template packs and the collection states.
namespace Ellavan.Common.Reporting.MailNotification.Common
{
    public enum XsltPack
    {
        Internal,
        Summary,
        Simple,
        SDDL,
        NoSDDL
    }

    public enum CollectionState
    {
        None,
        Success,
        Warning,
        Error
    }
}
