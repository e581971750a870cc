/*
 * Declares the routed handler signature for column width change events.
 */
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    public delegate void ColumnWidthChangedRoutedEventHandler(object sender, ColumnWidthChangedRoutedEventArgs e);
}
