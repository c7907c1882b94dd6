using System;
using System.IO;
using System.Runtime.InteropServices;

internal static class FileDeleter
{
    [DllImport("kernel32.dll", EntryPoint = "MoveFileEx", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool MoveFileEx(string existingFileName, string newFileName, MoveFileFlags flags);

    public static void DeleteFileSafely(string path)
    {
        if (File.Exists(path))
        {
            try
            {
                File.Delete(path);
            }
            catch
            {
                string directory = Path.GetDirectoryName(path);
                string nameFormat = ResourceStrings.GetString(884600230);
                Guid id = Guid.NewGuid();
                string pendingPath = Path.Combine(directory, string.Format(nameFormat, id.ToString(), ResourceStrings.GetString(884600244)));
                MoveFileEx(path, pendingPath, MoveFileFlags.DelayUntilReboot);
            }
        }
    }

    [Flags]
    private enum MoveFileFlags
    {
        ReplaceExisting = 1,
        CopyAllowed = 2,
        DelayUntilReboot = 4,
        WriteThrough = 8
    }
}
