using System;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// The content a file dropped on the worklist reports, as the worklist's drag data reads it:
    /// Result or None for an entry holding a data set, Protocol or None for one holding a protocol.
    /// </summary>
    public class DroppedFileContentTests : IDisposable
    {
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fcs");

        public void Dispose()
        {
            File.Delete(_Path);
        }

        [Fact]
        public void AnOpenedFcsFileCountsAsHoldingADataSetButNoProtocol()
        {
            using (IFcsWriter writer = FcsWriter.Create(_Path, FileMode.Create))
            {
                writer.ParameterCount = 2;
                writer.SetParameterShortName(0, "FS");
                writer.SetParameterShortName(1, "SS");
                writer.SetParameterRange(0, 1024);
                writer.SetParameterRange(1, 1024);
                writer.WriteEvents(Enumerable.Range(0, 10).Select(i => new double[] { i, 2 * i }).ToList());
            }

            using (var model = new AnalysisModel())
            using (RepositorySession session = model.Repository.PrepareLoad(new[] { _Path }))
            {
                session.Execute();
                ContentType content = session.Analysis.Worklist.Single().ContentType;
                Assert.True(content == ContentType.Result || content == ContentType.None);
                Assert.False(content == ContentType.Protocol || content == ContentType.None);
            }
        }
    }
}
