/*
 * Writes a dump text file and keeps a companion error log at the dump path plus "_errors.txt". The
 * constructor opens the error writer, which truncates that file and flushes on every write.
 * SaveDump rewrites the whole dump on each call, and CloseDump closes the error writer.
 */
using System;


using EllaVanLib;
using System.IO;

namespace NOMBA
{
    internal class FSDumper
    {
        internal FSDumper(String pathDump)
        {
            pathDumpSorted = pathDump;
            pathErr = pathDump + "_errors.txt";
            // False truncates any existing error file; AutoFlush keeps each error line on disk as
            // soon as it is written.
            swErr = new StreamWriter(pathErr, false, Globals.EncodingDumpErrorFile);
            swErr.AutoFlush = true;
        }

        internal void SaveDump(string strInfo)
        {
            // Overwrites, not appends, so only the text from the latest call remains.
            using (StreamWriter sw = new StreamWriter(pathDumpSorted, false, Globals.EncodingDumpFile))
            {
                sw.WriteLine(strInfo);
            }
        }

        internal void CloseDump()
        {
            // Flushes only while the writer still has an underlying stream.
            if(swErr.BaseStream != null)
                swErr.Flush();
            swErr.Close();
        }

        public String pathErr;
        public String pathDumpSorted;
        public StreamWriter swErr;
    }
}
