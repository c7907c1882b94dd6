using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NOMBA.Powershell.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One sandbox a test: the sample configuration with its archive, mail, AuditCore and health log in a new temp
// folder (the stand-ins' settings), the sample exclusion lists in the archive's settings folder, loaded as the start does.
internal sealed class StandInHost
{
    public static readonly Guid ContainerId = Guid.Parse("11111111-1111-1111-1111-111111111111");
    public static readonly Guid ScopeId = Guid.Parse("22222222-2222-2222-2222-222222222222");
    public static readonly string RepoRoot = FindRoot();

    public StandInHost(Action<XElement> editConfig = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "nomba-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        XDocument config = XDocument.Load(Path.Combine(RepoRoot, "stubs/sample/nomba-config.xml"));
        config.Descendants("AuditArchive").Single().SetAttributeValue("ShortTermArchivePath", Archive);
        editConfig?.Invoke(config.Root);
        config.Save(Path.Combine(Root, "config.xml"));
        Environment.SetEnvironmentVariable("NOMBA_CONFIG", Path.Combine(Root, "config.xml"));
        Environment.SetEnvironmentVariable("NOMBA_MAIL", Mail);
        Environment.SetEnvironmentVariable("NOMBA_AUDITCORE", AuditCore);
        Environment.SetEnvironmentVariable("NOMBA_HEALTH_LOG", HealthLog);
        Environment.SetEnvironmentVariable("NOMBA_RECORDS", Path.Combine(RepoRoot, "stubs/sample/records"));
        string settingsFolder = Path.Combine(Archive, ".Settings");
        Directory.CreateDirectory(settingsFolder);
        foreach (string file in Directory.GetFiles(Path.Combine(RepoRoot, "stubs/sample/exclusions")))
        {
            File.Copy(file, Path.Combine(settingsFolder, Path.GetFileName(file)));
        }
        new NombaSettingsManager(ScopeSettingsBuilder.GetShortTermArchivePath()).Load();
    }

    public string Root { get; }

    public string Archive => Path.Combine(Root, "archive");

    public string Mail => Path.Combine(Root, "mail");

    public string AuditCore => Path.Combine(Root, "auditcore");

    public string HealthLog => Path.Combine(Root, "health.log");

    public string[] Files(string folder, string pattern = "*") => Directory.Exists(folder) ? Directory.GetFiles(folder, pattern, SearchOption.AllDirectories) : new string[0];

    public string ReadAll(string folder, string pattern = "*") => string.Concat(Files(folder, pattern).Select(File.ReadAllText));

    private static string FindRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "NOMBA.sln")))
        {
            folder = Path.GetDirectoryName(folder);
        }
        return folder;
    }
}
