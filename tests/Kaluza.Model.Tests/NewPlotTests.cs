/*
 * Checks that a new cell cycle plot takes its high contrast flag from the static
 * SheetItem.DefaultIsHighContrast when it is constructed. The test restores the earlier default
 * afterwards, so other tests see it unchanged.
 */
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// A new plot's first flags, as the model gives them.
    /// </summary>
    public class NewPlotTests
    {
        [Fact]
        public void ANewCellCyclePlotIsHighContrastAsTheDefaultSays()
        {
            bool before = SheetItem.DefaultIsHighContrast;
            try
            {
                SheetItem.DefaultIsHighContrast = false;
                Assert.False(new CellCyclePlotSheetItem().IsHighContrast);
                SheetItem.DefaultIsHighContrast = true;
                Assert.True(new CellCyclePlotSheetItem().IsHighContrast);
            }
            finally
            {
                SheetItem.DefaultIsHighContrast = before;
            }
        }
    }
}
