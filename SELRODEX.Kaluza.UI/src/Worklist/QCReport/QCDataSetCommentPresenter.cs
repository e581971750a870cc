/*
 * Holds an editable copy of a data set's QC settings, its LJ-plot visibility and comment, for the
 * comment dialog. The constructor copies the stored settings in, and the dialog edits the copies
 * through the properties. ApplyToDataSet runs a ModifyDataSetQCSettingsAction on the model and
 * updates the entry wrapper only if either value differs from what is stored.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Worklist.QCReport.Actions;
namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class QCDataSetCommentPresenter
    {
        private DataSet _DataSet;
        private AnalysisModel _Model;
        private QCReportEntryWrapper _EntryWrapper;

        /// <summary>
        /// Defaults kept when the data set or its QCDataSetSettings is null.
        /// </summary>
        private bool _IsShowInLJPlot = true;
        private string _Comment = string.Empty;

        public QCDataSetCommentPresenter(DataSet dataset, AnalysisModel model, QCReportEntryWrapper entrywrapper)
        {
            _DataSet = dataset;
            _Model = model;
            _EntryWrapper = entrywrapper;
            LoadFromDataSet();
        }

        #region Properties

        public string DataSetName
        {
            get 
            {
                string name = _DataSet.DisplayName;
                // Names over 40 characters are cut for the label: a 45-character name becomes its
                // first 40 characters plus "...", 43 in all; the tooltip keeps the full name.
                if (name.Length > 40)
                {
                    name = name.Substring(0, 40) + "...";
                }
                return name;
            }
        }

        public string DataSetToolTip
        {
            get { return _DataSet.DisplayName; }
        }

        public bool IsShowInLJPlot
        {
            get { return _IsShowInLJPlot; }
            set { _IsShowInLJPlot = value; }
        }

        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        #endregion

        #region Private Methods

        private void LoadFromDataSet()
        {
            if (_DataSet != null && _DataSet.QCDataSetSettings != null)
            {
                _IsShowInLJPlot = _DataSet.QCDataSetSettings.ShowInLJPlot;
                _Comment = _DataSet.QCDataSetSettings.Comment;
            }
        }

        #endregion

        #region Public Methods

        public void ApplyToDataSet()
        {
            bool hasChange = false;
            // Unlike LoadFromDataSet, this reads QCDataSetSettings with no null check, so the data
            // set and its settings must exist here.
            if (_DataSet.QCDataSetSettings.ShowInLJPlot != _IsShowInLJPlot)
            {
                hasChange = true;
            }
            // A null stored comment is compared without throwing.
            if (string.Equals(_DataSet.QCDataSetSettings.Comment, _Comment) == false)
            {
                hasChange = true;
            }
            if (hasChange)
            {
                // Both the wrapper flag and the model action receive the edited values; with no
                // change neither is touched.
                _EntryWrapper.ShowInLJPlot = _IsShowInLJPlot;
                _Model.Execute(new ModifyDataSetQCSettingsAction(_IsShowInLJPlot, _Comment));
            }
        }
        
        /// <summary>
        /// 当 ShowInLJPlot 为false，Comment必须不能为空
        /// </summary>
        /// <returns></returns>
        public bool CanHideDataSet()
        {
            // Only null or empty fails; a comment of spaces counts as present.
            if (string.IsNullOrEmpty(_Comment))
            {
                return false;    
            }
            return true;
        }

        #endregion
    }
}
