/*
 * Moves per-module audit CSV output into the ready folder and filters items by wildcard exclusion
 * rules. ArchiveAuditFile and ArchiveAuditFileAlt differ only in which storage name they take from
 * AuditPaths. Both cap chunks at 300 lines and go through two SaveToNode overloads that build the
 * file names, split the CSV and then concatenate it. ExclusionList loads its patterns once in the
 * constructor and checks items against them.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;

internal sealed class AuditFileArchiver
{
    public static void ArchiveAuditFile(string csvDir, string storageName, string moduleName)
    {
        SaveToNode(csvDir, storageName, moduleName, AuditPaths.GetStorageName(), 300);
    }

    private static void SaveToNode(string csvPath, string storageName, string moduleName, string fileOriginalName, int maxLines)
    {
        Trace.TraceInformation("Save" + moduleName + " changes to the node for storage: " + fileOriginalName);

        string baseFolder = Path.Combine(csvPath, AuditPaths.GetReadyFolderName());
        // For an original name store.edb and storage name S1, the target name is store.S1.csv. The
        // source CSV name is store, then the module name, then a resource suffix.
        SaveToNode(baseFolder, Path.GetFileNameWithoutExtension(fileOriginalName) + moduleName + ResourceStrings.GetString(884597478), 
            string.Format("{0}.{1}.csv", Path.GetFileNameWithoutExtension(fileOriginalName), storageName), maxLines);
    }

    private static void SaveToNode(string csvPath, string csvFileName, string originalFileName, int maxLines)
    {
        Trace.TraceInformation("Save changes to the node, csv file: " + originalFileName + ResourceStrings.GetString(884597267) + csvFileName);

        // Splitting runs before concatenation, and both work in the same ready folder.
        FileChunker.SplitFile(Path.Combine(csvPath, csvFileName), maxLines);
        FileConcatenator.ConcatenateFiles(csvPath, originalFileName, csvFileName);
    }

    public static void ArchiveAuditFileAlt(string csvDir, string storageName, string moduleName)
    {
        SaveToNode(csvDir, storageName, moduleName, AuditPaths.GetAlternateStorageName(), 300);
    }
}

internal sealed class ExclusionList
{
    readonly Hashtable _filtersList = new Hashtable();


    public ExclusionList(string filtersFilePath, string filtersFileName)
    {
        // Rules are read from filtersFilePath joined to filtersFileName with a backslash. The
        // hashtable keys are later used as wildcard patterns.
        EllaVanLib.AD_Utils.LoadTxtToHash(filtersFilePath + "\\" + filtersFileName, _filtersList);
    }

    public bool IsEmpty()
    {
        return _filtersList.Count == 0;
    }

    public bool MatchesAny(string itemValue)
    {
        // When no rules are loaded, nothing is excluded.
        if (_filtersList.Count == 0)
        {
            return false;
        }

        // Returns at the first matching pattern. Hashtable order is unspecified, but it does not
        // change the boolean result.
        foreach (DictionaryEntry rule in _filtersList)
        {
            if (WildcardMatcher.MatchesWildcard(itemValue, (string)rule.Key))
            {
                return true;
            }
        }

        return false;
    }
}
