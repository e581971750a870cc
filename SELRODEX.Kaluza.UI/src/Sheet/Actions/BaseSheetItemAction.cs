/*
 * Base class for actions that handle each item of a sheet item selection through
 * ISheetItemVisitor. Execute stores the model as ExecutionModel, has the selection visit every
 * item with this action as the visitor, and clears the model in a finally block so it never
 * outlives the call. Subclasses must implement a Visit for every item type except
 * CellCyclePlotSheetItem, whose Visit does nothing by default.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public abstract class BaseSheetItemAction : BaseAction, ISheetItemVisitor
    {
        private SheetItemSelection _Selection;
        /// <summary>
        /// Not serialized. It is null outside Execute or when the model is not an AnalysisModel, so
        /// ExecutionModel is only meaningful inside Visit calls.
        /// </summary>
        [NonSerialized]
        private AnalysisModel _ExecutionModel;

        public SheetItemSelection Selection
        {
            get { return _Selection; }
        }

        protected AnalysisModel ExecutionModel
        {
            get { return _ExecutionModel; }
        }

        protected BaseSheetItemAction(SheetItemSelection selection)
            : base(selection)
        {
            _Selection = selection;
        }

        protected override void Execute(IModel model)
        {
            _ExecutionModel = model as AnalysisModel;
            try
            {
                Selection.VisitAll(model, this);
            }
            finally
            {
                _ExecutionModel = null;
            }
        }

        #region ISheetItemVisitor Members

        public abstract void Visit(CorrelationSheetItem item);
        public abstract void Visit(DateTimeSheetItem item);
        public abstract void Visit(HistogramPlotSheetItem item);
        public abstract void Visit(ImageSheetItem item);
        public abstract void Visit(InformationSheetItem item);
        public abstract void Visit(InformationExSheetItem item);
        public abstract void Visit(OverlaySheetItem item);
        public abstract void Visit(PageNumberSheetItem item);
        public abstract void Visit(RadarPlotSheetItem item);
        public abstract void Visit(ScatterPlotSheetItem item);
        public abstract void Visit(StatisticsSheetItem item);
        public abstract void Visit(TextSheetItem item);
        public abstract void Visit(TreePlotSheetItem item);
        public abstract void Visit(CytoSettingsSheetItem item);
        public abstract void Visit(QCSheetItem item);

        public virtual void Visit(CellCyclePlotSheetItem item)
        { }

        #endregion
    }
}
