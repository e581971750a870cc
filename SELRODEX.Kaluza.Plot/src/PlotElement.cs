/*
 * Provides the base for items drawn in a plot layer, plus an abstract gate element with a movable,
 * clipped text label. Each state setter raises OnChanged only when the value actually changes. A
 * gate's label is laid out in logical coordinates: it is placed at LabelOrigin plus the user
 * offsets, sized from the formatted text plus margins, and clamped into label bounds. It is then
 * converted to display coordinates and snapped to whole pixels for drawing. Dragging the label
 * handle changes the offsets, and hit testing uses the same display rectangle with the layer's
 * click slop.
 */
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents the base class for all elements that can be drawn in a
    /// <see cref="PlotLayer"/>.
    /// </summary>
    public abstract class PlotElement : PlotItem
    {
        private bool _Highlight;

        private bool _Rollover;

        private bool _IsTracking;

        #region Construction
        /// <summary>
        /// Construction fails on a null layer, and the layer can never change afterwards because
        /// its setter is private.
        /// </summary>
        internal PlotElement(PlotLayer layer)
        {
            if (layer == null)
            {
                throw new System.ArgumentNullException("layer");
            }
            this.Layer = layer;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the layer for this item.
        /// </summary>
        /// <value>The layer.</value>
        public PlotLayer Layer
        {
            get;
            private set;
        }

        /// <summary>
        /// Setting the current value returns early, so OnChanged fires only on a real change;
        /// Highlight, Rollover and the gate's label properties follow the same pattern.
        /// </summary>
        public bool IsTracking
        {
            get { return _IsTracking; }
            set
            {
                if (_IsTracking == value)
                {
                    return;
                }
                _IsTracking = value;
                OnChanged();
            }
        }

        public object Tag
        {
            get; set;
        }

        /// <summary>
        /// By default an element reports no errors; subclasses that can fail override both members
        /// together.
        /// </summary>
        public virtual bool HasErrors
        {
            get { return false; }
        }

        public virtual IEnumerable<KaluzaException> Errors
        {
            get { return PlotErrorContainer.Empty; }
        }

        public virtual bool Highlight
        {
            get
            {
                return _Highlight;
            }
            set
            {
                if (_Highlight == value)
                {
                    return;
                }
                _Highlight = value;
                OnChanged();
            }
        }

        internal virtual bool Rollover
        {
            get
            {
                return _Rollover;
            }
            set
            {
                if (_Rollover == value)
                {
                    return;
                }
                _Rollover = value;
                OnChanged();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Tests if the a point clicks this element.
        /// </summary>
        /// <param name="displayPoint">The display point.</param>
        /// <returns>The <see cref="PlotElementHandle"/> where the point intersects this item; <value>null</value> if this item is not hit.</returns>
        public abstract PlotElementHandle HitTest(Point displayPoint);

        /// <summary>
        /// Creates a new handle for this item.
        /// </summary>
        /// <param name="handleType">Handle type.</param>
        /// <returns>The <see cref="PlotElementHandle"/> for this item.</returns>
        public abstract PlotElementHandle CreateHandle(PlotElementHandleType handleType);

        /// <summary>
        /// Creates a new handle for this item.
        /// </summary>
        /// <param name="handleType">Handle type.</param>
        /// <param name="index">The handle index.</param>
        /// <returns>The <see cref="PlotElementHandle"/> for this item.</returns>
        public abstract PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index);

        /// <summary>
        /// Moves a specified handle position by a given amount.
        /// </summary>
        /// <param name="handle">The <see cref="PlotElementHandle"/> to move.</param>
        /// <param name="moveAmount">The displacement.</param>
        public abstract void MoveHandle(PlotElementHandle handle, Vector moveAmount);

        public abstract Rect GetHandleRectangle(PlotElementHandle handle);

        /// <summary>
        /// The default cursor comes from GateVisual for every element type unless a subclass
        /// overrides it.
        /// </summary>
        public virtual string GetHandleCursor(PlotElementHandle handle)
        {
            return GateVisual.GetHandleCursor(handle);
        }

        internal abstract void Draw(DrawingContext dc);
        #endregion
    }

    /// <summary>
    /// The finalizer calls Dispose(false) and Dispose calls Dispose(true), so subclasses put their
    /// cleanup in the Dispose(bool) override.
    /// </summary>
    public abstract class PlotGate : PlotElement, System.IDisposable
    {
        private string _Label;
        private double _LabelOffsetX;
        private double _LabelOffsetY;

        private bool _ShowName = true;

        /// <summary>
        /// When this returns false, GetLabelSize yields Size.Empty, which makes LabelRectangle
        /// Rect.Empty, and HasGateOutOfPlot reports true.
        /// </summary>
        protected abstract bool IsGateGraphInLogicalRigion();

        protected PlotGate(PlotLayer layer)
            : base(layer)
        {
            ShownInStats = true;
        }

        ~PlotGate()
        {
            Dispose(false);
        }

        public bool ShownInStats
        {
            get; set;
        }
        /// <summary>
        /// Gets the layer for this item.
        /// </summary>
        /// <value>The layer.</value>
        public new GateLayer Layer
        {
            get
            {
                return (GateLayer)base.Layer;
            }
        }

        #region Label

        /// <summary>
        /// Gets or sets the label assigned to this gate.
        /// </summary>
        /// <value>The label.</value>
        public string Label
        {
            get
            {
                return _Label;
            }
            set
            {
                if (_Label == value)
                {
                    return;
                }
                _Label = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Offsets are in logical units and added to LabelOrigin; MoveHandle adds drag
        /// displacements to them.
        /// </summary>
        public double LabelOffsetX
        {
            get { return _LabelOffsetX; }
            set
            {
                if (_LabelOffsetX == value)
                {
                    return;
                }
                _LabelOffsetX = value;
                OnChanged();
            }
        }

        public double LabelOffsetY
        {
            get { return _LabelOffsetY; }
            set
            {
                if (_LabelOffsetY == value)
                {
                    return;
                }
                _LabelOffsetY = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets the rectangle which determines the location of the label.
        /// </summary>
        /// <remarks>This does not take into account for lable wrapping.</remarks>
        public Rect LabelRectangle
        {
            get
            {
                return GetFormattedLabelRectangle(FormattedDisplayLabel);
            }
        }

        public Rect LabelDisplayRectangle
        {
            // An empty rectangle is returned as is instead of being converted to display
            // coordinates.
            get
            {
                var geometry = LabelRectangle;
                if (geometry.IsEmpty)
                {
                    return geometry;
                }
                return Layer.LogicalToDisplay(LabelRectangle);
            }
        }

        #endregion

        public bool ShowName
        {
            get { return _ShowName; }
            set
            {
                if (_ShowName == value)
                {
                    return;
                }
                _ShowName = value;
                OnChanged();
            }
        }

        internal Rect LabelDisplayBounds
        {
            // The label bounds converted to display space; they limit how much room the formatted
            // text can take.
            get
            {
                var geometry = GetLabelBounds();
                if (geometry.IsEmpty)
                {
                    return geometry;
                }
                return Layer.LogicalToDisplay(geometry);
            }
        }

        private double LabelDisplayMargin
        {
            // Example: a LabelMargin of 2 at Scale 1.5 gives a 3-unit display margin on each side.
            get { return Layer.LabelMargin * Layer.Scale; }
        }

        private Point LabelPosition
        {
            get { return LabelOrigin + new Vector(LabelOffsetX, LabelOffsetY); }
        }

        private FormattedText FormattedDisplayLabel
        {
            get
            {
                // The available area is the display bounds minus a margin on each side, never
                // below zero; with bounds 100 wide and a margin of 3, the text gets 94. If either
                // side is zero, null is returned, and callers take that to mean there is no label
                // to draw or hit.
                var labelBounds = LabelDisplayBounds;
                double twiceMargin = 2 * LabelDisplayMargin;
                double availableWidth = System.Math.Max(labelBounds.Width - twiceMargin, 0);
                double availableHeight = System.Math.Max(labelBounds.Height - twiceMargin, 0);

                if (availableWidth.IsZero() || availableHeight.IsZero())
                {
                    return null;
                }

                FormattedText result = DisplayLabel.GetFormattedContent(Layer);
                if (result != null)
                {
                    // The height limit is never below the text's own height, so only the width
                    // limit trims the text, using a character ellipsis.
                    result.MaxTextHeight = System.Math.Max(availableHeight, result.Height);
                    result.MaxTextWidth = availableWidth;
                    result.Trimming = TextTrimming.CharacterEllipsis;
                }
                return result;
            }
        }
        
        public bool HasGateOutOfPlot()
        {
            return !this.IsGateGraphInLogicalRigion();
        }

        public override bool Highlight
        {
            get
            {
                return base.Highlight;
            }
            set
            {
                base.Highlight = value;                
            }
        }

        /// <summary>
        /// Anchor point for the label in logical coordinates, before the user offsets are added.
        /// </summary>
        protected abstract Point LabelOrigin
        {
            get;
        }

        /// <summary>
        /// A new PlotGateLabel is built from Label on each access.
        /// </summary>
        internal virtual PlotGateLabel DisplayLabel
        {
            get
            {
                return new PlotGateLabel(this.Label);
            }
        }

        /// <summary>
        /// DrawLabel pushes this clip, so nothing of the label is painted outside the display
        /// bounds.
        /// </summary>
        internal virtual Geometry LabelDisplayClippingBoundary
        {
            get
            {
                return new RectangleGeometry(LabelDisplayBounds);
            }
        }

        /// <summary>
        /// The default bounds cover the whole layer from the logical origin; the overload receives
        /// the candidate rectangle so a subclass can choose bounds based on it, but here it ignores
        /// the argument.
        /// </summary>
        public virtual Rect GetLabelBounds()
        {
            return new Rect(0.0, 0.0, Layer.LogicalWidth, Layer.LogicalHeight);
        }

        public virtual Rect GetLabelBounds(Rect labelRectangle)
        {
            return GetLabelBounds();
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// A null handle throws and a zero move returns at once. Only the Label handle moves
        /// anything here, and each offset setter raises OnChanged separately.
        /// </summary>
        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            if (handle == null)
            {
                throw new System.ArgumentNullException("handle");
            }
            if (moveAmount.X.IsZero() && moveAmount.Y.IsZero())
            {
                return;
            }
            PlotElementHandleType handleType = handle.HandleType;
            switch (handleType)
            {
                case PlotElementHandleType.Label:
                    this.LabelOffsetX += moveAmount.X;
                    this.LabelOffsetY += moveAmount.Y;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The Label handle's rectangle is in logical coordinates; any other handle type throws
        /// NotSupportedException unless a subclass handles it first.
        /// </summary>
        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            if (handle == null)
            {
                throw new System.ArgumentNullException("handle");
            }
            PlotElementHandleType handleType = handle.HandleType;
            switch (handleType)
            {
                case PlotElementHandleType.Label:
                    return LabelRectangle;
            }
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Nothing is drawn when there is no formatted label. Pop sits in finally so the pushed
        /// clip is always removed, even if drawing throws.
        /// </summary>
        public void DrawLabel(DrawingContext dc)
        {
            if (dc == null)
            {
                throw new System.ArgumentNullException("dc");
            }

            var formattedLabel = this.FormattedDisplayLabel;
            if (formattedLabel == null)
            {
                return;
            }

            dc.PushClip(LabelDisplayClippingBoundary);
            try
            {
                var displayRectangle = GetFormattedLabelDisplayRectangle(formattedLabel);

                GateLayer layer = this.Layer;
                Pen borderPen = layer.BorderPen;
                double borderRadius = layer.BorderRadius;
                dc.DrawRoundedRectangle(layer.LabelBackground, borderPen, displayRectangle, borderRadius, borderRadius);

                // The text starts one margin in from the left and is centred vertically; a
                // rectangle 20 high with text 14 high puts it 3 down.
                Point textPosition = displayRectangle.TopLeft + new Vector(LabelDisplayMargin, 0.5 * (displayRectangle.Height - formattedLabel.Height));

                dc.DrawText(formattedLabel, textPosition);
            }
            finally
            {
                dc.Pop();
            }
        }

        public bool HitTestLabel(Point displayPoint)
        {
            // A label with no formatted text can never be hit, whatever the point.
            bool isEmpty = FormattedDisplayLabel == null;
            return !isEmpty
                && PlotUtilities.IsPointInRectangle(displayPoint, LabelDisplayRectangle, Layer.ClickSlop);
        }

        public Size LabelSizeInLogicle
        {
            get
            {
                return GetLabelSize(FormattedDisplayLabel);
            }
        }

        /// <summary>
        /// Size.Empty means the gate is outside the logical region; a null label gives a 0 by 0
        /// size instead. Example: text 40.2 wide with a margin of 3 gives ceiling(46.2) = 47
        /// display units, which is then converted to a logical size.
        /// </summary>
        private Size GetLabelSize(FormattedText formattedLabel)
        {
            if (!this.IsGateGraphInLogicalRigion())
            {
                return Size.Empty;
            }

            var twiceMargin = 2 * LabelDisplayMargin;
            var width = formattedLabel != null ? System.Math.Ceiling(formattedLabel.Width + twiceMargin) : 0.0;
            var height = formattedLabel != null ? System.Math.Ceiling(formattedLabel.Height + twiceMargin) : 0.0;
            Size displaySize = new Size(width, height);
            return Layer.DisplayToLogical(displaySize);
        }

        private Rect GetFormattedLabelRectangle(FormattedText formattedLabel)
        {
            var labelSize = GetLabelSize(formattedLabel);
            if (labelSize == Size.Empty)
            {
                return Rect.Empty;
            }
            // Moving Y back by the height puts LabelPosition on the rectangle's maximum-Y edge.
            var geometry = new Rect(LabelPosition, labelSize);
            geometry.Y -= geometry.Height;

            var bounds = GetLabelBounds(geometry);
            if (bounds.IsEmpty)
            {
                return bounds;
            }
            // The right-edge clamp runs before the left-edge clamp, so a label wider than its
            // bounds ends up at the left edge. Example: bounds from 0 to 100, width 30 and X 85
            // give X = 70.
            if (geometry.X > bounds.Right - geometry.Width)
            {
                geometry.X = bounds.Right - geometry.Width;
            }
            if (geometry.X < bounds.Left)
            {
                geometry.X = bounds.Left;
            }

            if (geometry.Y > bounds.Bottom - geometry.Height)
            {
                geometry.Y = bounds.Bottom - geometry.Height;
            }
            if (geometry.Y < bounds.Top)
            {
                geometry.Y = bounds.Top;
            }

            return geometry;
        }

        /// <summary>
        /// The corner is floored to whole display units, and the width and height grow by the
        /// amount removed before being rounded up, so the snapped rectangle still covers the exact
        /// one. Example: X 10.4 and width 20.3 give X 10 and width ceiling(20.7) = 21, ending at
        /// 31.
        /// </summary>
        private Rect GetFormattedLabelDisplayRectangle(FormattedText formattedLabel)
        {
            var result = Layer.LogicalToDisplay(GetFormattedLabelRectangle(formattedLabel));

            double displayX = System.Math.Floor(result.X);
            double displayY = System.Math.Floor(result.Y);

            result.Width = System.Math.Ceiling(result.Width - (result.X - displayX));
            result.Height = System.Math.Ceiling(result.Height - (result.Y - displayY));
            result.X = displayX;
            result.Y = displayY;

            return result;
        }

        #region IDisposable Members

        /// <summary>
        /// SuppressFinalize stops the finalizer from running Dispose(false) again on an object that
        /// is already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

    }
}
