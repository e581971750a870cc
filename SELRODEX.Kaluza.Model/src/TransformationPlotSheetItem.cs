/*
 * Abstract base for plot sheet items that define gates. Subclasses supply the title display flags,
 * the list of visible gates, event display settings, typed equality, and conversion of whole
 * points between logical and world coordinates. The constructor only passes the owning node on to
 * PlotSheetItem.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    /// <summary>
    /// Provides the ability to define gates.
    /// </summary>
    public abstract class TransformationPlotSheetItem : PlotSheetItem, IDefinesGates, IEquatable<TransformationPlotSheetItem>
    {
        public abstract bool ShowTransformationDescriptionInTitle { get; set; }

        public abstract bool ShowTransformationNameInTitle { get; set; }

        public abstract bool ShowTransformationScaleInTitle { get; set; }

        public abstract IPlotGateList VisibleGates { get; }

        public abstract bool UseCustomTitle { get; set; }

        public abstract DisplayEventInfo DisplayEventInfo { get; set; }

        public abstract bool Equals(TransformationPlotSheetItem other);

        public abstract PointM LogicalToWorld(PointM logicalPoint);

        /// <summary>
        /// Converts in the opposite direction to LogicalToWorld.
        /// </summary>
        public abstract PointM WorldToLogical(PointM worldPoint);

        protected TransformationPlotSheetItem(SheetItemNode owner)
            : base(owner)
        { }
    }
}
