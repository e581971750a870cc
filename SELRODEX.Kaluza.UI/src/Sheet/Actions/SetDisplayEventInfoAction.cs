/*
 * Applies one stored event-display setting to the items in a sheet-item selection by way of
 * visitor overloads, one for each item type. The histogram and scatter plot overloads assign the
 * setting only when it does not ask for zero events or zero percent. The other listed item types
 * leave the item unchanged.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetDisplayEventInfoAction : BaseSheetItemAction
    {
        /// <summary>
        /// Set once in the constructor and assigned as is to each accepted plot. Nothing in this
        /// class changes it afterwards.
        /// </summary>
        private DisplayEventInfo _DisplayEventInfo;
        public SetDisplayEventInfoAction(SheetItemSelection selection, DisplayEventInfo displayeventinfo) : base(selection)
        {
            _DisplayEventInfo = displayeventinfo;
        }

        public override string Description => SELRODEX.Kaluza.UI.Properties.Resources.Sheet_SetDisplayEventInfoActionDescription;

        /// <summary>
        /// Returns the base class's selection unchanged.
        /// </summary>
        public SheetItemSelection Selection => base.Selection;

        /// <summary>
        /// An event-count display of 0 events (X1) or 0 percent (X2) is ignored, and the item keeps
        /// its current setting.
        /// </summary>
        public override void Visit(HistogramPlotSheetItem item)
        {
            // Example: Type X1 with Count 0 returns here, while X1 with Count 5 goes on to the
            // assignment.
            if (_DisplayEventInfo.Type == DisplayEventType.X1 && _DisplayEventInfo.Count == 0)
            {
                return;
            }
            // X2 is checked against Percentage, not Count. So X2 with Count 0 and Percentage 10 is
            // still applied.
            if (_DisplayEventInfo.Type == DisplayEventType.X2 && _DisplayEventInfo.Percentage == 0)
            {
                return;
            }

            item.DisplayEventInfo = _DisplayEventInfo;
        }
        /// <summary>
        /// Uses the same two zero checks as the histogram overload, so both plot types accept or
        /// ignore a given setting alike.
        /// </summary>
        public override void Visit(ScatterPlotSheetItem item)
        {
            if (_DisplayEventInfo.Type == DisplayEventType.X1 && _DisplayEventInfo.Count == 0)
            {
                return;
            }
            if (_DisplayEventInfo.Type == DisplayEventType.X2 && _DisplayEventInfo.Percentage == 0)
            {
                return;
            }
            item.DisplayEventInfo = _DisplayEventInfo;
        }

        /// <summary>
        /// Only histogram and scatter plots show event info. All other item types are ignored.
        /// </summary>
        public override void Visit(InformationExSheetItem item)
        {
            
        }

        public override void Visit(OverlaySheetItem item)
        {
            
        }

        public override void Visit(CorrelationSheetItem item)
        {
            
        }

        public override void Visit(DateTimeSheetItem item)
        {
            
        }

        public override void Visit(ImageSheetItem item)
        {
            
        }

        public override void Visit(InformationSheetItem item)
        {
            
        }

        public override void Visit(PageNumberSheetItem item)
        {
            
        }

        public override void Visit(RadarPlotSheetItem item)
        {
            
        }

        public override void Visit(StatisticsSheetItem item)
        {
            
        }

        public override void Visit(TextSheetItem item)
        {
            
        }

        public override void Visit(TreePlotSheetItem item)
        {
            
        }

        public override void Visit(CytoSettingsSheetItem item)
        {
            
        }

        public override void Visit(QCSheetItem item)
        {
            
        }
    }

}
