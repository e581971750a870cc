using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    public class AnalysisModelTests
    {
        [Fact]
        public void TheModelStartsAsTheAnalysisApplicationHoldsAnEntryAndStops()
        {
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

                entry.Children.Rearrange(new[] { 1, 0 });

                Assert.Same(second, entry.Children[0]);
                Assert.Same(first.DataSet, firstRef.DataSet);
                Assert.Same(second.DataSet, entry.Protocol.DataSetRefs.Default.DataSet);
            }
        }
    }
}
