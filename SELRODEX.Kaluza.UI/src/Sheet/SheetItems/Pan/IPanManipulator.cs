using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    /// <summary>
    /// Pans the axes of a plot between their limits while the mouse drags.
    /// </summary>
    public interface IPanManipulator
    {
        float PanXScaleMax { get; set; }

        float PanYScaleMax { get; set; }

        float PanXScaleMin { get; set; }

        float PanYScaleMin { get; set; }

        void StartPanManipulator(Point p);

        void DoPanManipulator(Point p);

        void EndPanManipulator();
    }
}
