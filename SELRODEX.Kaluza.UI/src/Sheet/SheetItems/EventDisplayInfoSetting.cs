/*
 * Keeps a sheet item's event display setting and pushes it onto a plot control. Call Update first
 * so the stored setting matches the item before ApplyDisplayEventInfoSettings copies it to the
 * plot.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Apply DisplayEventInfo setting. This force rebuild.
    /// </summary>
    public class EventDisplayInfoSetting
    {
        /// <summary>
        /// Only Update sets this field.
        /// </summary>
        private DisplayEventInfo _DisplayEventInfo;

        /// <summary>
        /// Update the source information by TransformationPlotSheetItem
        /// </summary>
        /// <param name="item"></param>
        public void Update(TransformationPlotSheetItem item)
        {
            _DisplayEventInfo = item.DisplayEventInfo;
        }

        /// <summary>
        /// Apply DisplayEventInfo setting. This force rebuild.
        /// </summary>
        /// <param name="plot">Plot control</param>
        public void ApplyDisplayEventInfoSettings(PlotControl plot)
        {
            PlotLayer result = plot.PlotSurface.PlotLayer;

            // Only a parameter plot layer receives the setting object. The status changes below
            // apply to any layer.
            ParameterPlot param = result as ParameterPlot;
            if (param != null)
            {
                param.DisplayEventInfo = _DisplayEventInfo;
            }

            var status = plot.PlotSurface.Status;

            // A fixed count or fixed percentage stores its value and turns on the fixed number
            // display, while All turns it off. The value that is not used is left unchanged, and
            // unknown types change nothing.
            switch (_DisplayEventInfo.Type)
            {
                case DisplayEventType.FixCount:
                    status.FixCellCount = _DisplayEventInfo.Count;
                    status.ShowFixedNumber = true;
                    break;
                case DisplayEventType.FixPercentage:
                    status.FixCellPercentage = _DisplayEventInfo.Percentage;
                    status.ShowFixedNumber = true;
                    break;
                case DisplayEventType.All:
                    status.ShowFixedNumber = false;
                    break;
                default:
                    break;
            }
        }
    }
}
