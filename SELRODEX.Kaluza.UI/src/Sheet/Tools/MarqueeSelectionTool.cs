/*
 * Implements a rubber-band selection drag on the sheet item panel. The constructor places a dashed
 * rectangle adorner at the press point. Each change reported through the scroll tool's
 * MousePointsUpdated stretches the rectangle to the current point, and EndTool hit-tests the final
 * rectangle and replaces the sheet selection. The rectangle is kept in scrolled content
 * coordinates, and the adorner subtracts the panel's current offsets when drawing. A Control
 * modifier toggles items and Shift adds them; any other modifier state replaces the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    public class MarqueeSelectionTool : ScrollTool
    {
        private SimpleMarqueeAdorner _RectAdorner;
        private ModifierKeys _MouseDownModifiers;

        public MarqueeSelectionTool(SheetBaseView bv, ModifierKeys modifiers)
            : base(bv)
        {
            _MouseDownModifiers = modifiers;
            // The rectangle starts with zero size at the press point, so nothing visible is drawn
            // until the pointer moves.
            _RectAdorner = new SimpleMarqueeAdorner(ScrollingElement, new Rect(ScrollMouseDownPoint, ScrollMouseDownPoint));
            AdornerLayer.GetAdornerLayer(ScrollingElement).Add(_RectAdorner);
        }

        protected override void MousePointsUpdated()
        {
            _RectAdorner.Rectangle = new Rect(ScrollMouseDownPoint, ScrollMouseCurrentPoint);
        }

        public override void EndTool(bool cancelChanges)
        {
            AdornerLayer al = AdornerLayer.GetAdornerLayer(ScrollingElement);
            if (al != null)
                al.Remove(_RectAdorner);

            if (!cancelChanges)
            {
                // Hit-testing uses the content-space rectangle, so items scrolled out of view but
                // inside the band are still found.
                List<SheetItemNode> nodes = ScrollingElement.HitTest(_RectAdorner.Rectangle).ConvertAll(a => a.Node);
                List<SheetItemNode> returnList = null;
                // Modifiers are compared for exact equality, so Control together with Shift falls
                // through to the plain replace branch.
                if (_MouseDownModifiers == ModifierKeys.Control)
                {
                    returnList = new List<SheetItemNode>();
                    // Toggle: a selected item under the band is removed from both lists, so it
                    // ends up deselected. Selected items outside the band are kept, and the
                    // remaining band items are appended; selected {A,B} with band {B,C} gives
                    // {A,C}.
                    foreach (SheetItemNode node in SheetPresenter.Sheet.GetSelectedItems())
                    {
                        if (!nodes.Contains(node))
                        {
                            returnList.Add(node);
                        }
                        else
                        {
                            nodes.Remove(node);
                        }
                    }
                    returnList.AddRange(nodes);
                }
                else if (_MouseDownModifiers == ModifierKeys.Shift)
                {
                    // Union: returnList is the same list object as nodes, so selected items not
                    // under the band are appended to the hit list; selected {A} with band {B}
                    // gives {B,A}.
                    returnList = nodes;
                    foreach (SheetItemNode node in SheetPresenter.Sheet.GetSelectedItems())
                    {
                        if (!nodes.Contains(node))
                        {
                            returnList.Add(node);
                        }
                    }
                }
                else
                {
                    returnList = nodes;
                }
                SheetPresenter.Sheet.ReplaceSheetItemSelection(returnList, SheetPresenter.Model);
            }

            // Called after the selection change so the tool switch and mouse capture release
            // happen on both commit and cancel.
            base.EndTool(cancelChanges);
        }
    }

    public class SimpleMarqueeAdorner : Adorner
    {
        private Rect _Rectangle;
        private SheetItemPanel _ScrollingElement;
        public SimpleMarqueeAdorner(SheetItemPanel adornedElement, Rect rect)
            : base(adornedElement)
        {
            _ScrollingElement = adornedElement;
            Rectangle = rect;
        }

        public Rect Rectangle
        {
            get { return _Rectangle; }
            set
            {
                _Rectangle = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Render the selection rectangle.
            Pen rectPen = new Pen(Brushes.Black, 1.0d);
            rectPen.DashStyle = DashStyles.Dash;
            Rect r = Rectangle;
            r.X -= _ScrollingElement.HorizontalOffset;
            r.Y -= _ScrollingElement.VerticalOffset;
            // After shifting back to on-screen coordinates, the band is clipped to the panel's
            // rendered area, so a band extending past the viewport stops at the panel edge.
            r.Intersect(new Rect(0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height));
            drawingContext.DrawRectangle(null, rectPen, r);
        }
    }
}
