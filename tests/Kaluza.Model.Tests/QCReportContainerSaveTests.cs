using System;
using System.IO;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// The QC list's container, built under the QC report's name, saved as the analysis file saves
    /// a composite.
    /// </summary>
    public class QCReportContainerSaveTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public QCReportContainerSaveTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void AnAnalysisHoldingAQCReportContainerSavesAndLoadsBack()
        {
            string path = Path.Combine(_Folder, "QC.analysis");
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                entry.ContainerType = ContainerType.QCReport;
                entry.Children.AddNew();
                entry.Children.AddNew();
                model.Repository.Store(new[] { entry }, path, StorageMode.Analysis);
            }
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
            {
                Assert.Equal(ContainerType.QCReport, analysis.Worklist[0].ContainerType);
                Assert.Equal(2, analysis.Worklist[0].Children.Count);
            }
        }
    }
}
