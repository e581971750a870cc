/*
 * Writes a small FCS file with scatter, fluorescence area and height, and time parameters, then
 * loads it through the repository. It checks the source type and signal each column is given and
 * which detectors are compensated. The temporary file has a unique name and is removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// The renaming rules give an opened FCS file's parameters their source and signal.
    /// </summary>
    public class FcsParameterTypeTests : IDisposable
    {
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fcs");

        public void Dispose()
        {
            // File.Delete does nothing when the file was never created, so a failed write does not
            // make Dispose throw.
            File.Delete(_Path);
        }

        [Fact]
        public void ScatterFluorescenceAndTimeParametersGetTheirSourceAndSignalAndOnlyFluorescenceIsCompensated()
        {
            string[] names = { "FS", "SS", "FL1-A", "FL1-H", "TIME" };
            using (IFcsWriter writer = FcsWriter.Create(_Path, FileMode.Create))
            {
                writer.ParameterCount = names.Length;
                for (int i = 0; i < names.Length; i++)
                {
                    writer.SetParameterShortName(i, names[i]);
                    writer.SetParameterRange(i, 1024);
                }
                // Ten events with the same value in all five parameters; only the names and ranges
                // matter here.
                writer.WriteEvents(Enumerable.Range(0, 10).Select(i => new double[] { i, i, i, i, i }).ToList());
            }

            using (var model = new AnalysisModel())
            using (RepositorySession session = model.Repository.PrepareLoad(new[] { _Path }))
            {
                session.Execute();
                WorklistEntry entry = session.Analysis.Worklist.Single();
                Assert.Equal(names, entry.DataSet.Columns.Select(c => c.Name).ToArray());
                Assert.Equal(new[] { SourceType.Scatter, SourceType.Scatter, SourceType.Fluorescence, SourceType.Fluorescence, SourceType.Time },
                    entry.DataSet.Columns.Select(c => c.SourceType).ToArray());
                Assert.Equal(new[] { SignalMeasurement.Unknown, SignalMeasurement.Unknown, SignalMeasurement.Area, SignalMeasurement.Height, SignalMeasurement.Time },
                    entry.DataSet.Columns.Select(c => c.SignalMeasurement).ToArray());
                // FL1-A and FL1-H come from one detector, so FL1 is listed once, and the scatter
                // and time parameters are left out.
                Assert.Equal(new[] { "FL1" }, entry.Protocol.Compensation.CompensatedDetectorNames.ToArray());
            }
        }
    }
}
