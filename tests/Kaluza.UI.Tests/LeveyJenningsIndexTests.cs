/*
 * Checks that picking a statistic for several selected Levey-Jennings plots still changes a later
 * plot when an earlier one in the selection already shows that statistic. Two QC items start on
 * different statistics, and the action runs through its non-public Execute step. The second item
 * is then inspected.
 */
using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;
using SELRODEX.Kaluza.UI.Sheet;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// A statistic picked for the selected Levey-Jennings plots.
    /// </summary>
    public class LeveyJenningsIndexTests
    {
        [Fact]
        public void APlotThatHasTheStatisticAlreadyLeavesTheNextSelectedPlotToChange()
        {
            using (var model = new AnalysisModel())
            {
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("QC");
                SheetItemNode[] nodes = { sheet.Append(new QCSheetItem()), sheet.Append(new QCSheetItem()) };
                // The first plot already holds Median, the statistic the action asks for, so only
                // the second plot starts out different.
                StatisticsQCIndex[] before = { StatisticsQCIndex.Median, StatisticsQCIndex.CV };
                for (int i = 0; i < nodes.Length; i++)
                    ((QCSheetItem)nodes[i].Item).EvaluatedIndex = new QCIndex { IndexType = new QCIndexType { StatisticIndex = before[i] } };

                var action = new UpdateLJStatisticsIndexAction(new SheetItemSelection(0, nodes.Select(n => n.ID)), StatisticsQCIndex.Median);
                // The action's own step; Perform's log reads a resource, whose assembly names WPF
                // types Mono lacks.
                typeof(UpdateLJStatisticsIndexAction).GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(action, new object[] { model });

                var second = (QCSheetItem)nodes[1].Item;
                Assert.Equal(StatisticsQCIndex.Median, second.EvaluatedIndex.IndexType.StatisticIndex);
                // Setting the index alone is not enough; the changed plot must also be flagged for
                // a new compute.
                Assert.True(second.UpdateComputeIsRequired);
            }
        }
    }
}
