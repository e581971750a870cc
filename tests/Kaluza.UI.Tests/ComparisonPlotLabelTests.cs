using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// Tick mark labels typed for the selected comparison plots.
    /// </summary>
    public class ComparisonPlotLabelTests
    {
        [Fact]
        public void APlotWithMoreDataSetsThanTheLabelsTakesTheLabelsItHasAndKeepsTheOtherTitles()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                Sheet sheet = protocol.Sheets.AddNewPlotSheet("QC");
                SheetItemNode small = sheet.Append(new CorrelationSheetItem());
                // A QC analysis adds data set references without touching the plots already there.
                protocol.DataSetRefs.AdjustQCDataSetRef(2);
                SheetItemNode large = sheet.Append(new CorrelationSheetItem());
                CorrelationDataSetCollection dataSets = ((CorrelationSheetItem)large.Item).CorrelationDataSets;
                dataSets[1].Title = "Day 2";

                // The page offers one label per data set of the first plot selected.
                var action = new SetComparisonPlotDisplayOptionsAction(new SheetItemSelection(0, new[] { small.ID, large.ID }), null, new[] { "Day 1" });
                // The action's own step; Perform's log reads a resource, whose assembly names WPF
                // types Mono lacks.
                typeof(SetComparisonPlotDisplayOptionsAction).GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(action, new object[] { model });

                Assert.Equal(new[] { 1, 2 }, new[] { small, large }.Select(n => ((CorrelationSheetItem)n.Item).CorrelationDataSets.Count));
                Assert.Equal(new[] { "Day 1", "Day 2" }, dataSets.Select(d => d.Title));
                Assert.Equal(new[] { true, false }, dataSets.Select(d => d.UseCustomTitle));
            }
        }
    }
}
