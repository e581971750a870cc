using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Abstract class for the SheetManager presenter.
    /// </summary>
    /// <remarks>
    /// This presenter is responsible for displaying a sheet from the currently 
    /// selected protocol.  The sheet can either be a normal sheet or the master 
    /// sheet, which shows elements which appear on all sheets.
    /// 
    /// The presenter also provides selection of sheets, sheet layouts, a sheet 
    /// tool selector, and a zoom control.
    /// 
    /// Usage: On entry get/set CurrentEntry. On exit set CurrentEntry to null.
    /// Call Update() to display the current sheet.
    /// </remarks>
    public abstract class BaseSheetManagerPresenter : BasePresenter
    {
        /// <summary>
        /// This hides the base Model with an AnalysisModel view. The cast throws if the base model
        /// is of another type.
        /// </summary>
        public new AnalysisModel Model => (AnalysisModel)base.Model;

        #region Overrides
        protected override void OnLinked(EventArgs e)
        {
            // Linking subscribes to zoom changes, and unlinking must remove the same handler. This
            // works because delegate equality compares the target and the method.
            ZoomControl.ZoomChanged += new EventHandler(ZoomChanged);
            base.OnLinked(e);
        }
        protected override void OnUnlinked(EventArgs e)
        {
            ZoomControl.ZoomChanged -= new EventHandler(ZoomChanged);
            if (_CurrentSheetPresenter != null)
            {
                // Unlinking disposes the sheet view and forgets the entry, so a later Update
                // starts from a fresh presenter.
                _CurrentSheetPresenter.View.Dispose();
                _CurrentSheetPresenter = null;
            }
            _CurrentEntry = null;

            base.OnUnlinked(e);
        }
        #endregion
        #region Controller

        private WorklistEntry _CurrentEntry;
        public abstract InteractionMode InteractionMode { get; }

        /// <summary>
        /// Enables or disables master sheet editing.
        /// </summary>
        public abstract bool EditingMasterPage { get; set; }

        /// <summary>
        /// Gets or sets the current sheet.  The current sheet cannot be the master sheet.
        /// </summary>
        public Model.Sheet CurrentSheetM
        {
            get
            {
                if (CurrentEntry == null)
                {
                    return null;
                }
                return CurrentEntry.Protocol.Sheets.SelectedSheet;
            }
            protected set
            {
                // Null, an unchanged value, or having no entry does nothing, which avoids a
                // spurious PerformChange.
                if (CurrentEntry == null || value == null || value == CurrentSheetM)
                {
                    return;
                }
                CurrentEntry.Protocol.Sheets.SelectedSheet = value;
                Model.PerformChange();
            }
        }
        /// <summary>
        /// Gets or sets selected sheet tool.
        /// </summary>
        public abstract SheetTool CurrentSheetTool { get; set; }
        /// <summary>
        /// Gets the current selected sheet presenter.
        /// </summary>
        public SheetBasePresenter CurrentSheetPresenter
        {
            get { return _CurrentSheetPresenter; }
        }
        private SheetBasePresenter _CurrentSheetPresenter;
        /// <summary>
        /// Gets or sets the currently selected entry.
        /// </summary>
        public WorklistEntry CurrentEntry
        {
            get { return _CurrentEntry; }
            protected set
            {
                // The hook runs before the field changes, so overrides still see the old entry in
                // _CurrentEntry.
                if (_CurrentEntry != value)
                {
                    OnEntryChanged();
                }
                _CurrentEntry = value;
            }
        }
        /// <summary>
        /// Notify the class that the selected entry has changed allows the derived class to act before the control manipulations.
        /// </summary>
        protected virtual void OnEntryChanged() { }
        /// <summary>
        /// Notify all sheet items of an on-going selection flushing.
        /// </summary>
        public void FlushSheetItems()
        {
            if (CurrentSheetPresenter != null)
            {
                CurrentSheetPresenter.FlushSheetItems();
            }
        }
        /// <summary>
        /// Gets the zoom control so that the parent presenter can link this presenter to the proper.
        /// control.
        /// </summary>
        public abstract ZoomControl ZoomControl { get; }

        private void ZoomChanged(object sender, EventArgs e)
        {
            // Zoom events with no sheet are ignored. The model is changed only when the value
            // really differs, which stops a feedback loop from SetZoom.
            if (CurrentSheetM == null)
            {
                return;
            }
            if (ZoomControl.ZoomValue != CurrentSheetM.Zoom)
            {
                CurrentSheetM.Zoom = ZoomControl.ZoomValue;
                // After a zoom the selected item is scrolled back into view.
                CurrentSheetPresenter.View.ItemPanel.BringSelectedIntoView = true;
                Model.PerformChange();
            }
        }

        private void SetZoom()
        {
            if (ZoomControl == null)
            {
                return;
            }
            var plotSheet = CurrentSheetM as PlotSheet;
            // Zoom is disabled while a chart on a plot sheet is maximised, and it shows 100 when
            // there is no sheet.
            ZoomControl.IsEnabled = CurrentSheetM != null && (plotSheet == null || plotSheet.MaximizedNode == null);
            ZoomControl.ZoomValue = CurrentSheetM != null ? CurrentSheetM.Zoom : 100;
        }

        private void UpdateSelectedSheet()
        {
            // The sheet presenter is rebuilt only when the selected sheet changes. The old view is
            // disposed first and the tool is reset to Selection.
            if (CurrentSheetPresenter == null || CurrentSheetPresenter.Sheet != CurrentSheetM)
            {
                if (CurrentSheetPresenter != null)
                {
                    CurrentSheetPresenter.View.Dispose();
                    _CurrentSheetPresenter = null;
                }
                // Reset Sheet Tool whenever this is changed
                if (CurrentSheetTool != SheetTool.Selection)
                {
                    CurrentSheetTool = SheetTool.Selection;
                }
                // This may return null, for example when there is no current sheet, so later uses
                // check for null.
                _CurrentSheetPresenter = SheetBasePresenter.CreateAndLinkSheet(CurrentSheetM, Model, this);
                if (_CurrentSheetPresenter != null)
                {
                    _CurrentSheetPresenter.View.SetSheetTool(CurrentSheetTool);
                }
            }
        }
        /// <summary>
        /// Update the UI to display the selected sheet.
        /// </summary>
        public virtual void Update()
        {
            // Order matters here: the sheet is chosen first, then zoom reads it, and only then is
            // the presenter refreshed.
            UpdateSelectedSheet();
            SetZoom();
            if (CurrentSheetPresenter != null)
            {
                CurrentSheetPresenter.Update();
            }
        }
        /// <summary>
        /// Manages notification when CurrentSheetTool changes.
        /// </summary>
        protected void CurrentSheetToolChanged(object sender, EventArgs e)
        {
            // Tool changes made before a sheet presenter exists are ignored, and
            // UpdateSelectedSheet applies the tool later.
            if (CurrentSheetPresenter == null)
            {
                return;
            }
            CurrentSheetPresenter.View.SetSheetTool(CurrentSheetTool);
            CurrentSheetPresenter.Update();
        }
        #endregion
    }
}
