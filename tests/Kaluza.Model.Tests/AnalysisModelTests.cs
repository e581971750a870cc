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
    }
}
