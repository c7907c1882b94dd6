using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Common.Services.Configuration.ModuleSettings;
using Ellavan.Common.Services.Threading;

internal sealed partial class StartupConfigurator
{
	/// <summary>
	/// Writes default settings to the archive folder if the file is missing, then reads it. A null
	/// result is logged, not rejected.
	/// </summary>
	private static T ReadModuleSettings<T>() where T : new()
    {
        ArchivePaths archivePaths = new ArchivePaths(ScopeSettingsBuilder.GetShortTermArchivePath());
        string archivePath = archivePaths.GetArchivePath();
        string settingsPath = Path.Combine(archivePath, ResourceStrings.GetString(884589738));
        ModuleSettingsReader.CreateIfNotExists(settingsPath, AuditPaths.GetDefaultModuleSettings());
        T settings = ModuleSettingsReader.ReadModuleConfig<T>(settingsPath);
        Trace.TraceInformation(ResourceStrings.GetString(884589769) + (settings != null ? settings.ToString() : null));
        return settings;
    }
    public static void ApplyScopeTimeout(out TimeSpan scopeTimeout)
	{
        // Stays infinite unless a positive timeout is read; zero, a negative value or a read
        // failure leave it so.
        scopeTimeout = TimeSpanTimeout.InfiniteTimeSpan;
        try
        {
            CommonModuleSettings commonModuleSettings = ReadCommonModuleSettings();
            bool isScopeRunningTimeoutSet = commonModuleSettings.ScopeRunningTimeout > 0;
            if (isScopeRunningTimeoutSet)
            {
                scopeTimeout = TimeSpan.FromSeconds(commonModuleSettings.ScopeRunningTimeout);
            }
            else
            {
                string logText = ResourceStrings.GetString(884589793) + commonModuleSettings.ScopeRunningTimeout.ToString();
                Trace.TraceInformation(logText);
            }
            // Minimum is set before maximum. ThreadPool returns false, without throwing, when a
            // minimum exceeds the current maximum or a maximum falls below the current minimum.
            ThreadPool.SetMinThreads(commonModuleSettings.ContainerThreadPoolMinThreads, commonModuleSettings.ContainerThreadPoolMinThreads);
            ThreadPool.SetMaxThreads(commonModuleSettings.ContainerThreadPoolMaxThreads, commonModuleSettings.ContainerThreadPoolMaxThreads);
            Trace.TraceInformation(ResourceStrings.GetString(884589588));
        }
        catch (Exception exception)
        {
            Trace.TraceInformation(ResourceStrings.GetString(884589630) + exception.ToString());
        }
    }
    public static void ApplyThreadPoolLimits()
	{
        try
        {
            ScopeThreadPoolSettings limits = ReadScopeThreadPoolSettings();
            ThreadPool.SetMinThreads(limits.GetMinThreads(), limits.GetMinThreads());
            ThreadPool.SetMaxThreads(limits.GetMaxThreads(), limits.GetMaxThreads());
            Trace.TraceInformation(ResourceStrings.GetString(884589688));
            return;
        }
        catch (Exception exception)
        {
            // Failures are traced, never thrown.
            Trace.TraceInformation(ResourceStrings.GetString(884591518) + exception.ToString());
        }
    }

	private static readonly object syncRoot = new object();
	private static uint counter = 0u;
}
