/*
 * Exposes an information plot's row count and its highlighted row indexes as a read-only list. It
 * also raises DeleteSelectedRows with DeleteSelectedRowsEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    public interface IInformationExPlot
    {
        int RowsCount { get; }

        IReadOnlyList<int> HighlightedRowsIndexList { get; }

        event EventHandler<DeleteSelectedRowsEventArgs> DeleteSelectedRows;
    }
}
