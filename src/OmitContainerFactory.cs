/*
 * Builds a scope's omit container by combining an archive-wide omit file with a scope-specific one
 * of the same name. Each file and its folder are created with default content first if missing, so
 * both loads start from an existing file.
 */
using Ellavan.Auditing.Services.Lists;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System.IO;

// ReSharper disable once CheckNamespace
internal sealed class OmitContainerFactory
{
    public static IOmitContainer CreateOmitContainer(ScopeCommonSettings settings, string rootPath)
    {
        ArchivePaths paths = new(rootPath);
        var archiveOmitFile = Path.Combine(paths.GetSettingsFolder(), "OmitProtectedObjects_NOMBA.cfg");
        EnsureFileExists(archiveOmitFile);
        var scopeOmitFile = Path.Combine(paths.GetScopeFolder(settings), "OmitProtectedObjects_NOMBA.cfg");
        EnsureFileExists(scopeOmitFile);
        return new CompositeOmitContainer(OmitContainersLoader.LoadOmitPathContainer(archiveOmitFile), OmitContainersLoader.LoadOmitPathContainer(scopeOmitFile), false);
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
            // Existing files are never overwritten.
            File.WriteAllText(path, AuditPaths.GetDefaultOmitFileContent());
        }
    }
}
