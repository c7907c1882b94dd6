/*
 * Declares log generation and message type enums. The first member of each, Old and Undefined, is
 * the zero value, so an unset Change.logGeneration reads as Old.
 */
namespace NOMBA
{
    public enum LogGeneration
    {
        Old,
        Hooked,
        Simple,
    }

    public enum MessageType
    {
        Undefined,
        Message,
        Folder,
        Email,
        Appointment,
        MeetingRequest,
        MeetingCancellation,
        Contact,
        Task,
        Note,
        DistributionList,
        Rule,
        Post,
        TaskRequest,
        JournalEntry,
        Document,
        MailboxItem,
    }
}
