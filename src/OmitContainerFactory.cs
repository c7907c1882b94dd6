using Ellavan.Auditing.Services.Lists;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System.IO;

// ReSharper disable once CheckNamespace
internal sealed class OmitContainerFactory
{
    public static IOmitContainer CreateOmitContainer(ScopeCommonSettings settings, string rootPath)
    {
        ArchivePaths paths = new(rootPath);
        var text = Path.Combine(paths.GetArchiveFolder(), "OmitProtectedObjects_NOMBA.cfg");
        EnsureFileExists(text);
        var text2 = Path.Combine(paths.GetScopeFolder(settings), "OmitProtectedObjects_NOMBA.cfg");
        EnsureFileExists(text2);
        return new CompositeOmitContainer(OmitContainersLoader.LoadOmitPathContainer(text), OmitContainersLoader.LoadOmitPathContainer(text2), false);
    }

    private static void EnsureFileExists(string path)
    {
        var directoryName = Path.GetDirectoryName(path);
        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        if (!File.Exists(path))
        {
            File.WriteAllText(path, AuditPaths.GetDefaultOmitFileContent());
        }
    }
}
