/*
 * A two-point plot element stored as logical X0, Y0, X1, Y1 plus stroke style, whose
 * shape-specific behaviour lives in a UI handler chosen by LineType: a basic line, an arrow line
 * or a rectangle frame. Hit testing, handle geometry, cursors, handle moves and shape drawing all
 * go straight to that handler, which calls back into GetCorners, HitTestHandle and CreateHandle
 * here and changes coordinates through the public setters. The handler exists only once LineType
 * has been assigned, so LineType must be set before the element is hit-tested, edited or drawn.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot.Elements
{
    /// <summary>
    /// PlotElement shapes that can use the PlotLine for creation and or editing
    /// </summary>
    public class PlotLine : PlotElement
    {
        private double _X0;
        private double _X1;
        private double _Y0;
        private double _Y1;
        private Brush _Fill;
        private DashStyle _LineStyle;
        private PlotLineType _PlotLineType;
        private double _StrokeThickness;

        /// <summary>
        /// Stays null until LineType is set, and also for a type with no matching handler.
        /// </summary>
        private ILineShapeUIHandler _UIHandler;
        private ILineShapeUIHandler CreateLineShapeUIHandler(PlotLineType type) {
            switch(type)
            {
                case PlotLineType.BasicLine:
                    return new BasicLineUIHandler(this);
                case PlotLineType.ArrowLine:
                    return new ArrowLineUIHandler(this);
                case PlotLineType.RectangleFrame:
                    return new RectangleFrameUIHandler(this);
                default:
                    return null;
            }
        }

        internal PlotLine(GateLayer layer)
            : base(layer)
        {
        }

        public PlotLineType LineType
        {
            get { return _PlotLineType; }
            set
            {
                // No set
                if (_PlotLineType == value)
                { // Also need to take care of the UIhandle being null -- after copy and paste
                    if (_UIHandler == null)
                    {
                        _UIHandler = CreateLineShapeUIHandler(value);
                    }
                    return;
                }
                // Changing the type replaces the handler, so the new shape's hit testing and
                // drawing take effect at once while the coordinates are kept.
                _PlotLineType = value;
                _UIHandler = CreateLineShapeUIHandler(_PlotLineType);
            }
        }
        public double X0
        {
            get { return _X0; }
            set
            {
                // A value within DoubleUtilities tolerance of the current one raises no OnChanged,
                // so handlers adding tiny drag amounts cause no notification.
                if (DoubleUtilities.AreClose(_X0, value))
                    return;

                _X0 = value;
                OnChanged();
            }
        }

        public double X1
        {
            get { return _X1; }
            set
            {
                if (DoubleUtilities.AreClose(_X1, value))
                    return;

                _X1 = value;
                OnChanged();
            }
        }

        public double Y0
        {
            get { return _Y0; }
            set
            {
                if (DoubleUtilities.AreClose(_Y0, value))
                    return;

                _Y0 = value;
                OnChanged();
            }
        }

        public double Y1
        {
            get { return _Y1; }
            set
            {
                if (DoubleUtilities.AreClose(_Y1, value))
                    return;

                _Y1 = value;
                OnChanged();
            }
        }

        public new GateLayer Layer
        {
            // The constructor accepts only a GateLayer, so this cast holds for the layer passed to
            // it.
            get { return (GateLayer)base.Layer; }
        }

        public Brush Fill
        {
            get { return _Fill; }
            set
            {
                // Brushes compare with object.Equals, so an equal value skips OnChanged.
                if (object.Equals(_Fill, value))
                    return;

                _Fill = value;
                OnChanged();
            }
        }

        public DashStyle LineStyle
        {
            get { return _LineStyle; }
            set
            {
                if (object.Equals(_LineStyle, value))
                    return;

                _LineStyle = value;
                OnChanged();
            }
        }

        public double StrokeThickness
        {
            get { return _StrokeThickness; }
            set
            {
                if (DoubleUtilities.AreClose(_StrokeThickness, value))
                    return;

                _StrokeThickness = value;
                OnChanged();
            }
        }

        #region Edit

        public override PlotElementHandle HitTest(Point displayPoint)
        {
            return _UIHandler.HitTest(displayPoint);
        }

        internal bool HitTestHandle(Point point, Point center)
        {
            // The handle footprint is the layer's handle size multiplied by its scale, with
            // ClickSlop as extra tolerance, matching the size DrawHandlers paints.
            double s = this.Layer.Scale;
            return GateVisual.HitTestHandle(center, this.Layer.HandleWidth * s, this.Layer.HandleHeight * s, point, this.Layer.ClickSlop);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            return new PlotLineShapeHandle(this, handleType);
        }

        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            _UIHandler.MoveHandle(handle, moveAmount);
        }

        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            return _UIHandler.GetHandleRectangle(handle);
        }

        public override string GetHandleCursor(PlotElementHandle handle)
        {
            return _UIHandler.GetHandleCursor(handle);
        }
        #endregion

        // Create the positions in the screen footprint
        internal Point[] GetCorners()
        {
            // Corners are display coordinates with isRigid true; handlers build hit areas and
            // drawings from these, while handle moves change the logical values.
            Point corner0 = this.Layer.LogicalToDisplay(new Point(X0, Y0), true);
            Point corner1 = this.Layer.LogicalToDisplay(new Point(X1, Y1), true);
            return new Point[] { corner0, corner1 };
        }

        // This method is for drawing the handlers for rectangle area for selection
        private void DrawHandlers(DrawingContext dc)
        {
            // Handle squares appear only while the element is highlighted or under the pointer.
            if (!(Highlight || Rollover))
                return;
            
            double s = this.Layer.Scale;

            double width = Layer.HandleWidth * s;
            double height = Layer.HandleHeight * s;

            // The handler decides where handles go: two endpoints for lines, RectangleGateVisual's
            // handle set for a frame.
            Point[] handles = _UIHandler.GetHandles();
            foreach (Point handle in handles)
            {
                dc.DrawRectangle(Brushes.Black, null, PlotLine.GetHandleShape(handle, width, height));
            }
        }

        // Draw this shape on the canvas
        internal override void Draw(DrawingContext dc)
        {
            // The shape is drawn before the handles so the handle squares sit on top.
            _UIHandler.Draw(dc);
            DrawHandlers(dc);
        }

        // Utility: returns a rect centered on the given center coordinate, extending half of the
        // width and height in each direction. This rect is shown as the handle footprint.
        public static Rect GetHandleShape(Point center, double width, double height)
        {
            // With center (10, 20), width 6 and height 4 the result is the rectangle from (7, 18)
            // of size 6 by 4.
            double left = center.X - 0.5 * width;
            double top = center.Y - 0.5 * height;
            return new Rect(left, top, width, height);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            return new PlotLineShapeHandle(this, handleType, index);
        }
    }
}
