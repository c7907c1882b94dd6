using System;
using Ellavan.Common.Services.Configuration.ModuleSettings;

internal sealed partial class StartupConfigurator
{
    private static CommonModuleSettings ReadCommonModuleSettings() => ReadModuleSettings<CommonModuleSettings>();

    private static ScopeThreadPoolSettings ReadScopeThreadPoolSettings() => ReadModuleSettings<ScopeThreadPoolSettings>();

    // A code for each collection the container starts: the container's hash and a running number.
    public static uint GetContainerCode(Guid containerId)
    {
        lock (syncRoot)
        {
            counter++;
            return HashHelper.Fnv1aHash(containerId.ToString("D")) + counter;
        }
    }
}
