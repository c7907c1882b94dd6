internal sealed class LookupKeys
{
    public static readonly string SettingKeyOne = ResourceStrings.GetString(884598501);
    public static readonly string SettingKeyTwo = ResourceStrings.GetString(884598517);
    public static readonly string SettingKeyThree = ResourceStrings.GetString(884598280);
    public static readonly string SettingKeyFour = ResourceStrings.GetString(884598294);
    public static readonly string SettingKeyFive = ResourceStrings.GetString(884598280);
    public static readonly string SettingKeySix = ResourceStrings.GetString(884598326);
    public static readonly string SettingKeySeven = ResourceStrings.GetString(884598326);
    public static readonly string SettingKeyEight = ResourceStrings.GetString(884598364);
    public static readonly string SettingKeyNine = ResourceStrings.GetString(884598280);
    public static readonly string SettingKeyTen = ResourceStrings.GetString(884598377);
}
