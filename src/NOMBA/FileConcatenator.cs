/*
 * Appends every file matching a pattern in one directory to a target file in that same directory,
 * deleting each source once it has been copied and flushed. A source that fails is cut back out of
 * the target and left in place.
 */
using System;
using System.Diagnostics;
using System.IO;

public sealed class FileConcatenator
{
    public static void ConcatenateFiles(string directory, string searchPattern, string targetName)
    {
        string[] files = Directory.GetFiles(directory, searchPattern, SearchOption.TopDirectoryOnly);
        targetName = Path.Combine(directory, targetName);

        using (FileStream target = new FileStream(targetName, FileMode.Append, FileAccess.Write, FileShare.Read))
        {
            foreach (string file in files)
            {
                // This length is restored on failure, so a partial copy is removed from the
                // target.
                long position = target.Position;
                try
                {
                    byte[] buffer = new byte[16384];
                    using (FileStream source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            target.Write(buffer, 0, read);
                        }
                    }
                    target.Flush();
                    // If the delete throws, the catch also truncates the data just copied and the
                    // source stays for a later run.
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    target.SetLength(position);
                    Trace.TraceInformation(ResourceStrings.GetString(884600254) + file + ResourceStrings.GetString(884600291) + ex.ToString());
                }
            }
        }
    }
}
