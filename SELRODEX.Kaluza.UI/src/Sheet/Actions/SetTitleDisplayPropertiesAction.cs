/*
 * Changes title settings on the selected sheet items, where each nullable setting left null keeps
 * the item's current value. The custom title is written to every selected item when given. The
 * four flags apply only to transformation plot items.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetTitleDisplayPropertiesAction : BaseAction
    {
        /// <summary>
        /// A null title keeps each item's Title; every other field uses the same
        /// null-means-unchanged rule.
        /// </summary>
        private string _CustomTitle;
        private bool? _UseCustomTitle;
        private bool? _ShowName;
        private bool? _ShowScale;
        private bool? _ShowDescription;

        public SetTitleDisplayPropertiesAction(SheetItemSelection selection, bool? useCustomTitle, bool? showName, bool? showScale, bool? showDescription, string customTitle) : base(selection)
        {
            _CustomTitle = customTitle;
            _UseCustomTitle = useCustomTitle;
            _ShowName = showName;
            _ShowScale = showScale;
            _ShowDescription = showDescription;

        }

        /// <summary>
        /// Custom-title-only form: it turns UseCustomTitle on and leaves the name, scale and
        /// description flags unchanged.
        /// </summary>
        public SetTitleDisplayPropertiesAction(SheetItemSelection selection, string customTitle) : this(selection, true, null, null, null, customTitle)
        { }

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetTitleDisplayPropertiesActionDescription; }
        }

        /// <summary>
        /// Hides the base property with a hard cast, which throws if the action was built with
        /// another selection type.
        /// </summary>
        public SheetItemSelection Selection { get { return (SheetItemSelection)base.Selection; } }

        protected override void Execute(IModel model)
        {
            foreach (var item in Selection.GetSheetItems(model as Model.AnalysisModel))
            {
                item.Title = _CustomTitle ?? item.Title;
                // Only transformation plots carry the four title flags; other item types just get
                // the Title.
                var transformationPlotItem = item as Model.TransformationPlotSheetItem;
                if (transformationPlotItem != null)
                {
                    transformationPlotItem.UseCustomTitle = _UseCustomTitle ?? transformationPlotItem.UseCustomTitle;
                    transformationPlotItem.ShowTransformationNameInTitle = _ShowName ?? transformationPlotItem.ShowTransformationNameInTitle;
                    transformationPlotItem.ShowTransformationDescriptionInTitle = _ShowDescription ?? transformationPlotItem.ShowTransformationDescriptionInTitle;
                    transformationPlotItem.ShowTransformationScaleInTitle = _ShowScale ?? transformationPlotItem.ShowTransformationScaleInTitle;
                }
            }
        }
    }
}
