/*
 * Axis pan manipulator set to Axis_XY, so diagonal drags pan both plot axes together.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    class AxisXYPanManipulator : AxisPanManipulatorBase
    {
        public AxisXYPanManipulator(PlotSheetItemView view)
            : base(view)
        {
            PanType = PanAxisType.Axis_XY;
        }
        
    }
}
