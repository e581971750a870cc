/*
 * Writes an Archive's listed files into a new zip at ZipPath through one shared instance. Write
 * first checks that any existing file there is a readable zip and that every listed file exists.
 * It then recreates the zip, adding each file under its relative or bare name and printing a dot
 * per entry. Failures print a message to the archive and throw IOException.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace SELRODEX.Kaluza.Zip
{
    /// <summary>
    /// Writes zip archives. An existing archive is written anew: it holds the files listed and no
    /// entry of its older content. On failure the error is printed to the archive and an
    /// <see cref="IOException"/> thrown.
    /// </summary>
    public sealed class Library
    {
        private static readonly Library _Instance = new Library();

        private Library()
        {
        }

        public static Library Instance
        {
            get { return _Instance; }
        }

        public void Write(Archive archive)
        {
            if (archive == null)
                throw new ArgumentNullException("archive");

            string zipPath = Path.GetFullPath(archive.ZipPath);
            bool exists = File.Exists(zipPath);
            // An existing file that is not a zip is refused rather than overwritten.
            if (exists && !IsZipFile(zipPath))
                Fail(archive, "zip error: Zip file structure invalid (" + archive.ZipPath + ")");

            // With no files there is nothing to write; the call only checks the target.
            if (archive.Files.Count == 0)
                return;

            foreach (string file in archive.Files)
            {
                // Every file is checked before the zip is opened, so a missing file leaves an
                // existing zip untouched.
                if (!File.Exists(Path.Combine(archive.RootPath ?? string.Empty, file)))
                    Fail(archive, "zip error: File not found or no read permission (" + file + ")");
            }

            try
            {
                // FileMode.Create truncates an existing zip, which is why its earlier entries are
                // not kept.
                using (var stream = new FileStream(zipPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (string file in archive.Files)
                    {
                        // Entry names use forward slashes; with JunkPathNames, "sub\a.txt" becomes
                        // "a.txt", so same-named files from different folders give entries of the
                        // same name.
                        string name = archive.JunkPathNames ? Path.GetFileName(file) : file.Replace('\\', '/');
                        zip.CreateEntryFromFile(Path.Combine(archive.RootPath ?? string.Empty, file), name, archive.Compress ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
                        archive.Print(".");
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                archive.Print("zip I/O error: Permission denied\n");
                Fail(archive, "zip error: Could not create output file (" + archive.ZipPath + ")");
            }
            catch (DirectoryNotFoundException)
            {
                archive.Print("zip I/O error: No such file or directory\n");
                Fail(archive, "zip error: Could not create output file (" + archive.ZipPath + ")");
            }
        }

        /// <summary>
        /// Only InvalidDataException means "not a zip"; other failures, such as denied access,
        /// propagate out of Write.
        /// </summary>
        private static bool IsZipFile(string path)
        {
            try
            {
                using (ZipFile.OpenRead(path))
                    return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>
        /// Throws in every case after printing, so code after a call to it does not run.
        /// </summary>
        private static void Fail(Archive archive, string message)
        {
            archive.Print(message + "\n");
            throw new IOException(message);
        }
    }
}
