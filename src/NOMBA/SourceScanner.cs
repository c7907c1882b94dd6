/*
 * Reads the log file of each source path in the context, in order, and gathers into one list a
 * LogFileInfo for every related path that LogFileInfo.TryParse accepts, each tagged with that
 * file's generation and closed flag. When a source throws, the error is traced, appended to a text
 * file beside the source and added to the context's entries, and scanning goes on with the next
 * source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NOMBA;

internal sealed class SourceScanner
{
    private AuditContext _context;
    private LogGeneration _generation;

    public SourceScanner(AuditContext context, LogGeneration generation)
    {
        _context = context;
        _generation = generation;
    }

    public List<LogFileInfo> CollectEntries()
    {
        List<LogFileInfo> entries = new List<LogFileInfo>();

        for (int index = 0; index < _context.GetSourcePaths().Count; index++)
        {
            string sourcePath = _context.GetSourcePaths()[index];
            // This path is built for every source but is written to only when reading that source
            // fails.
            string logPath = sourcePath + ResourceStrings.GetString(884598110);
            Trace.TraceInformation(string.Format(ResourceStrings.GetString(884591663), sourcePath));

            try
            {
                LogFile logFile = LogFile.ReadLogFile(sourcePath, _generation);
                // Traces the first related path, or a fixed resource text when the file has none.
                Trace.TraceInformation(ResourceStrings.GetString(884591699) + (logFile.GetRelatedPaths().Count > 0 ? logFile.GetRelatedPaths()[0] : ResourceStrings.GetString(884591716)));

                foreach (string path in logFile.GetRelatedPaths())
                {
                    LogFileInfo info;
                    // Paths that TryParse rejects are skipped without any trace.
                    if (LogFileInfo.TryParse(path, logFile.GetGeneration(), logFile.GetIsClosed(), out info))
                    {
                        entries.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ResourceStrings.GetString(884591728));
                Trace.TraceInformation(ex.Message);
                Trace.TraceInformation(ex.StackTrace);

                string message = ResourceStrings.GetString(884593553) + ex.Message;
                TextFileHelper.AppendLine(logPath, message);

                // If GetSourceName throws, the name stays empty so that the context entry is still
                // added.
                string sourceName = string.Empty;
                try
                {
                    sourceName = AuditContext.GetSourceName(sourcePath);
                }
                catch (Exception)
                {
                }

                _context.GetEntries().Add(new AuditContext.ContextEntry(message, false, index, sourceName, DateTime.Now));
            }
        }

        return entries;
    }
}
