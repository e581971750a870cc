/*
 * Builds a zip package holding a folder entry and two files, lists it with ListContents, and
 * extracts every listed entry into a target folder. It then checks that the files land under the
 * same relative paths. Dispose removes the whole temporary folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Unzip;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// A plug-in package as the plug-in manager installs it: listed, then each entry extracted.
    /// </summary>
    public class PluginPackageExtractTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void EntriesInAFolderExtractIntoAnEmptyTarget()
        {
            string target = Path.Combine(_Folder, "Plugins");
            // Creating the target also creates the temporary folder, which must exist before the
            // package file is created inside it.
            Directory.CreateDirectory(target);
            string package = Path.Combine(_Folder, "sample.plugin");
            using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                zip.CreateEntry("sample/");
                using (var writer = new StreamWriter(zip.CreateEntry("sample/manifest.xml").Open()))
                    writer.Write("<Plugin />");
                using (var writer = new StreamWriter(zip.CreateEntry("sample/lib/helper.txt").Open()))
                    writer.Write("helper");
            }

            var session = new ListContentsSession();
            Library.ListContents(session, package);
            foreach (string entry in session.Entries.Select(e => e.Key))
            {
                Library.Extract(session, package, entry, target);
            }

            // Only the two files are listed, not the sample/ folder entry. The keys are sorted
            // because the listing order is not checked.
            Assert.Equal(new[] { "sample/lib/helper.txt", "sample/manifest.xml" }, session.Entries.Select(e => e.Key).OrderBy(e => e));
            Assert.Equal("<Plugin />", File.ReadAllText(Path.Combine(target, "sample", "manifest.xml")));
            Assert.Equal("helper", File.ReadAllText(Path.Combine(target, "sample", "lib", "helper.txt")));
        }
    }
}
