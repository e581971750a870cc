using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Files that the repository refuses before it deserializes anything. Reading an analysis
    /// itself goes through the file cache, whose folder the Win32 CreateDirectory makes, which
    /// Mono lacks.
    /// </summary>
    public class RepositoryLoadTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public RepositoryLoadTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        private string Zip(string name, params string[] entriesAndTexts)
        {
            string path = Path.Combine(_Folder, name);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entriesAndTexts.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(entriesAndTexts[i]).Open(), Encoding.UTF8))
                        writer.Write(entriesAndTexts[i + 1]);
                }
            }
            return path;
        }

        private static int LoadError(string path)
        {
            using (var model = new AnalysisModel())
            using (RepositorySession session = model.Repository.PrepareLoad(new[] { path }))
            {
                Assert.Empty(session.Analysis.Worklist);
                return session.Messages.Single().ErrorCode;
            }
        }

        [Fact]
        public void AnAnalysisOfAnUnknownHeaderVersionAOneWithoutHeaderAndAnUnknownFileAreRefused()
        {
            string newer = Zip("newer.zip", "Kaluza.app", "<Kaluza><Version>2</Version><Entries /></Kaluza>", "Analysis.xml", "<Analysis />");
            string headless = Zip("headless.zip", "Analysis.xml", "<Analysis />");
            string text = Path.Combine(_Folder, "notes.txt");
            File.WriteAllText(text, "not an analysis");

            Assert.Equal(ModelMessages.AppHeaderUnknownVersionCode, LoadError(newer));
            Assert.Equal(ModelMessages.UnrecognizedFileTypeCode, LoadError(headless));
            Assert.Equal(ModelMessages.UnrecognizedFileTypeCode, LoadError(text));
        }

        [Fact]
        public void ADamagedArchiveIsReportedAsAnUnexpectedLoadError()
        {
            string damaged = Path.Combine(_Folder, "damaged.zip");
            File.WriteAllBytes(damaged, Encoding.ASCII.GetBytes("PK\u0003\u0004 this archive was cut short"));

            Assert.Equal(ModelMessages.UnexpectedLoadErrorCode, LoadError(damaged));
        }
    }
}
