using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Applies the tracking of one plot element handle (a gate, line, label or marker) to the
    /// model while it is dragged.
    /// </summary>
    public interface IPlotElementUpdater
    {
        void TrackPlotElement(TrackHandleRoutedEventArgs e);
    }
}
