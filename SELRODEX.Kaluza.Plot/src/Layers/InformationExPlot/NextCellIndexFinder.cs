/*
 * Works out the next cell to edit in a grid when moving forward or backward, wrapping across row
 * ends. Both methods throw ArgumentOutOfRangeException for counts of zero or less and for current
 * indexes outside the grid.
 */
using System;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    /// <summary>
    /// 下一个数据网格单元索引查找器
    /// </summary>
    internal static class NextCellIndexFinder
    {
        public static void GetForwardIndex(int rowCount, int columnCount,
            int currentEditingRowIndex, int currentEditingColumnIndex,
            out int nextRowIndex, out int nextColumnIndex, out bool needCreateNewRow)
        {
            if (currentEditingRowIndex < 0 || currentEditingRowIndex >= rowCount ||
                currentEditingColumnIndex < 0 || currentEditingColumnIndex >= columnCount ||
                rowCount <= 0 || columnCount <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            needCreateNewRow = false;

            // From the last column, moving forward wraps to column 0 of the next row, and past the
            // last row it asks for a new row. Example: 3 rows and 4 columns at (2, 3) give (3, 0)
            // with needCreateNewRow true.
            if (currentEditingColumnIndex == columnCount - 1)
            {
                nextRowIndex = currentEditingRowIndex + 1;

                nextColumnIndex = 0;

                needCreateNewRow = nextRowIndex == rowCount;
            }
            else
            {
                nextRowIndex = currentEditingRowIndex;
                nextColumnIndex = currentEditingColumnIndex + 1;
            }
        }

        public static void GetBackwardIndex(int rowCount, int columnCount,
            int currentEditingRowIndex, int currentEditingColumnIndex,
            out int nextRowIndex, out int nextColumnIndex)
        {
            if (currentEditingRowIndex < 0 || currentEditingRowIndex >= rowCount ||
                currentEditingColumnIndex < 0 || currentEditingColumnIndex >= columnCount ||
                rowCount <= 0 || columnCount <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // From column 0, moving back wraps to the last column of the previous row, so (1, 0)
            // with 4 columns gives (0, 3). At (0, 0) the position stays put.
            if (currentEditingColumnIndex == 0)
            {
                if (currentEditingRowIndex == 0)
                {
                    nextRowIndex = 0;
                    nextColumnIndex = 0;
                }
                else
                {
                    nextRowIndex = currentEditingRowIndex - 1;

                    nextColumnIndex = columnCount - 1;
                }
            }
            else
            {
                nextRowIndex = currentEditingRowIndex;
                nextColumnIndex = currentEditingColumnIndex - 1;
            }
        }
    }
}
