/*
 * Presents a sheet that shows two report sheets side by side and hands most work to whichever
 * child report presenter is active. The view fills ReportSheetPresenters as it links each panel.
 * The compared sheet's ActiveSheetIndex then picks the child that View, the explicit conversion
 * and AddItem use.
 */
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows.Documents;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.Tools;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class ComparedSheetPresenter : SheetBasePresenter
    {
        #region Private Fields
        private ComparedSheet _ComparedSheet;
        #endregion
        #region Public Properties
        #region Public Fields

        /// <summary>
        /// Slot 0 is the left panel and slot 1 the right; each stays null until the view links a
        /// report sheet into it.
        /// </summary>
        public ReportSheetPresenter[] ReportSheetPresenters = new ReportSheetPresenter[2];

        #endregion
        #endregion
        #region Public Constructors

        public ComparedSheetPresenter(ComparedSheet sheet, BaseSheetManagerPresenter host)
            : base(sheet, host)
        {
            _ComparedSheet = sheet;
        }

        #endregion
        #region Methods
        #region Public Methods

        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// This hides the base View only for callers that hold a ComparedSheetPresenter reference.
        /// It returns the active child's view once that child is linked, and the compared view
        /// itself before then.
        /// </summary>
        public new SheetBaseView View
        {
            get
            {
               ReportSheetPresenter p = GetActiveReportSheetPresenter();
               if(p != null && p.IsMVPLinked)
                return p.View;

               return base.View;
             }
        }

        private ReportSheetPresenter GetActiveReportSheetPresenter()
        {
            // ActiveSheetIndex must be 0 or 1, or the array access throws; the slot it picks may
            // still be null.
            return ReportSheetPresenters[_ComparedSheet.ActiveSheetIndex];
        }
        #region Conversion Operators

        public static explicit operator ReportSheetPresenter(ComparedSheetPresenter presenter)
        {
            return presenter.GetActiveReportSheetPresenter();
        }
        #endregion
        public new Model.Sheet Sheet
        {
            get { return _ComparedSheet; }
        }
        public override Adorner CreateSelectionAdorner(BaseSheetItemView itemView)
        {
            return new ReportSheetSelectionAdorner(itemView, View);
        }

        protected override void UpdateOverride()
        {
            foreach (ReportSheetPresenter p in ReportSheetPresenters)
            {
                if (p != null && p.IsMVPLinked)
                {
                    // Every linked child takes the compared sheet's zoom, so one zoom setting
                    // scales both panels.
                    p.Sheet.Zoom = Sheet.Zoom;
                    p.Update();
                }
            }
        }
        internal override void AddItem(SheetItemType type, MousePosition position)
        {
            // Until a child is linked, View is this presenter's own view, so the request is
            // dropped instead of calling itself.
            if (View.Presenter != this)
                View.Presenter.AddItem(type, position);
        }

        #endregion

    }
}
