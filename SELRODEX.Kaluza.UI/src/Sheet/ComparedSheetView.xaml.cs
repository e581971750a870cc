/*
 * Hosts two report sheet views, left and right, inside one compared sheet view and keeps one of
 * them active. On linking, it finds the report sheets whose IDs the compared sheet stores, links
 * each into its panel with a new ReportSheetPresenter, and registers that presenter with the
 * ComparedSheetPresenter. The active index is kept in both this view and the model. It decides
 * which border is drawn and which child's tool, item panel and presenter receive forwarded calls.
 * A combo box per panel lets the user swap in another report sheet by name. On unlinking, each
 * child's zoom is restored from the value saved at link time.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Tools;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for ComparedSheetView.xaml
    /// </summary>
    public partial class ComparedSheetView 
    {
        #region Public Fields

        /// <summary>
        /// Each child sheet's own zoom, saved when it is linked. The presenter overwrites child
        /// zooms with the compared zoom, so this value is written back on unlink; 50 is only the
        /// value before any link.
        /// </summary>
        public int[] OriginalViewsZoom = new int[]{50,50};

        #endregion

        #region Private Fields

        /// <summary>
        /// Maps combo box text to report sheets. The placeholder entry maps to null, and selecting
        /// it (index 0) is ignored.
        /// </summary>
        Dictionary<string, Model.ReportSheet> _ReportSheetMDictionary = new Dictionary<string, Model.ReportSheet>();

        #endregion
        #region Static Fields

        private static Thickness ActiveThickness = new Thickness(1);
        private static Thickness InactiveThickness = new Thickness(0);

        #endregion

        #region Private Fields

        private ReportSheetView[] _ReportSheetViews;
        private int _CurrentActiveViewIndex;
        private TextBlock[] _ComparedViewsName;
        private Border[] _ComparedPanelBorders;

        #endregion

        #region Public Constructors

        public ComparedSheetView()
        {
            InitializeComponent();
            // All three arrays use the same order, 0 for left and 1 for right. SetActiveView's
            // (index + 1) % 2 relies on there being exactly two entries.
            _ReportSheetViews = new ReportSheetView[]{_ReportSheetViewLeft, _ReportSheetViewRight};
            _ComparedPanelBorders = new Border[]{_LeftPanelBorder, _RightPanelBorder};
            _ComparedViewsName = new TextBlock[] { _LeftSheetName, _RightSheetName };
            _CurrentActiveViewIndex = 0;
        }

        #endregion
        #region Private Methods

        private void FillSheetSelectionCombox()
        {
            _ReportSheetMDictionary.Clear();
            SELRODEX.Kaluza.Model.SheetList sheetList = Presenter.WorklistEntry.Protocol.Sheets;
            // Dictionary.Add throws on a duplicate key, so two report sheets with the same name,
            // or one named like the placeholder, make this call fail.
            _ReportSheetMDictionary.Add("---Select Report Sheet---", null);
            
            foreach(SELRODEX.Kaluza.Model.Sheet sh in sheetList)
            {
                if(sh is SELRODEX.Kaluza.Model.ReportSheet)
                {
                    SELRODEX.Kaluza.Model.ReportSheet s = sh as SELRODEX.Kaluza.Model.ReportSheet;
                    _ReportSheetMDictionary.Add(sh.Name, s);
                }
            }
        }

        #endregion
        public new SELRODEX.Kaluza.UI.Sheet.Tools.BaseSheetTool Tool
        {
            get
            {
                // Reads go to the active child's tool, while writes go to this view's own base
                // tool.
                return _ReportSheetViews[_CurrentActiveViewIndex].Tool;
            }
            set
            {
                base.Tool = value;
            }
        }

        #region Private Methods

        private void LinkViews()
        {
            foreach (var comparedViewName in _ComparedViewsName)
            {
                // The names are cleared first because they double as 'panel linked' flags for the
                // early break below.
                comparedViewName.Text = string.Empty;
            }

            var sheets = Presenter.WorklistEntry.Protocol.Sheets;
            var comparedSheet = (Presenter.Sheet as SELRODEX.Kaluza.Model.ComparedSheet);
            // After the loop this holds the panel of the last matching sheet in protocol order.
            // For example, if the right sheet comes later in the list, the right panel becomes
            // active.
            var activeIndex = -1;
            foreach (SELRODEX.Kaluza.Model.Sheet sh in sheets)
            {
                if(sh is SELRODEX.Kaluza.Model.ReportSheet)
                {
                    SELRODEX.Kaluza.Model.ReportSheet s = sh as SELRODEX.Kaluza.Model.ReportSheet;
                    
                    if (s.ID == comparedSheet.LeftSheetId)
                    {
                        LinkView(0, s);
                        activeIndex = 0;
                    }
                    else if (s.ID == comparedSheet.RightSheetId)
                    {
                        LinkView(1, s);
                        activeIndex = 1;
                    }
                    
                    // Once both panels show a name, both IDs have been found and the rest of the
                    // sheet list is skipped.
                    if (!string.IsNullOrEmpty(_ComparedViewsName[0].Text) &&
                        !string.IsNullOrEmpty(_ComparedViewsName[1].Text))
                    {
                        break;
                    }
                }
            }

            // If neither ID matched any sheet, the stored ActiveSheetIndex and the borders stay as
            // they were.
            if (activeIndex != -1)
            {
                comparedSheet.ActiveSheetIndex = activeIndex;
                SetActiveView(comparedSheet.ActiveSheetIndex);
            }

            FillSheetSelectionCombox();
        }

        #endregion
        /// <summary>
        /// Child report views call this when clicked. A view that is not one of the two panels is
        /// ignored.
        /// </summary>
        public void OnChildViewMouseDown(ReportSheetView view)
        {
            for (var i = 0; i < _ReportSheetViews.Length; i++)
            {
                if (_ReportSheetViews[i] == view)
                {
                    SetActiveView(i);
                    return;
                }
            }
        }

        private void LinkView(int index, SELRODEX.Kaluza.Model.ReportSheet reportSheet)
        {
            var comparedSheet = (Presenter.Sheet as SELRODEX.Kaluza.Model.ComparedSheet);
            // The model keeps both the sheet object and its ID for the panel, so later LinkViews
            // calls can find it again by ID.
            comparedSheet.ReportSheets[index] = reportSheet;
            _ReportSheetViews[index].ParentSheetView = this;
            _ReportSheetViews[index].SetSheetTool(SheetTool.Selection);
            if (index == 0)
            {
                comparedSheet.LeftSheetId = reportSheet.ID;
            }
            else
            {
                comparedSheet.RightSheetId = reportSheet.ID;
            }
            // Each link builds a fresh presenter on the same sheet host. It is updated once so its
            // scale factor follows the child's zoom before the view is attached.
            SheetBasePresenter presenter = new ReportSheetPresenter(reportSheet, Presenter.SheetHost);
            presenter.Update();
            Factory.Link(Presenter.Model, _ReportSheetViews[index], presenter);
            var comparedSheetPresenter = (Presenter as ComparedSheetPresenter);
            // The presenter is read back from the view after Factory.Link, so the compared
            // presenter stores whatever presenter the child view holds.
            comparedSheetPresenter.ReportSheetPresenters[index] = _ReportSheetViews[index].Presenter;
            // Presenter.Update does not change the child's zoom, so this records the child's own
            // zoom before the compared presenter overwrites it.
            OriginalViewsZoom[index] = presenter.Sheet.Zoom;
            _ComparedViewsName[index].Text = presenter.Sheet.Name;
        }

        private void SetActiveView(int index)
        {
            _CurrentActiveViewIndex = index;
            var comparedSheet = (Presenter.Sheet as SELRODEX.Kaluza.Model.ComparedSheet);
            comparedSheet.ActiveSheetIndex = _CurrentActiveViewIndex;
            _ComparedPanelBorders[index].BorderThickness = ActiveThickness;
            // With two panels, index 0 clears border 1 and index 1 clears border 0.
            _ComparedPanelBorders[(index + 1)%2].BorderThickness = InactiveThickness;
            var comparedSheetPresenter = (Presenter as ComparedSheetPresenter);
            // Calls CopyLinkTo on the newly active child's sheet, passing the compared sheet
            // model.
            _ReportSheetViews[index].Presenter.Sheet.CopyLinkTo(comparedSheetPresenter.Sheet);
        }
        private void OnReportSheetSelChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox.SelectedIndex == 0)
                return;
            var sheetName = comboBox.SelectedValue.ToString();
            // Each combo box's Tag holds its panel index as text ("0" or "1"), and int.Parse
            // throws if it holds anything else.
            var index = int.Parse((sender as ComboBox).Tag.ToString());
            if (_ReportSheetMDictionary.ContainsKey(sheetName))
            {
                LinkView(index, _ReportSheetMDictionary[sheetName]);
                SetActiveView(index);
            }
        }
        #region Protected Methods

        protected override void OnLinked(EventArgs e)
        {
            LinkViews();
        }

        protected override void OnUnlinked(EventArgs e)
        {
            _ReportSheetMDictionary.Clear();
            for (int i = 0; i < _ReportSheetViews.Count(); i++)
            {
                if (_ReportSheetViews[i] != null && _ReportSheetViews[i].IsMVPLinked)
                {
                    // The zoom is restored before unlinking, while Presenter is still reachable,
                    // so the child sheet keeps its own zoom and not the compared one.
                    _ReportSheetViews[i].Presenter.Sheet.Zoom = OriginalViewsZoom[i];
                    Factory.Unlink(_ReportSheetViews[i], _ReportSheetViews[i].Presenter);
                    _ReportSheetViews[i].ParentSheetView = null;
                }
            }        
        }

        protected override void UpdateOverride()
        {
            foreach (var rsview in _ReportSheetViews)
            {
                // Invalidating and then calling UpdateLayout makes both panels re-measure right
                // away, not on the next layout pass.
                rsview.ItemPanel.InvalidateMeasure();
                rsview.ItemPanel.UpdateLayout();
            }
        }

        #endregion
        #region Methods

        #region Public Methods

        public override void SetSheetTool(SheetTool value)
        {
            // Only the active panel gets the new tool; the inactive one keeps its current tool.
            _ReportSheetViews[_CurrentActiveViewIndex].SetSheetTool(value);
        }

        #endregion

        #endregion
        #region Properties
        public override SheetItemPanel ItemPanel
        {
            get
            {
                // Base members such as SheetBasePresenter.Invalidate reach this override, so they
                // affect only the active child's panel.
                return _ReportSheetViews[_CurrentActiveViewIndex].ItemPanel;
            }
        }
        #endregion




    }
}
