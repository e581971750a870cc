/*
 * Changes colour settings on the sheet items in a selection, with one Visit overload for each item
 * type. Scatter plots take the colour mode and turn the band mode into an event display and
 * contour pair. Histograms and radar plots take only the Event or Solid colour modes, and only
 * histograms also take the opacity. Every other item type is left untouched. The same action can
 * therefore apply a mode to scatter plots in a mixed selection while histograms and radar plots
 * keep their own.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Selections;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Common;
using ColorMode = SELRODEX.Kaluza.Model.ColorMode;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Sets colour mode and band display; a null argument leaves that setting as it is.
    /// </summary>
    [Serializable]
    public class SetColorModeAction : BaseSheetItemAction
    {
        private ColorMode? _ColorMode;
        private ColorBandMode? _BandMode;
        /// <summary>
        /// Opacity is read only in the histogram visit, so scatter and radar plots ignore it even
        /// when a value is given.
        /// </summary>
        private byte? _Opacity;

        /// <summary>
        /// Arguments are stored as given, and none is checked here, so a mode that histograms or
        /// radar plots refuse is still kept for scatter plots.
        /// </summary>
        public SetColorModeAction(SheetItemSelection selection, ColorMode? mode, ColorBandMode? bandMode, byte? opacity)
            : base(selection)
        {
            _ColorMode = mode;
            _BandMode = bandMode;
            _Opacity = opacity;
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetColorModeActionDescription;
            }
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            // A null mode keeps the current value, so a change to the band mode alone leaves the
            // colour mode as it is; scatter plots accept every colour mode.
            item.ColorMode = _ColorMode ?? item.ColorMode;

            // Each band mode maps to one event display and contour pair; an unlisted mode changes
            // neither.
            if (_BandMode.HasValue)
            {
                switch (_BandMode.Value)
                {
                    // Contour alone hides all events, so only the contour lines stay visible.
                    case ColorBandMode.Contour:
                        item.EventDisplayMode = EventDisplayMode.None;
                        item.ShowContours = true;
                        break;
                    case ColorBandMode.Density:
                        item.EventDisplayMode = EventDisplayMode.All;
                        item.ShowContours = false;
                        break;
                    case ColorBandMode.ContourDensity:
                        item.EventDisplayMode = EventDisplayMode.All;
                        item.ShowContours = true;
                        break;
                    case ColorBandMode.ContourOutliers:
                        item.EventDisplayMode = EventDisplayMode.Outliers;
                        item.ShowContours = true;
                        break;
                }
            }
        }
        public override void Visit(CorrelationSheetItem item)
        {
        }

        public override void Visit(HistogramPlotSheetItem item)
        {
            // With no colour mode this visit changes nothing at all.
            if (_ColorMode.HasValue)
            {
                // Histograms accept only Event and Solid; any other mode returns
                // early, so opacity is not applied either.
                if (_ColorMode.Value != ColorMode.Event &&
                _ColorMode.Value != ColorMode.Solid)
                {
                    // For example, a selection holding a scatter plot and a histogram with any
                    // mode other than Event or Solid: the scatter plot changes while the histogram
                    // keeps both its mode and its opacity.
                    return;
                }
                item.ColorMode = _ColorMode.Value;
                // Opacity is applied only together with an accepted colour mode, never on its own.
                if (_Opacity.HasValue)
                {
                    item.Opacity = _Opacity.Value;
                }
            }
        }
        public override void Visit(RadarPlotSheetItem item)
        {
            if (_ColorMode.HasValue)
            {
                // Radar plots follow the same two-mode limit as histograms.
                if (_ColorMode != ColorMode.Event &&
                _ColorMode != ColorMode.Solid)
                {
                    return;
                }
                // Radar plots have no opacity setting in this action, so only the mode is written.
                item.ColorMode = _ColorMode.Value;
            }
        }
        public override void Visit(TreePlotSheetItem item)
        {
        }

        public override void Visit(DateTimeSheetItem item)
        {
        }

        public override void Visit(ImageSheetItem item)
        {
        }

        public override void Visit(QCSheetItem item)
        {
        }

        public override void Visit(InformationSheetItem item)
        {
        }

        public override void Visit(InformationExSheetItem item)
        {
        }

        public override void Visit(OverlaySheetItem item)
        {
        }

        public override void Visit(PageNumberSheetItem item)
        {
        }

        public override void Visit(StatisticsSheetItem item)
        {
        }

        public override void Visit(TextSheetItem item)
        {
        }

        /// <summary>
        /// Settings items have no colour options, and neither do the other item types whose visits
        /// are empty.
        /// </summary>
        public override void Visit(CytoSettingsSheetItem item)
        {
            //nothing to do
        }
    }
}
