/*
 * Converts change events into Change records grouped by source in a ChangeIndex, and gathers
 * log-line dump entries beside them. ConvertChange first finds or creates the list for the event's
 * source. For change-stage events it filters by logon ownership and excluded types, fills a Change
 * through the static Build helpers, and adds it only if IsDuplicate and IsAccepted let it through.
 * Message-stage events become dump entries instead. The only state kept between calls is
 * headerInserted, so the non-owner header is written at most once per builder.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.NOMBA;
using NOMBA;
using NOMBA.DataModel;
using ActionType = NOMBA.DataModel.ActionType;
using ChangeType = EllaVanLib.NOMBA.ChangeType;

using Strings = Ellavan.Strings.GeneratedStrings;

#nullable enable
// ReSharper disable once CheckNamespace
internal sealed class ChangeReportBuilder : ChangeProcessorBase
{
    /// <summary>
    /// Set by the first uncompressed change-stage event that gets through every filter, and never
    /// reset.
    /// </summary>
    private bool headerInserted = false;

    public ChangeReportBuilder()
    {
    }

    /// <summary>
    /// Sorts ascending by subject timestamp and reads subject info from both changes without a null
    /// check.
    /// </summary>
    private static int CompareByTimestamp(Change first, Change second)
    {
        DateTime timestamp = first.GetSubjectInfo().GetTimestamp();
        return timestamp.CompareTo(second.GetSubjectInfo().GetTimestamp());
    }

    /// <summary>
    /// Maps the finer change types onto fewer action kinds; any type not listed falls back to
    /// Modified.
    /// </summary>
    private static ActionType ToActionType(ChangeType changeType)
    {
        switch (changeType)
        {
            case ChangeType.ReadPermission:
            case ChangeType.ReadContent:
                return ActionType.Read;
            case ChangeType.ModifiedPermissions:
            case ChangeType.Removed:
                return ActionType.Removed;
            case ChangeType.Added:
            case ChangeType.FolderCreated:
                return ActionType.Added;
            case ChangeType.Modified:
                return ActionType.Modified;
            case ChangeType.Sent:
                return ActionType.Sent;
            case ChangeType.Move:
            case ChangeType.FileCopied:
                return ActionType.Moved;
            case ChangeType.ChangeOwner:
            case ChangeType.Label:
            case ChangeType.ModifyExpiration:
            case ChangeType.Dynamics365Entity:
                return ActionType.Modified;
        }

        return ActionType.Modified;
    }

    private static string BuildObjectName(ChangeEvent changeEvent)
    {
        string objectName = changeEvent.GetFolderPath();
        // Outgoing events point right and incoming ones point left; the same arrow is used for the
        // item part and for the owner prefix added at the end.
        string arrow = changeEvent.IsOutgoing() ? " -> " : " <- ";
        
        if (changeEvent.GetItemType() != MessageType.Folder)
        {
            if (changeEvent.GetItemType() != MessageType.MailboxItem && changeEvent.GetChangeType() != ChangeType.Move)
            {
                // For other item types outside a move, the parent marker is appended only when
                // there is no subject and the path doesn't already end with it, so the marker is
                // never doubled.
                if (!changeEvent.GetFolderPath().EndsWith("\\..\\") && string.IsNullOrEmpty(changeEvent.GetItemSubject()))
                {
                    objectName += "\\..\\";
                }
            }
            else
            {
                // Mailbox items and moves show the subject after the arrow, or the parent marker
                // when the subject is empty; e.g. path Inbox, outgoing, subject Hi gives "Inbox ->
                // Hi".
                objectName = objectName + arrow + (string.IsNullOrEmpty(changeEvent.GetItemSubject()) ? "\\..\\" : changeEvent.GetItemSubject());
            }
        }
        else if (changeEvent.GetChangeType() == ChangeType.FileCopied)
        {
            // For a copied folder, incoming events keep the source path and point to the
            // destination, while outgoing ones are named by the destination alone.
            if (!changeEvent.IsOutgoing())
            {
                objectName = objectName + arrow + changeEvent.GetDestination();
            }
            else
            {
                objectName = changeEvent.GetDestination();
            }
        }

        // The owner and arrow are prefixed unless the name already starts with an arrow;
        // continuing the example, owner X gives "X -> Inbox -> Hi".
        objectName = changeEvent.GetMailboxOwner() + (!(objectName.StartsWith(" <- ") || objectName.StartsWith(" -> ")) ? arrow : string.Empty) + objectName;
        return objectName;
    }

    private static ChangeObjectProperty? BuildRecipientsProperty(ChangeEvent changeEvent)
    {
        ChangeObjectProperty changeObjectProperty;
        ChangeObjectProperty? result;
        
        // Only sent events with at least one recipient get this property, with one value per
        // recipient.
        if (changeEvent.GetChangeType() != ChangeType.Sent || !CollectionHelpers.HasElements(changeEvent.GetRecipients()))
        {
            result = null;
        }
        else
        {
            changeObjectProperty = new ChangeObjectProperty(Strings.NOMBA_TargetItemAttributes);
            foreach (string recipient in changeEvent.GetRecipients())
            {
                changeObjectProperty.GetValues().Add(recipient);
            }
            
            result = changeObjectProperty;
        }
        
        return result;
    }

    private static ChangeObjectProperty? BuildSendAsProperty(ChangeEvent changeEvent)
    {
        ChangeObjectProperty? result;

        // The property is named after the MailSendType value itself and holds the send-as user; it
        // is skipped for events that aren't sent, for an undefined send type and for an empty
        // user.
        if (changeEvent.GetChangeType() != ChangeType.Sent)
        {
            result = null;
        }
        else if (changeEvent.GetSendAs() == MailSendType.NotDefined || string.IsNullOrEmpty(changeEvent.GetSendAsUser()))
        {
            result = null;
        }
        else
        {
            ChangeObjectProperty changeObjectProperty = new ChangeObjectProperty(changeEvent.GetSendAs().ToString());
            changeObjectProperty.GetValues().Add(changeEvent.GetSendAsUser());
            result = changeObjectProperty;
        }

        return result;
    }

    private static ChangeObjectProperty? BuildMessageClassProperty(ChangeEvent changeEvent)
    {
        ChangeObjectProperty? changeObjectProperty = null;
        if (!string.IsNullOrEmpty(changeEvent.GetItemClass()))
        {
            changeObjectProperty = new ChangeObjectProperty(Strings.NOMBA_ChangedMessageClass);
            changeObjectProperty.GetValues().Add(changeEvent.GetItemClass());
        }

        return changeObjectProperty;
    }

    private static ChangeObjectProperty? BuildImportanceProperty(ChangeEvent changeEvent)
    {
        string importance;
        ChangeObjectProperty? changeObjectProperty = null;

        if (!string.IsNullOrEmpty(changeEvent.GetImportance()))
        {
            importance = changeEvent.GetImportance();
            // Only values in the "MessageImportanceNormal=..." form are reshaped; e.g.
            // "MessageImportanceNormal=[High] x" splits to "[High] x", is cut at the space to
            // "[High]" and becomes "HIGH". Any other value is stored as it is.
            if (importance.StartsWith("MessageImportanceNormal", StringComparison.OrdinalIgnoreCase))
            {
                var parts = changeEvent.GetImportance().Split('=');
                if (parts.Length >= 2)
                {
                    importance = parts[1];
                    int spaceIndex = importance.IndexOf(" ", StringComparison.OrdinalIgnoreCase);
                    // A space at index 0 leaves the value uncut, since only a positive index trims
                    // it.
                    if (spaceIndex > 0)
                    {
                        importance = importance.Substring(0, spaceIndex);
                    }
                    if (importance.Equals("[High]", StringComparison.OrdinalIgnoreCase))
                    {
                        importance = "HIGH";
                    }
                    else if (importance.Equals("[Low]", StringComparison.OrdinalIgnoreCase))
                    {
                        importance = "LOW";
                    }
                }
            }

            changeObjectProperty = new ChangeObjectProperty(Strings.NOMBA_ChangedMessageImportance);
            changeObjectProperty.GetValues().Add(importance);
        }

        return changeObjectProperty;
    }

    private static ChangeDetail? BuildMoveDetail(ChangeEvent changeEvent)
    {
        ChangeDetail? moveDetail = null;

        // Copies and moves record the source folder as the previous value and the destination
        // folder as the current value; the detail is marked unchanged and hidden.
        if (changeEvent.GetChangeType() == ChangeType.FileCopied || changeEvent.GetChangeType() == ChangeType.Move)
        {
            moveDetail = new ChangeDetail();
            moveDetail.SetFieldName(Strings.NOMBA_MovedTo);
            moveDetail.SetDisplayName(Strings.NOMBA_MovedFrom);
            moveDetail.SetIsChanged(false);
            moveDetail.SetIsVisible(false);
            moveDetail.GetPreviousValues().Add(changeEvent.GetFolderPath());
            moveDetail.GetCurrentValues().Add(changeEvent.GetDestFolderPath());
        }

        return moveDetail;
    }

    /// <summary>
    /// Mailbox items and folders use labels from AuditPaths, and any other type falls back to the
    /// enum member name.
    /// </summary>
    private string GetObjectTypeName(MessageType messageType)
    {
        string result;

        if (messageType == MessageType.MailboxItem)
        {
            result = AuditPaths.GetMailboxItemLabel();
        }
        else if (messageType == MessageType.Folder)
        {
            result = AuditPaths.GetFolderLabel();
        }
        else
        {
            result = messageType.ToString();
        }
            
        return result;
    }

    /// <summary>
    /// The index passed by ref is only read and added to, never replaced.
    /// </summary>
    public void ConvertChange(ref ChangeIndex returnChanges, ChangeEvent changeEvent, AppSettings settings)
    {
        Change change;
        List<Change>? changes = null;
        // DumpEntries is replaced on every call, so it holds only what this event produced and
        // must be read before the next call.
        DumpEntries = new();

        //Preparations output of changes
        if (returnChanges.GetChangesByKey().ContainsKey(changeEvent.Source))
        {
            changes = returnChanges.GetChangesByKey()[changeEvent.Source];
        }
        else
        {
            changes = new();
            returnChanges.GetChangesByKey().Add(changeEvent.Source, changes);
        }

        if (changeEvent.GetStage() == ChangeStage.Change)
        {
            switch (changeEvent.GetChangeType())
            {
                case ChangeType.ReadPermission:
                case ChangeType.ModifiedPermissions:
                case ChangeType.ReadContent:
                case ChangeType.Removed:
                case ChangeType.FolderCreated:
                case ChangeType.Modified:
                case ChangeType.Added:
                case ChangeType.Dynamics365Entity:
                    // Owner logons of these types are dropped before any work is done; events
                    // without logon info pass. The same logon test runs again later for every
                    // type.
                    if (changeEvent.GetLogon() != null && !changeEvent.GetLogon().IsNonOwner())
                    {
                        return;
                    }

                    break;
            }

            // Change types excluded in the settings are skipped entirely.
            if (settings.GetExcludedChangeTypes().Contains(changeEvent.GetChangeType()))
            {
                return;
            }

            change = new Change();
            change.SetAction(ToActionType(changeEvent.GetChangeType()));
            change.SetChangeType(changeEvent.GetChangeType());
            change.SetObjectType(GetObjectTypeName(changeEvent.GetItemType()));
            // The send-as user wins over the mailbox owner when present; the send-as property
            // below can set it again.
            change.SetServerName(string.IsNullOrEmpty(changeEvent.GetSendAsUser()) ? changeEvent.GetMailboxOwner() : changeEvent.GetSendAsUser());
            change.GetSubjectInfo().SetInitiator(changeEvent.GetLogonUser());
            // Prefers the resolved server name and falls back to the event's source; either one is
            // lower-cased.
            change.GetSubjectInfo().SetOriginatingServer((changeEvent.GetResolvedServerName()?.ToLower()) ?? changeEvent.Source.ToLower());
            change.GetSubjectInfo().SetTimestamp(changeEvent.GetTimestamp());
            change.SetLogGeneration(LogGeneration.Hooked);
            // Each change gets a fresh GUID, so even identical events get distinct ids.
            change.SetChangeId(Guid.NewGuid());
            change.SetObjectName(BuildObjectName(changeEvent));

            var recipientsProperty = BuildRecipientsProperty(changeEvent);
            if (recipientsProperty != null)
            {
                change.GetObjectProperties().Add(recipientsProperty);
            }

            var sendAsProperty = BuildSendAsProperty(changeEvent);
            if (sendAsProperty != null)
            {
                // With copying disabled, the first send-as value becomes the server name.
                if (!settings.GetUserSettings().GetCopyEnabled() && CollectionHelpers.HasEntries(sendAsProperty.GetValues()))
                {
                    change.SetServerName(sendAsProperty.GetValues()[0]);
                }
                change.GetObjectProperties().Add(sendAsProperty);
            }

            var messageClassProperty = BuildMessageClassProperty(changeEvent);
            if (messageClassProperty != null)
            {
                change.GetObjectProperties().Add(messageClassProperty);
            }

            var importanceProperty = BuildImportanceProperty(changeEvent);
            if (importanceProperty != null)
            {
                change.GetObjectProperties().Add(importanceProperty);
            }

            var moveDetail = BuildMoveDetail(changeEvent);
            if (moveDetail != null)
            {
                change.GetChangeDetails().Add(moveDetail);
            }

            // Every rejection returns before the header logic at the end, so a filtered event
            // never causes the header to be inserted.
            if (IsDuplicate(change))
            {
                return;
            }
            
            if (changeEvent.GetLogon() != null && !changeEvent.GetLogon().IsNonOwner())
            {
                return;
            }

            if (!IsAccepted(change))
            {
                return;
            }
    
            changes.Add(change);
        }
        else if (changeEvent.GetStage() == ChangeStage.Message)
        {
            // Message-stage events produce a log line instead of a change: the formatted text,
            // with the event time in local time, goes into the file name field.
            DumpFileEntry messageEntry = new DumpFileEntry();
            messageEntry.SetCategory(changeEvent.Source);
            messageEntry.SetFileName(string.Format(Strings.NOMBA_LogLinePattern, changeEvent.GetTimestamp().ToLocalTime().ToString(), changeEvent.GetMessage()));
            messageEntry.SetTimestamp(changeEvent.GetTimestamp());
            DumpEntries.Add(messageEntry);
        }

        // For change-stage events this is reached only after the change was added. The header goes
        // to index 0 so that it precedes this call's entries, and its timestamp is the current
        // time, not the event's.
        if (headerInserted == false && !changeEvent.IsCompressed() && changeEvent.GetStage() == ChangeStage.Change)
        {
            headerInserted = true;
            DumpFileEntry headerEntry = new DumpFileEntry();
            headerEntry.SetFileName(AuditPaths.GetNonOwnerAccessFoundText());
            headerEntry.SetTimestamp(DateTime.Now);
            headerEntry.SetCategory(changeEvent.Source);
            DumpEntries.Insert(0, headerEntry);
        }
    }
}
