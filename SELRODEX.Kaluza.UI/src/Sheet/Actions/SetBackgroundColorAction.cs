using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Sets the color of various drawings
    /// </summary>
    [Serializable]
    public class SetBackgroundColorAction : BaseAction, ISheetItemVisitor
    {
        /// <summary>
        /// The same pattern is applied to every text-bearing item and annotation in the selection.
        /// </summary>
        private ColorPattern BackgroundColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetBackgroundColorAction"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="backgroundColor">The background color.</param>
        public SetBackgroundColorAction(ISelection selection, ColorPattern backgroundColor, bool newInteraction)
            : base(selection)
        {
            _NewInteraction = newInteraction;
            BackgroundColor = backgroundColor;
        }
        /// <summary>
        /// Gets a description of the action.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get { return Properties.Resources.Sheet_SetBackgroundColorActionDescription; }
        }

        /// <summary>
        /// When set, this action opens a new undo step instead of being merged into the one before
        /// it.
        /// </summary>
        private bool _NewInteraction;

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public SheetItemSelection SheetItemSelection
        {
            get { return Selection as SheetItemSelection; }
        }

        public AnnotationSelection AnnotationSelection
        {
            get { return Selection as AnnotationSelection; }
        }
        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;
            if (analysisModel == null)
            {
                // Anything other than an AnalysisModel is rejected here, including a model that is
                // not null.
                throw new ArgumentNullException("model");
            }

            if (SheetItemSelection != null)
            {
                foreach (SheetItem sheetItem in SheetItemSelection.GetSheetItems(analysisModel))
                {
                    sheetItem.Accept(this);
                }
            }
            else if (AnnotationSelection != null)
            {
                // Annotations are used only when the selection holds no sheet items.
                foreach (var annotation in AnnotationSelection.GetAnnotations(model))
                {
                    annotation.TextFormat.BackgroundColor = BackgroundColor;
                }
            }
        }

        /// <summary>
        /// Coalesces the specified action into this one.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        public override Boolean Coalesce(IAction action)
        {
            SetBackgroundColorAction other = action as SetBackgroundColorAction;
            // A later change on the same selection is merged into this one unless it begins a new
            // interaction, so a drag while picking a color becomes one undo step.
            if (other == null || other._NewInteraction || !Selection.IsSameSelection(other.Selection))
            {
                return false;
            }
            return true;
        }

        #region ISheetItemVisitor Members
        /// <summary>
        /// Only date-time, text and page-number items carry a text background; the other item kinds
        /// are left unchanged.
        /// </summary>
        public void Visit(DateTimeSheetItem item)
        {
            item.TextFormat.BackgroundColor = BackgroundColor;
        }

        public void Visit(TextSheetItem item)
        {
            
            item.TextFormat.BackgroundColor = BackgroundColor;
        }

        public void Visit(PageNumberSheetItem item)
        {
            
            item.TextFormat.BackgroundColor = BackgroundColor;
        }
        public void Visit(TreePlotSheetItem item)
        {
            // only defined for sheet items
        }

        public void Visit(HistogramPlotSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CellCyclePlotSheetItem item)
        {
            // only defined for sheet items
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(OverlaySheetItem item)
        {
            // only defined for sheet items
        }

        public void Visit(RadarPlotSheetItem item)
        {
            // only defined for sheet items
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            // only defined for sheet items
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(ImageSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(QCSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(InformationSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(InformationExSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(StatisticsSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CorrelationSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CytoSettingsSheetItem item)
        {

        }
        #endregion
    }
}
