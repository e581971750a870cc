/*
 * Opens a zip archive read-only with System.IO.Compression to list its entries, extract one to a
 * folder, or copy one into memory. Each public method opens and disposes the archive within the
 * call. Open and Find turn an invalid or missing archive and an unmatched entry name into a
 * message printed to the session plus an IOException. The listing computes each entry's CRC-32
 * itself by reading the whole decompressed entry.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace SELRODEX.Kaluza.Unzip
{
    /// <summary>
    /// Reads zip archives. Listings are printed to the session in the verbose unzip layout, one
    /// entry a line: length, method, size, ratio, date, time, CRC-32 and name. Errors are printed
    /// to the session and an <see cref="IOException"/> thrown.
    /// </summary>
    public static class Library
    {
        public static void ListContents(Session session, string zipFile)
        {
            using (ZipArchive zip = Open(session, zipFile))
            {
                session.Print(" Length   Method    Size  Cmpr    Date    Time   CRC-32   Name\n");
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    uint crc;
                    using (Stream input = entry.Open())
                        crc = Crc32(input);
                    // Percent saved, in integer arithmetic: a 1000-byte entry compressed to 300
                    // gives 100 - 30 = 70; an empty entry shows 0 instead of dividing by zero.
                    int ratio = entry.Length == 0 ? 0 : (int)(100 - (100 * entry.CompressedLength / entry.Length));
                    // The method column is inferred from sizes alone: an entry whose compressed
                    // size is not smaller than its length is shown as Stored.
                    session.Print(string.Format(CultureInfo.InvariantCulture, "{0,8}  {1}  {2,8} {3,3}% {4:yyyy-MM-dd} {4:HH:mm} {5:x8}  {6}\n",
                        entry.Length, entry.CompressedLength < entry.Length ? "Defl:N" : "Stored", entry.CompressedLength, ratio, entry.LastWriteTime, crc, entry.FullName));
                }
            }
        }

        public static void Extract(Session session, string zipFile, string entryName, string folder)
        {
            using (ZipArchive zip = Open(session, zipFile))
            {
                ZipArchiveEntry entry = Find(session, zip, zipFile, entryName);
                // entryName may contain folders, so the target's parent directory is created
                // first; passing true to ExtractToFile overwrites an existing file.
                string target = Path.Combine(folder, entryName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }

        public static Stream ReadStream(Session session, string zipFile, string entryName)
        {
            using (ZipArchive zip = Open(session, zipFile))
            {
                // The entry is copied into memory and rewound because the archive is disposed on
                // return, after which its entry streams could no longer be read.
                var result = new MemoryStream();
                using (Stream input = Find(session, zip, zipFile, entryName).Open())
                    input.CopyTo(result);
                result.Position = 0;
                return result;
            }
        }

        private static ZipArchive Open(Session session, string zipFile)
        {
            try
            {
                // Only these two exceptions are translated; others, such as access denied, pass
                // through unchanged.
                return ZipFile.OpenRead(zipFile);
            }
            catch (InvalidDataException)
            {
                throw Fail(session, "zip error: Zip file structure invalid (" + zipFile + ")");
            }
            catch (FileNotFoundException)
            {
                throw Fail(session, "unzip: cannot find " + zipFile);
            }
        }

        private static ZipArchiveEntry Find(Session session, ZipArchive zip, string zipFile, string entryName)
        {
            // GetEntry matches the full entry name, folder path included.
            ZipArchiveEntry entry = zip.GetEntry(entryName);
            if (entry == null)
                throw Fail(session, "caution: filename not matched: " + entryName + " (" + zipFile + ")");
            return entry;
        }

        /// <summary>
        /// Returns the exception instead of throwing it so callers can write throw Fail(...), which
        /// ends the code path for the compiler.
        /// </summary>
        private static IOException Fail(Session session, string message)
        {
            session.Print(message + "\n");
            return new IOException(message);
        }

        private static uint Crc32(Stream input)
        {
            // Reflected CRC-32 with polynomial 0xEDB88320, as zip uses: start at all ones, fold in
            // each byte bit by bit, invert at the end, so an empty stream gives 0.
            uint crc = 0xFFFFFFFF;
            var buffer = new byte[81920];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    crc ^= buffer[i];
                    for (int bit = 0; bit < 8; bit++)
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
