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
    private bool headerInserted = false;

    public ChangeReportBuilder()
    {
    }

    private static int CompareByTimestamp(Change first, Change second)
    {
        DateTime timestamp = first.GetSubjectInfo().GetTimestamp();
        return timestamp.CompareTo(second.GetSubjectInfo().GetTimestamp());
    }

    private static ActionType ToActionType(ChangeType ChangeType)
    {
        switch (ChangeType)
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
        string text = changeEvent.GetFolderPath();
        string text2 = changeEvent.IsOutgoing() ? " -> " : " <- ";
        
        if (changeEvent.GetItemType() != MessageType.Folder)
        {
            if (changeEvent.GetItemType() != MessageType.MailboxItem && changeEvent.GetChangeType() != ChangeType.Move)
            {
                if (!changeEvent.GetFolderPath().EndsWith("\\..\\") && string.IsNullOrEmpty(changeEvent.GetItemSubject()))
                {
                    text += "\\..\\";
                }
            }
            else
            {
                text = text + text2 + (string.IsNullOrEmpty(changeEvent.GetItemSubject()) ? "\\..\\" : changeEvent.GetItemSubject());
            }
        }
        else if (changeEvent.GetChangeType() == ChangeType.FileCopied)
        {
            if (!changeEvent.IsOutgoing())
            {
                text = text + text2 + changeEvent.GetDestination();
            }
            else
            {
                text = changeEvent.GetDestination();
            }
        }

        text = changeEvent.GetMailboxOwner() + (!(text.StartsWith(" <- ") || text.StartsWith(" -> ")) ? text2 : string.Empty) + text;
        return text;
    }

    private static ChangeObjectProperty? BuildTargetItemAttributes(ChangeEvent changeEvent)
    {
        ChangeObjectProperty changeObjectProperty;
        ChangeObjectProperty? result;
        
        if (changeEvent.GetChangeType() != ChangeType.Sent || !CollectionHelpers.HasElements(changeEvent.GetRecipients()))
        {
            result = null;
        }
        else
        {
            changeObjectProperty = new ChangeObjectProperty(Strings.NOMBA_TargetItemAttributes);
            foreach (string text in changeEvent.GetRecipients())
            {
                changeObjectProperty.GetValues().Add(text);
            }
            
            result = changeObjectProperty;
        }
        
        return result;
    }

    private static ChangeObjectProperty? BuildServerProperty(ChangeEvent changeEvent)
    {
        ChangeObjectProperty? result;

        if (changeEvent.GetChangeType() != ChangeType.Sent)
        {
            result = null;
        }
        else if (changeEvent.GetSendAs() == 0 || string.IsNullOrEmpty(changeEvent.GetSendAsUser()))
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
            changeObjectProperty!.GetValues().Add(changeEvent.GetItemClass());
        }

        return changeObjectProperty;
    }

    private static ChangeObjectProperty? BuildImportanceProperty(ChangeEvent changeEvent)
    {
        string text;
        ChangeObjectProperty? changeObjectProperty = null;

        if (!string.IsNullOrEmpty(changeEvent.GetImportance()))
        {
            text = changeEvent.GetImportance();
            if (text.StartsWith("MessageImportanceNormal", StringComparison.OrdinalIgnoreCase))
            {
                var array = changeEvent.GetImportance().Split('=');
                if (array.Length >= 2)
                {
                    text = array[1];
                    int num = text.IndexOf(" ", StringComparison.OrdinalIgnoreCase);
                    if (num > 0)
                    {
                        text = text.Substring(0, num);
                    }
                    if (text.Equals("[High]", StringComparison.OrdinalIgnoreCase))
                    {
                        text = "HIGH";
                    }
                    else if (text.Equals("[Low]", StringComparison.OrdinalIgnoreCase))
                    {
                        text = "LOW";
                    }
                }
            }

            changeObjectProperty = new ChangeObjectProperty(Strings.NOMBA_ChangedMessageImportance);
            changeObjectProperty!.GetValues().Add(text);
        }

        return changeObjectProperty;
    }

    private static ChangeDetail? BuildMoveDetail(ChangeEvent changeEvent)
    {
        ChangeDetail? dFileInfo = null;

        if (changeEvent.GetChangeType() == ChangeType.FileCopied || changeEvent.GetChangeType() == ChangeType.Move)
        {
            dFileInfo = new ChangeDetail();
            dFileInfo.SetFieldName(Strings.NOMBA_MovedTo);
            dFileInfo.SetDisplayName(Strings.NOMBA_MovedFrom);
            dFileInfo.SetIsChanged(false);
            dFileInfo.SetIsVisible(false);
            dFileInfo.GetPreviousValues().Add(changeEvent.GetFolderPath());
            dFileInfo.GetCurrentValues().Add(changeEvent.GetDestFolderPath());
        }

        return dFileInfo;
    }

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

    public void ConvertChange(ref ChangeIndex returnChanges, ChangeEvent changeEvent, AppSettings settings)
    {
        Change change;
        List<Change>? value = null;
        DumpEntries = new();

        //Preparations output of changes
        if (returnChanges.GetChangesByKey().ContainsKey(changeEvent.ObjectName))
        {
            value = returnChanges.GetChangesByKey()[changeEvent.ObjectName];
        }
        else
        {
            value = new();
            returnChanges.GetChangesByKey().Add(changeEvent.ObjectName, value);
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
                    if (changeEvent.GetLogon() != null && !changeEvent.GetLogon().IsNonOwner())
                    {
                        return;
                    }

                    break;
            }

            if (settings.GetChangeTypes().Contains(changeEvent.GetChangeType()))
            {
                return;
            }

            change = new Change();
            change.SetAction(ToActionType(changeEvent.GetChangeType()));
            change.SetChangeType(changeEvent.GetChangeType());
            change.SetObjectType(GetObjectTypeName(changeEvent.GetItemType()));
            change.SetServerName(string.IsNullOrEmpty(changeEvent.GetSendAsUser()) ? changeEvent.GetMailboxOwner() : changeEvent.GetSendAsUser());
            change.GetSubjectInfo().SetInitiator(changeEvent.GetLogonUser());
            change.GetSubjectInfo().SetOriginatingServer((changeEvent.GetErrorDetail()?.ToLower()) ?? changeEvent.ObjectName.ToLower());
            change.GetSubjectInfo().SetTimestamp(changeEvent.GetTimestamp());
            change.SetLogGeneration(LogGeneration.Hooked);
            change.SetChangeId(Guid.NewGuid());
            change.SetObjectName(BuildObjectName(changeEvent));

            var changeObjectProperty = BuildTargetItemAttributes(changeEvent);
            if (changeObjectProperty != null)
            {
                change.GetObjectProperties().Add(changeObjectProperty);
            }

            var changeObjectProperty2 = BuildServerProperty(changeEvent);
            if (changeObjectProperty2 != null)
            {
                if (!settings.GetUserSettings().GetCopyEnabled() && CollectionHelpers.HasEntries(changeObjectProperty2.GetValues()))
                {
                    change.SetServerName(changeObjectProperty2.GetValues()[0]);
                }
                change.GetObjectProperties().Add(changeObjectProperty2);
            }

            var changeObjectProperty3 = BuildMessageClassProperty(changeEvent);
            if (changeObjectProperty3 != null)
            {
                change.GetObjectProperties().Add(changeObjectProperty3);
            }

            var changeObjectProperty4 = BuildImportanceProperty(changeEvent);
            if (changeObjectProperty4 != null)
            {
                change.GetObjectProperties().Add(changeObjectProperty4);
            }

            var changeDetail = BuildMoveDetail(changeEvent);
            if (changeDetail != null)
            {
                change.GetChangeDetails().Add(changeDetail);
            }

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
    
            value.Add(change);
        }
        else if (changeEvent.GetStage() == ChangeStage.Message)
        {
            DumpFileEntry item = new DumpFileEntry();
            item.SetCategory(changeEvent.ObjectName);
            item.SetFileName(string.Format(Strings.NOMBA_LogLinePattern, changeEvent.GetTimestamp().ToLocalTime().ToString(), changeEvent.GetMessage()));
            item.SetTimestamp(changeEvent.GetTimestamp());
            DumpEntries.Add(item);
        }

        if (headerInserted == false && !changeEvent.IsCompressed() && changeEvent.GetStage() == ChangeStage.Change)
        {
            headerInserted = true;
            DumpFileEntry item2 = new DumpFileEntry();
            item2.SetFileName(AuditPaths.GetNonOwnerAccessFoundText());
            item2.SetTimestamp(DateTime.Now);
            item2.SetCategory(changeEvent.ObjectName);
            DumpEntries.Insert(0, item2);
        }
    }
}
