/*
 * Backs the sheet options page with three title settings: removing dataset titles, keeping
 * report-sheet titles unwrapped, and removing QC plot titles. The constructor copies the user
 * settings into fields, the setters change only the fields and raise OnChanged on a real change,
 * and Apply writes the fields back to the user settings. RestoreDefaults loads the default
 * settings through the setters, so they reach the user settings only when Apply runs.
 */
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class SheetOptionsPagePresenter : BaseOptionsPagePresenter
    {
        private bool _removeDataSetTitle;
        private bool _IsReportTitleNoWrapped;
        private bool _removeQCPlotTitle;

        public SheetOptionsPagePresenter()
        {
            _removeDataSetTitle = Settings.Default.User_Options_RemoveDatasetTitle;
            _IsReportTitleNoWrapped = Settings.Default.User_Options_Title_NoWrap_In_ReportSheet;
            _removeQCPlotTitle = Settings.Default.User_Options_RemoveQCPlotTitle;
       }

        public override string CategoryName
        {
            get { return Properties.Resources.Common_Options_Plot; }
        }


        /// <summary>
        /// Copies all three values to the user settings; within this class it is the only place
        /// that changes them.
        /// </summary>
        public override void Apply()
        {
            Settings.Default.User_Options_RemoveDatasetTitle = RemoveDataSetTitle;
            Settings.Default.User_Options_Title_NoWrap_In_ReportSheet = IsReportTitleNoWrapped;
            Settings.Default.User_Options_RemoveQCPlotTitle = RemoveQCPlotTitle;
        }

        public override void RestoreDefaults()
        {
            RemoveDataSetTitle = Settings.Default.Default_Options_RemoveDatasetTitle;
            IsReportTitleNoWrapped = Settings.Default.Default_Options_Title_NoWrap_In_ReportSheet;
            RemoveQCPlotTitle = Settings.Default.Default_Options_RemoveQCPlotTitle;
        }

        /// <summary>
        /// Like the two setters below, this raises OnChanged only when the value actually changes,
        /// so restoring an equal default raises nothing.
        /// </summary>
        public bool IsReportTitleNoWrapped
        {
            get { return _IsReportTitleNoWrapped; }
            set
            {
                if (_IsReportTitleNoWrapped != value)
                {
                    _IsReportTitleNoWrapped = value;
                    OnChanged();
                }
            }
        }
        
        public bool RemoveDataSetTitle
        {
            get { return _removeDataSetTitle; }
            set
            {
                if (_removeDataSetTitle != value)
                {
                    _removeDataSetTitle = value;
                    OnChanged();
                }
            }
        }

        public bool RemoveQCPlotTitle
        {
            get { return _removeQCPlotTitle; }
            set
            {
                if (_removeQCPlotTitle != value)
                {
                    _removeQCPlotTitle = value;
                    OnChanged();
                }
            }
        }
    }
}
