using System;
using Ellavan.Common.Services.Configuration.ModuleSettings;

internal sealed partial class StartupConfigurator
{
    private static CommonModuleSettings arw() => ReadModuleSettings<CommonModuleSettings>();

    private static o arx() => ReadModuleSettings<o>();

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
