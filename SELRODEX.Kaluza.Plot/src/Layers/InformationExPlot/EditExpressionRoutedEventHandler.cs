/*
 * Declares the routed handler signature for edit expression events.
 */
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    public delegate void EditExpressionRoutedEventHandler(object sender, EditExpressionRoutedEventArgs e);
}
