/// <summary>
/// Holds strings fetched once from the resource table during type initialization. Several fields
/// share one resource id, so EnabledAttribute, NotificationsEnabledAttribute and EnabledKey hold
/// the same text, as do DigestAttribute and DigestKey. Changing one field's id changes only that
/// field.
/// </summary>
internal sealed class LookupKeys
{
    public static readonly string AutoAuditAttribute = ResourceStrings.GetString(884598501);
    public static readonly string SystemNodeName = ResourceStrings.GetString(884598517);
    public static readonly string EnabledAttribute = ResourceStrings.GetString(884598280);
    public static readonly string NotificationsNodeName = ResourceStrings.GetString(884598294);
    public static readonly string NotificationsEnabledAttribute = ResourceStrings.GetString(884598280);
    public static readonly string DigestAttribute = ResourceStrings.GetString(884598326);
    public static readonly string DigestKey = ResourceStrings.GetString(884598326);
    public static readonly string RecipientsNodeName = ResourceStrings.GetString(884598364);
    public static readonly string EnabledKey = ResourceStrings.GetString(884598280);
    public static readonly string ValueKey = ResourceStrings.GetString(884598377);
}
