using System;
using System.Text;
using System.Windows.Forms;
using RepositoryLib;
using System.DirectoryServices;
using EllaVanLib;

namespace NOMBA
{
    public static class Globals {
        public const char DUMP_DELIM_FIELD = '#';
        public const char DUMP_DELIM_FIELDNAME = '~';
        public const char DUMP_DELIM_PROPS = ';';
        public const char DUMP_DELIM_SDDL1 = '=';
        public const char DUMP_DELIM_SDDL2 = '*';
        private const string DUMP_FILE_EXT = ".nomba";
        private const string DUMP_FILE_EXT_FREE = ".nombaf";
        public const string DUMP_FILE_EXT_NOSORT = ".nsrt";
        public const string DUMP_FILE_EXT_TMPSORT = ".srt";
        // Dump error log file
        public const string DUMP_FILE_EXT_ERR = "_errors.txt";
        public const string MAILBOX_TO_EXCLUDE = "mailboxestoexclude.txt";
        public const string USERS_TO_EXCLUDE = "userstoexclude.txt";

        static
        public string DumpFileExt() {
            return Program.m_bFullVersion ? DUMP_FILE_EXT : DUMP_FILE_EXT_FREE;
        }
        #region Encoding
        public static System.Text.Encoding EncodingDumpFile = System.Text.Encoding.Unicode;
        public static System.Text.Encoding EncodingDumpFileNosrt = System.Text.Encoding.Unicode;
        public static System.Text.Encoding EncodingDumpErrorFile = System.Text.Encoding.Unicode;
        #endregion Encoding

        public static readonly string PATH_TO_MAILBOX_TO_EXCLUDE = Environment.CurrentDirectory;
        public static readonly string PATH_TO_USERS_TO_EXCLUDE = Environment.CurrentDirectory;
    }
}
