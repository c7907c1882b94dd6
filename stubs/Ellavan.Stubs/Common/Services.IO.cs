// Stand-in for Ellavan.Common.Services.IO: reading (possibly gzip-compressed) log files line by line with byte offsets,
// safe file deletion, temporary names, and folders of files named after a time stamp.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Ellavan.Common.Services.IO
{
    public sealed class CompressedFile
    {
        private readonly string path;

        public CompressedFile(string path)
        {
            this.path = path;
        }

        // A seekable stream of the file's content: the file itself, or its decompressed content when it is gzip (1f 8b).
        public Stream BeginUsingStream()
        {
            var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            if (file.Length < 2 || file.ReadByte() != 0x1f || file.ReadByte() != 0x8b)
            {
                file.Position = 0;
                return file;
            }
            file.Position = 0;
            var memory = new MemoryStream();
            using (var gzip = new GZipStream(file, CompressionMode.Decompress)) gzip.CopyTo(memory);
            memory.Position = 0;
            return memory;
        }
    }

    // A line reader over a seekable stream whose Position is the byte offset of the next line.
    public sealed class PositionableStreamReader : TextReader
    {
        private readonly Stream stream;
        private readonly Encoding encoding;
        private readonly byte[] newline;
        private readonly byte[] buffer = new byte[64 * 1024];
        private int start, end;
        private long bufferOffset;

        public PositionableStreamReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            this.stream = stream;
            this.encoding = detectEncodingFromByteOrderMarks ? Detect(stream, encoding) : encoding;
            newline = this.encoding.GetBytes("\n");
            bufferOffset = stream.Position;
            SkipPreamble();
        }

        public long Position
        {
            get => bufferOffset + start;
            set
            {
                stream.Position = value;
                bufferOffset = value;
                start = end = 0;
                if (value == 0) SkipPreamble();
            }
        }

        public override string ReadLine()
        {
            var line = new MemoryStream();
            while (true)
            {
                if (start >= end && !Fill()) break;
                int index = IndexOfNewline();
                if (index >= 0)
                {
                    line.Write(buffer, start, index - start);
                    start = index + newline.Length;
                    return Decode(line);
                }
                int whole = (end - start) / newline.Length * newline.Length;
                line.Write(buffer, start, whole);
                start += whole;
                if (!Fill()) { line.Write(buffer, start, end - start); start = end; break; }
            }
            return line.Length == 0 ? null : Decode(line);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) stream.Dispose();
            base.Dispose(disposing);
        }

        private string Decode(MemoryStream bytes)
        {
            string text = encoding.GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
            return text.EndsWith("\r") ? text.Substring(0, text.Length - 1) : text;
        }

        private int IndexOfNewline()
        {
            for (int i = start; i + newline.Length <= end; i += newline.Length)
            {
                if (newline.Length == 1 ? buffer[i] == newline[0] : buffer.AsSpan(i, newline.Length).SequenceEqual(newline)) return i;
            }
            return -1;
        }

        // Moves the unread bytes to the front and reads more; false when nothing more could be read.
        private bool Fill()
        {
            if (start > 0)
            {
                Buffer.BlockCopy(buffer, start, buffer, 0, end - start);
                bufferOffset += start;
                end -= start;
                start = 0;
            }
            int read = stream.Read(buffer, end, buffer.Length - end);
            end += read;
            return read > 0;
        }

        private void SkipPreamble()
        {
            byte[] preamble = encoding.GetPreamble();
            if (preamble.Length == 0) return;
            var head = new byte[preamble.Length];
            long origin = stream.Position;
            int read = stream.Read(head, 0, head.Length);
            if (read == head.Length && head.SequenceEqual(preamble)) { bufferOffset = origin + read; return; }
            stream.Position = origin;
        }

        private static Encoding Detect(Stream stream, Encoding fallback)
        {
            var head = new byte[3];
            long origin = stream.Position;
            int read = stream.Read(head, 0, 3);
            stream.Position = origin;
            if (read >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF) return new UTF8Encoding(true);
            if (read >= 2 && head[0] == 0xFF && head[1] == 0xFE) return Encoding.Unicode;
            if (read >= 2 && head[0] == 0xFE && head[1] == 0xFF) return Encoding.BigEndianUnicode;
            return fallback;
        }
    }

    public static class FileHelper
    {
        public static void DeleteFileSafe(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("File {0} could not be deleted: {1}", path, ex.Message);
            }
        }

        // A new empty file with a unique name in the folder (created when missing).
        public static string CreateTempFileName(string folder)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(path, string.Empty);
            return path;
        }
    }

    // Files <folder>/<utc yyyyMMddHHmmssfff><extension>, oldest first.
    public class DirectoryFileRepository
    {
        public DirectoryFileRepository(string directory, string extension)
        {
            Directory = directory;
            Extension = extension;
        }

        public string Directory { get; }
        public string Extension { get; }

        public string CreateFilePath(DateTime time) => Path.Combine(Directory, time.ToUniversalTime().ToString("yyyyMMddHHmmssfff") + Extension);

        public virtual IList<string> GetFiles() =>
            System.IO.Directory.GetFiles(Directory, "*" + Extension)
                .Where(f => f.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
                .OrderBy(Path.GetFileName, StringComparer.Ordinal).ToList();
    }
}
