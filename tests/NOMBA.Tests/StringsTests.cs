using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NOMBA;

// The strings resource the build makes from src/Strings.txt, and the log file names
// FileTimeUtils writes and the log readers parse back.
public class StringsTests
{
    private static string StringsFile()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "src", "Strings.txt");
            if (File.Exists(path))
            {
                return path;
            }
        }
        throw new FileNotFoundException("src/Strings.txt not found above " + AppContext.BaseDirectory);
    }

    [Fact]
    public void EveryIdDecodesToItsText()
    {
        var lines = File.ReadAllLines(StringsFile()).Where(line => line.Length > 0 && line[0] != '#').ToList();
        Assert.Equal(317, lines.Count);
        foreach (string line in lines)
        {
            int tab = line.IndexOf('\t');
            string text = Regex.Replace(line.Substring(tab + 1), @"\\(.)", m => m.Groups[1].Value switch { "t" => "\t", "r" => "\r", "n" => "\n", var c => c });
            string decoded = ResourceStrings.GetString(int.Parse(line.Substring(0, tab)));
            Assert.NotEqual("X0X", decoded);
            Assert.Equal(text, decoded);
        }
    }

    [Fact]
    public void FormatRecordNamesParseBack()
    {
        DateTime first = new DateTime(2026, 12, 1, 9, 30, 15, DateTimeKind.Utc), last = first.AddHours(2);
        string keyPath = ResourceStrings.GetString(884597839);
        string name = FileTimeUtils.FormatRecord("exch1.nomba.test", keyPath, 5, first, 9, last);
        foreach (string file in new[] { name, Path.Combine("archive", name + ResourceStrings.GetString(884598052)) })
        {
            FileTimeUtils.ParseLogLine(file, out string host, out string key, out uint size, out DateTime start, out uint token, out DateTime end);
            Assert.Equal(("exch1.nomba.test", keyPath, 5u, first, 9u, last), (host, key, size, start, token, end));
            Assert.True(LogFileInfo.TryParse(file, LogGeneration.Simple, false, out LogFileInfo info));
            Assert.Equal(("exch1.nomba.test", 5u, first, 9u, last), (info.GetSource(), info.GetFirstId(), info.GetStartTime(), info.GetLastId(), info.GetEndTime()));
        }
    }
}
