using System;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Analyses written by the Dump writer into their archive and read back by the newest reader.
    /// </summary>
    public class SaveLoadTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SaveLoadTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void AnAnalysisSavedToItsFileLoadsBackWithItsSheetsPlotsGatesAndColours()
        {
            string path = Path.Combine(_Folder, "Panel.analysis");
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                Protocol protocol = entry.Protocol;
                DataSetRef dataSet = protocol.DataSetRefs.Default;
                var plot = (ScatterPlotSheetItem)protocol.Sheets.AddNewPlotSheet("Lymphocytes").Append(new ScatterPlotSheetItem()).Item;
                RectangularGate gate = protocol.Gates.AddRectangularGate(dataSet, "CD4");
                gate.Color = new ColorPattern(200, 30, 40);
                plot.VisibleGates.Add(gate);

                model.Repository.Store(new[] { entry }, path, StorageMode.Analysis);
            }
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
            {
                Protocol protocol = analysis.Worklist.Single().Protocol;
                Sheet sheet = protocol.Sheets.Single();
                var plot = (ScatterPlotSheetItem)sheet.Single().Item;
                Gate gate = protocol.Gates.Find(protocol.DataSetRefs.Default, "CD4");

                Assert.Equal("Lymphocytes", sheet.Name);
                Assert.IsType<RectangularGate>(gate);
                Assert.Equal(new ColorPattern(200, 30, 40), gate.Color);
                Assert.Same(gate, plot.VisibleGates.Single());
            }
        }

        [Fact]
        public void ANonArchiveFileAtTheTargetIsReplacedAndAMissingFolderIsReported()
        {
            string path = Path.Combine(_Folder, "notes.analysis");
            File.WriteAllText(path, "not an archive");
            using (var model = new AnalysisModel())
                model.Repository.Store(new[] { model.Worklist.AddNew() }, path, StorageMode.Analysis);
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
                Assert.Single(analysis.Worklist);

            string missing = Path.Combine(_Folder, "missing", "a.analysis");
            using (var model = new AnalysisModel())
            {
                var e = Assert.Throws<KaluzaException>(() => model.Repository.Store(new[] { model.Worklist.AddNew() }, missing, StorageMode.Analysis));
                Assert.Contains(ModelMessages.UnexpectedZipErrorCode2, e.Messages.Select(m => m.ErrorCode));
            }
            Assert.False(Directory.Exists(Path.GetDirectoryName(missing)));
        }
    }
}
