/*
 * Sheet-item actions set the plot image resolution and the radar plot animation rate, axis
 * animation and zoom, each applied at execution to the items its SheetItemSelection resolves to in
 * the analysis model. SetPlotResolutionAction works through per-item-type Visit overloads. The
 * radar actions loop over the selected items and act only on RadarPlotSheetItem instances,
 * skipping the rest. The animation-rate and zoom actions can coalesce with another action of the
 * same type on the same selection unless that action is flagged as starting a new interaction.
 */
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System.Linq;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;

    [Serializable]
    public class SetPlotResolutionAction : BaseSheetItemAction
    {
        #region Variables

        /// <summary>
        /// The image size is applied only to radar plots, scatter plots and overlays showing image
        /// graphics; every other Visit overload leaves its item unchanged.
        /// </summary>
        private readonly ImageSize _Size;

        #endregion Variables

        public SetPlotResolutionAction(SheetItemSelection selection, ImageSize size) : base(selection)
        {
            _Size = size;
        }

        public override string Description => UI.Properties.Resources.Sheet_SetPlotResolutionActionDescription;

        public override void Visit(RadarPlotSheetItem item)
        {
            item.ImageSize = _Size;
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            item.ImageSize = _Size;
        }

        public override void Visit(CorrelationSheetItem item)
        {
        }

        public override void Visit(DateTimeSheetItem item)
        {
        }

        public override void Visit(CytoSettingsSheetItem item)
        {
        }

        public override void Visit(HistogramPlotSheetItem item)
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

        /// <summary>
        /// Overlays drawing any other graphic type keep their current ImageSize.
        /// </summary>
        public override void Visit(OverlaySheetItem item)
        {
            // Only available when displaying Images.
            if (item.OverlayGraphicType is OverlayGraphicType.OverlayImage or OverlayGraphicType.SingleParameterImage)
            {
                item.ImageSize = _Size;
            }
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

        public override void Visit(TreePlotSheetItem item)
        {
        }
    }

    [Serializable]
    public class SetRadarPlotAnimationRateAction : BaseAction
    {
        #region Variables
        private readonly double _AnimationRate;
        /// <summary>
        /// Coalesce of another animation-rate action returns false for an action whose flag is
        /// true, so that action is never merged into it.
        /// </summary>
        private readonly bool _StartsNewInteraction;
        #endregion Variables

        #region Construction
        public SetRadarPlotAnimationRateAction(SheetItemSelection selection, double animationRate, bool startsNewInteraction) : base(selection)
        {
            _AnimationRate = animationRate;
            _StartsNewInteraction = startsNewInteraction;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_SetRadarPlotAnimationRateActionDescription;

        public new SheetItemSelection Selection => (SheetItemSelection)base.Selection;

        /// <summary>
        /// Returns true only for a SetRadarPlotAnimationRateAction on the same selection whose
        /// StartsNewInteraction flag is false. A different type, a set flag or a different
        /// selection each return false.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            return action is SetRadarPlotAnimationRateAction asAction && 
                   !asAction._StartsNewInteraction && 
                   Selection.IsSameSelection(asAction.Selection);
        }

        #endregion Public Properties/Methods

        #region Protected Properties/Methods

        protected override void Execute(IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            foreach (var item in Selection.GetSheetItems(analysisModel))
            {
                // Non-radar items in the selection are skipped silently.
                if (item is RadarPlotSheetItem asRadar)
                {
                    asRadar.AnimationRate = _AnimationRate;
                }
            }
        }

        #endregion Protected Properties/Methods
    }

    [Serializable]
    public class SetRadarPlotAxisAnimationAction : BaseAction
    {
        #region Variables
        /// <summary>
        /// The axis is remembered by measurement name and scale rather than by reference, and is
        /// looked up again on each plot at execution.
        /// </summary>
        private readonly string MeasurementName;
        private readonly bool Animate;
        private readonly Scale Scale;
        #endregion Variables

        #region Construction
        public SetRadarPlotAxisAnimationAction(SheetItemSelection selection, AxisSettings axis, bool animate) : base(selection)
        {
            // Both the axis and its measurement are required because the measurement name is read
            // immediately below.
            if (axis == null || axis.Measurement == null)
            {
                throw new InvalidOperationException("Must specify axis");
            }

            MeasurementName = axis.Measurement.Name;
            Scale = axis.Scale;
            Animate = animate;
        }

        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_SetRadarPlotAxisAnimationActionDescription;

        public new SheetItemSelection Selection => (SheetItemSelection)base.Selection;

        #endregion Public Properties/Methods

        #region Protected Properties/Methods

        protected override void Execute(IModel model)
        {
            var analysisModel = (AnalysisModel)model;
            foreach (var item in Selection.GetSheetItems(analysisModel))
            {
                if (item is RadarPlotSheetItem radarPlot)
                {
                    // Turning animation on is refused for any radar plot that has visible gates;
                    // turning it off is allowed in every case.
                    if (Animate && radarPlot.VisibleGates.Count > 0)
                    {
                        throw new KaluzaException(SheetMessages.RadarGateAnimationError);
                    }

                    var axes = radarPlot.Axes;
                    // A match needs both the measurement name, compared with
                    // Measurement.NameComparer, and an equal scale. The first match wins, and a
                    // plot with no matching axis is left unchanged.
                    var axis = axes.FirstOrDefault(a => Measurement.NameComparer.Equals(a.Measurement.Name, MeasurementName) && a.Scale == Scale);

                    if (axis != null)
                    {
                        axis.IsAnimating = Animate;
                    }
                }
            }
        }

        #endregion Protected Properties/Methods
    }

    [Serializable]
    public class SetRadarPlotZoomAction : BaseAction
    {
        #region Variables
        private readonly bool StartsNewInteraction;
        private readonly double Zoom;
        #endregion Variables

        public new SheetItemSelection Selection => (SheetItemSelection)base.Selection;

        #region Construction
        public SetRadarPlotZoomAction(SheetItemSelection selection, bool newInteraction, double zoom)
            : base(selection)
        {
            StartsNewInteraction = newInteraction;
            Zoom = zoom;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_SetRadarPlotZoomActionDescription;

        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        protected override void Execute(IModel model)
        {
            var analysisModel = model as AnalysisModel;
            foreach (var item in Selection.GetSheetItems(analysisModel))
            {
                if (item is RadarPlotSheetItem radarPlot)
                {
                    radarPlot.Zoom = Zoom;
                    // Every visible gate receives the same zoom value as the plot itself.
                    foreach (var gate in radarPlot.VisibleGates)
                    {
                        gate.Zoom = Zoom;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same merge rule as the animation-rate action: same type, same selection, and
        /// the other action is not flagged as starting a new interaction.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            return action is SetRadarPlotZoomAction asAction &&
                   !asAction.StartsNewInteraction &&
                   Selection.IsSameSelection(asAction.Selection);
        }

        #endregion Protected Properties/Methods
    }
}
