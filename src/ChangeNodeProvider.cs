/*
 * Turns NOMBA changes into audit nodes and attaches metadata built from the shared audit settings.
 * ConvertChange uses the change's comment text as a key. GetChangeMetadata builds a ChangeMetadata
 * the first time it sees a key and returns that same instance for every later change with the same
 * comment.
 */
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;

internal sealed class ChangeNodeProvider
{
    private AuditSystemCommonSettings _auditSettings;
    
    private readonly ChangeNodeConverter converter;
    
    /// <summary>
    /// Cache keyed by comment text; it holds one entry per distinct comment and lives as long as
    /// the provider.
    /// </summary>
    private Dictionary<string, ChangeMetadata> changesMetadata = new Dictionary<string, ChangeMetadata>();
    
    public ChangeNodeProvider(AuditSystemCommonSettings settings)
    {
        _auditSettings = settings;
        converter = new ChangeNodeConverter(AppSettings.Version());
    }

    public IEnumerable<IACNode> ConvertChange(NOMBA.DataModel.Change change)
    {
        // Nodes are produced lazily, so the metadata lookup and any cache insert happen only when
        // the caller starts enumerating.
        foreach (IACNode node in converter.Convert(change, GetChangeMetadata(change.GetComment())))
        {
            yield return node;
        }
        yield break;
    }
    
    private ChangeMetadata GetChangeMetadata(string UniqueObjectID)
    {
        ChangeMetadata changeMetadata;
        ChangeMetadata result;
        // Dictionary.ContainsKey throws ArgumentNullException for a null key, so a change with a
        // null comment fails here.
        if (changesMetadata.ContainsKey(UniqueObjectID))
        {
            result = changesMetadata[UniqueObjectID];
        }
        else
        {
            changeMetadata = CreateChangeMetadata(UniqueObjectID);
            changesMetadata.Add(UniqueObjectID, changeMetadata);
            result = changeMetadata;
        }
        return result;
    }
    
    private ChangeMetadata CreateChangeMetadata(string uniqueObjectID)
    {
        ChangeMetadata result = new ChangeMetadata();
        result.AuditSystemGuid = AuditMailSettings.DefaultSettingsId;
        result.ManagedObjectGuid = _auditSettings.ContainerId;
        result.ManagedObjectDisplayName = _auditSettings.ContainerName;
        // The item type is left empty, and the comment key itself becomes the audited item value.
        result.AuditItemType = string.Empty;
        result.AuditItemValue = uniqueObjectID;
        return result;
    }
}
