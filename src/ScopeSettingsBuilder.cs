/*
 * Builds an AppSettings from the config server given by ConfigServerFactory. Common settings are
 * filled first; ApplyScopeSettings then applies the user settings for Id and the scope settings
 * for Id and ScopeId on the same object. GetShortTermArchivePath builds only the common settings,
 * anew on each call, to read one path.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

internal static class ScopeSettingsBuilder
{
    public static AppSettings ApplyScopeSettings(Guid Id, Guid ScopeId)
    {
        var _IConfigServer = ConfigServerFactory.GetInstance();
        var configurationManager = InternalGetConfigurationManager(_IConfigServer);
        var configLoader = new AuditSystemConfigLoader(Id, _IConfigServer);
        configLoader.ApplyConfiguration(configurationManager.GetUserSettings());

        var scopeCommonUpdater = new ScopeCommonSettingsUpdater(_IConfigServer, Id, ScopeId);

        scopeCommonUpdater.UpdateSettings(configurationManager.GetScopeSettings());

        return configurationManager;
    }

    private static AppSettings InternalGetConfigurationManager(Ellavan.AuditCore.IConfigServer Parent)
    {
        var configurationManager = new AppSettings();

        var nombaCommonTableTypeId = AuditMailSettings.DefaultSettingsId;

        var connectorCommonSettingsUpdater = new CommonSettingsUpdater(Parent, nombaCommonTableTypeId);
        // The accumulated updater wraps the common updater, takes a fixed Guid from a resource
        // string and fills the common-settings part of the new AppSettings.
        var updaterAccumulated = new CommonSettingsUpdaterAccumulated(new Guid(ResourceStrings.GetString(884598415)), connectorCommonSettingsUpdater);
        updaterAccumulated.UpdateCommonSettings(configurationManager.GetCommonSettings());

        return configurationManager;
    }

    public static string GetShortTermArchivePath()
    {
        var path = InternalGetConfigurationManager(ConfigServerFactory.GetInstance()).GetCommonSettings().AuditArchive.ShortTermArchivePath;

        return path;
    }
}
