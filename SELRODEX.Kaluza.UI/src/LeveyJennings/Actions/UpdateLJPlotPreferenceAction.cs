/*
 * Applies one set of Levey-Jennings plot preferences to every QC sheet item in a selection. The
 * constructor stores the colours, date range, range-follow flag, axis mode and statistics summary
 * unchanged. Execute resolves the selection's sheet items against the analysis model and skips any
 * item that is not a QCSheetItem. For each remaining item it creates a preference setting if the
 * item has none, then overwrites every preference property with the stored values, so all matching
 * items end up with the same settings.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;
using System;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
    /// <summary>
    /// represent the action to update the properties to QCSheetItem
    /// </summary>
    [Serializable]
    public class UpdateLJPlotPreferenceAction : BaseAction
    {

        #region Private fields
        private ColorPattern _ColorInAlarmBoundary;
        private ColorPattern _ColorAboveAlarmBoundary;
        private ColorPattern _ColorDataSetComment;
        private ColorPattern _MeanColor;
        private ColorPattern _BoundaryColor;
        private ColorPattern _QCLineColor;
        private DateTime _StartDate = new DateTime();
        private DateTime _EndDate = new DateTime();
        private bool _FollowByDataSetRange = false;
        private AxisDisplayMode axisLabelMode;
        /// <summary>
        /// The summary is excluded from serialization, unlike the colours, dates, flag and axis
        /// mode above.
        /// </summary>
        [NonSerialized]
        private StatisticsSummary _Summary;
        #endregion

        #region Overrides
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get { return Properties.Resources.LJ_ChangeLJPlotPreferenceActionDescription; }
        }

        /// <summary>
        /// Every argument is stored as given, with no check here on the colours or on the order of
        /// StartDate and EndDate.
        /// </summary>
        public UpdateLJPlotPreferenceAction(SheetItemSelection selection, ColorPattern ColorInAlarmBoundary, ColorPattern ColorAboveAlarmBoundary
                                             , ColorPattern ColorDataSetComment, ColorPattern MeanColor, ColorPattern BoundaryColor,
                                             ColorPattern QCLineColor, DateTime StartDate, DateTime EndDate, bool followByDataSetRange, AxisDisplayMode mode, StatisticsSummary summary)
            : base(selection)
        {
            _ColorInAlarmBoundary = ColorInAlarmBoundary;
            _ColorAboveAlarmBoundary = ColorAboveAlarmBoundary;
            _ColorDataSetComment = ColorDataSetComment;
            _MeanColor = MeanColor;
            _BoundaryColor = BoundaryColor;
            _QCLineColor = QCLineColor;
            _StartDate = StartDate;
            _EndDate = EndDate;
            _FollowByDataSetRange = followByDataSetRange;
            axisLabelMode = mode;
            _Summary = summary;
        }

        /// <summary>
        /// execution function
        /// </summary>
        /// <param name="model"></param>
        protected override void Execute(IModel model)
        {
            // The constructor takes a SheetItemSelection, and this cast recovers that type from
            // the base Selection.
            SheetItemSelection selection = Selection as SheetItemSelection;
            AnalysisModel amodel = model as AnalysisModel;
            foreach (SheetItem item in selection.GetSheetItems(amodel))
            {
                QCSheetItem qcItem = item as QCSheetItem;
                // Items of other sheet item types are left untouched.
                if (qcItem != null)
                {
                    // Creating the setting only when it is missing means an existing setting is
                    // updated in place rather than replaced, so the assignments below always have
                    // an object to write to.
                    if (qcItem.QCSettings.PerferenceSetting == null)
                    {
                        qcItem.QCSettings.PerferenceSetting = new LJPlotPreferenceSetting();
                    }
                    qcItem.QCSettings.PerferenceSetting.ColorAboveAlarmBoundary = _ColorAboveAlarmBoundary;
                    qcItem.QCSettings.PerferenceSetting.DataSetCommentColor = _ColorDataSetComment;
                    qcItem.QCSettings.PerferenceSetting.ColorInAlarmBoundary = _ColorInAlarmBoundary;
                    qcItem.QCSettings.PerferenceSetting.MeanColor = _MeanColor;
                    qcItem.QCSettings.PerferenceSetting.BoundaryColor = _BoundaryColor;
                    qcItem.QCSettings.PerferenceSetting.QCLineColor = _QCLineColor;
                    // The two stored dates are combined into a new TimeInterval for each item.
                    qcItem.QCSettings.PerferenceSetting.FilterTime = new TimeInterval(_StartDate, _EndDate);
                    qcItem.QCSettings.PerferenceSetting.FollowByDataSetRange = _FollowByDataSetRange;
                    qcItem.QCSettings.PerferenceSetting.AxisDisplayMode = axisLabelMode;
                    qcItem.QCSettings.PerferenceSetting.StatSummary = _Summary;
                }
            }
        }
        #endregion
    }
}
