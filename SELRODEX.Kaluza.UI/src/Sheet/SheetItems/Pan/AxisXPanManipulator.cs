/*
 * Axis pan manipulator fixed to the X axis by setting PanType in its constructor.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    class AxisXPanManipulator : AxisPanManipulatorBase
    {
        public AxisXPanManipulator(PlotSheetItemView view)
            : base(view)
        {
            PanType = PanAxisType.Axis_X;
        }
    }
}
