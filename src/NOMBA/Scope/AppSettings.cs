using System;
using System.Collections.Generic;
using System.Reflection;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using EllaVanLib.NOMBA;
using NOMBA.Powershell.Settings;

// The settings of one scope run: the container's (user) settings, the scope's settings and the common settings,
// filled by ScopeSettingsBuilder from the configuration server.
internal sealed class AppSettings
{
    private readonly AuditMailSettings userSettings = new AuditMailSettings();
    private readonly ScopeCommonSettings scopeSettings = new ScopeCommonSettings();
    private readonly CommonSettings commonSettings = new CommonSettings();
    private HashSet<ChangeType> changeTypes;

    public static int Version()
    {
        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        return version.Major * 100 + version.Minor;
    }

    public AuditMailSettings GetUserSettings() => userSettings;

    public ScopeCommonSettings GetScopeSettings() => scopeSettings;

    public CommonSettings GetCommonSettings() => commonSettings;

    public bool IsEnabled() => userSettings.Enabled;

    // Change types left out of the reports (NOMBA.settings: ExcludedChangeTypes=ReadContent,Move).
    public ICollection<ChangeType> GetExcludedChangeTypes()
    {
        if (changeTypes == null)
        {
            changeTypes = new HashSet<ChangeType>();
            string text = NombaSettingsManager.Current?.GetValue("ExcludedChangeTypes", string.Empty) ?? string.Empty;
            foreach (string name in text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(name, true, out ChangeType type))
                {
                    changeTypes.Add(type);
                }
            }
        }
        return changeTypes;
    }
}
