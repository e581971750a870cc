/*
 * Writes a six-parameter FCS file holding one event to a temporary path and loads it through the
 * repository. It then sets three spillover coefficients and feeds the same event to a new engine
 * analysis. The notifier's compensation loader is invoked by reflection. The compensated ungated
 * data is exported, and the test waits for the engine before checking that only the FL1 signal is
 * left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// A file's compensation as the notifier loads it into the engine.
    /// </summary>
    public class CompensationTests : IDisposable
    {
        /// <summary>
        /// A GUID file name keeps each test instance's file apart, and Dispose removes it
        /// afterwards.
        /// </summary>
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fcs");

        public void Dispose()
        {
            File.Delete(_Path);
        }

        [Fact]
        public void WithTheTimeFirstAnEventOfOneDyeComesBackAsThatDyeAlone()
        {
            // FL2 receives 20 % of FL1's dye, FL3 15 % of FL2's, FL1 5 % of FL2's; the event is
            // pure FL1 dye (500).
            string[] names = { "TIME", "FS", "SS", "FL1", "FL2", "FL3" };
            using (IFcsWriter writer = FcsWriter.Create(_Path, FileMode.Create))
            {
                writer.ParameterCount = names.Length;
                for (int i = 0; i < names.Length; i++)
                {
                    writer.SetParameterShortName(i, names[i]);
                    writer.SetParameterRange(i, 1024);
                }

                // FL2 holds 100, exactly 20 % of FL1's 500, so compensation should take it to 0;
                // FL3 and FL1 have no FL2 dye to remove and keep 0 and 500.
                writer.WriteEvents(new List<double[]> { new double[] { 7, 100, 200, 500, 100, 0 } });
            }

            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            using (var model = new AnalysisModel())
            using (RepositorySession session = model.Repository.PrepareLoad(new[] { _Path }))
            {
                session.Execute();
                WorklistEntry entry = session.Analysis.Worklist.Single();
                entry.Protocol.Compensation.Spillover["FL2", "FL1"] = 0.2;
                entry.Protocol.Compensation.Spillover["FL3", "FL2"] = 0.15;
                entry.Protocol.Compensation.Spillover["FL1", "FL2"] = 0.05;
                IComputeEngineAnalysis analysis = KaluzaComputeEngine.Current.CreateAnalysis(names.Length, 1);
                analysis.DataSet.AppendData(new double[,] { { 7, 100, 200, 500, 100, 0 } });

                // The notifier's own step; the load that calls it names WPF types Mono lacks.
                typeof(ComputeEngineNotifier).GetMethod("LoadWorklistEntryCompensation", BindingFlags.NonPublic | BindingFlags.Static, null,
                    new[] { typeof(WorklistEntry), typeof(IComputeEngineAnalysis) }, null).Invoke(null, new object[] { entry, analysis });
                var rows = new List<float[]>();
                analysis.ExportDataAsync(ComputeEngineConstants.Ungated, true, block =>
                {
                    // Only row 0 of each block is copied, since the data holds a single event.
                    rows.Add(Enumerable.Range(0, block.GetLength(1)).Select(j => block[0, j]).ToArray());
                    return true;
                }, null);
                analysis.Engine.Wait();

                // Rounding to three places absorbs the float error left by unmixing, so 100 minus
                // 0.2 × 500 compares as exactly 0.
                Assert.Equal(new double[] { 7, 100, 200, 500, 0, 0 }, rows.Single().Select(v => Math.Round(v, 3)));
            }
        }
    }
}
