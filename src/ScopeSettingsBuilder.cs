using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

internal static class ScopeSettingsBuilder
{
    public static AppSettings ApplyScopeSettings(Guid Id, Guid ScopeId)
    {
        var configServer = ConfigServerFactory.GetInstance();
        var settings = CreateSettings(configServer);
        var configLoader = new AuditSystemConfigLoader(Id, configServer);
        configLoader.ApplyConfiguration(settings.GetUserSettings());

        var scopeCommonUpdater = new ScopeCommonSettingsUpdater(configServer, Id, ScopeId);

        scopeCommonUpdater.UpdateSettings(settings.GetScopeSettings());

        return settings;
    }

    private static AppSettings CreateSettings(Ellavan.AuditCore.IConfigServer configServer)
    {
        var settings = new AppSettings();

        var commonSettingsUpdater = new CommonSettingsUpdater(configServer, AuditMailSettings.DefaultSettingsId);
        var updaterAccumulated = new CommonSettingsUpdaterAccumulated(new Guid(ResourceStrings.GetString(884598415)), commonSettingsUpdater);
        updaterAccumulated.UpdateCommonSettings(settings.GetCommonSettings());

        return settings;
    }

    public static string GetShortTermArchivePath()
    {
        return CreateSettings(ConfigServerFactory.GetInstance()).GetCommonSettings().AuditArchive.ShortTermArchivePath;
    }
}
