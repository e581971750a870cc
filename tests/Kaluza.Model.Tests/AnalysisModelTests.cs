/*
 * Tests the analysis model's worklist. It starts and stops the model as the Analysis application,
 * reorders a composite entry's children while their data set references follow them, and copies
 * scale bounds from another entry, clamping any bound that lies outside the detector's range. Each
 * test disposes its model in a using block.
 */
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    public class AnalysisModelTests
    {
        [Fact]
        public void TheModelStartsAsTheAnalysisApplicationHoldsAnEntryAndStops()
        {
            // Initialize and Terminate bracket the test in try/finally, so Terminate runs even
            // when an assertion fails.
            AnalysisModel.Initialize();
            try
            {
                Assert.Equal(ApplicationType.Analysis, AnalysisModel.ApplicationType);
                using (var model = new AnalysisModel())
                {
                    WorklistEntry entry = model.Worklist.AddNew();
                    entry.DataSet.Name = "Sample";

                    Assert.Same(entry, model.Worklist.Single());
                    Assert.Equal("Sample", entry.DataSet.DisplayName);
                }
            }
            finally
            {
                AnalysisModel.Terminate();
            }
        }

        [Fact]
        public void RearrangingACompositesChildrenKeepsEachDataSetReferenceOnItsOwnChild()
        {
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                WorklistEntry first = entry.Children.AddNew();
                WorklistEntry second = entry.Children.AddNew();
                DataSetRef firstRef = entry.Protocol.DataSetRefs.Find(0);

                // The array gives the old index for each new position: the new first child is old
                // child 1, so the two children swap places.
                entry.Children.Rearrange(new[] { 1, 0 });

                Assert.Same(second, entry.Children[0]);
                // The reference fetched before the swap still points at the first child's data
                // set, now at index 1. The default reference follows whichever child is first.
                Assert.Same(first.DataSet, firstRef.DataSet);
                Assert.Same(second.DataSet, entry.Protocol.DataSetRefs.Default.DataSet);
            }
        }

        /// <summary>
        /// The scales a protocol takes over from the entry it replaces when a data set is loaded
        /// into it, one bound past the detector's limits and the other within them.
        /// </summary>
        [Fact]
        public void AnEntryTakesAnotherEntrysScaleBoundWithinTheDetectorAndClampsTheOneBeyond()
        {
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                WorklistEntry other = model.Worklist.AddNew();
                Measurement fl1 = entry.Protocol.AddMeasurement("FL1");
                ScaleCoefficients source = other.Protocol.AddMeasurement("FL1").ScaleCoefficients[Scale.Linear];
                // A Min of -10 lies below the detector's range and comes back clamped to 0. A Max
                // of half the range, such as 512 for a range of 1024, lies inside it and is taken
                // over unchanged.
                source.Min = -10;
                source.Max = fl1.Range / 2;

                entry.UpdateCoefficients(other);

                Assert.Equal(0, fl1.ScaleCoefficients[Scale.Linear].Min);
                Assert.Equal(fl1.Range / 2, fl1.ScaleCoefficients[Scale.Linear].Max);
            }
        }
    }
}
