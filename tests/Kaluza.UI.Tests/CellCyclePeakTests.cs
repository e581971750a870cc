using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// Dragging a cell-cycle peak marker, one undo step per drag.
    /// </summary>
    public class CellCyclePeakTests
    {
        [Fact]
        public void StepsOfOneDragMergeButTheNextDragStartsItsOwnUndoStep()
        {
            // Each drag gets its own updater and so its own selection, as the plot's tool does.
            // Undo merges the steps that the top action coalesces; the model itself cannot run
            // the action here, as its description needs resources that Mono cannot load.
            var firstDrag = new SheetItemSelection(0, new[] { 1 });
            var top = new ModifyCellCyclePeakAction(firstDrag, 5, 15, 1, true);

            Assert.True(top.Coalesce(new ModifyCellCyclePeakAction(firstDrag, 10, 20, 1, true)));
            Assert.False(top.Coalesce(new ModifyCellCyclePeakAction(new SheetItemSelection(0, new[] { 1 }), 30, 40, 1, true)));
        }
    }
}
