/*
 * Axis pan manipulator fixed to the Y axis by setting PanType in its constructor.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    class AxisYPanManipulator : AxisPanManipulatorBase
    {
        public AxisYPanManipulator(PlotSheetItemView view)
            : base(view)
        {
            PanType = PanAxisType.Axis_Y;
        }
    }
}
