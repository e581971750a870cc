/*
 * Base for drag tools that start at construction. The constructor records the press point in panel
 * coordinates and also in content coordinates by adding the scroll offsets. It then captures the
 * mouse on the item panel and watches the window for Escape. Mouse moves refresh the current
 * point, and the subclass's MousePointsUpdated runs only when the content-space point changes.
 * EndTool removes the key handler, releases capture and installs a SelectionTool, so an override
 * must call it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    public abstract class ScrollTool : BaseSheetTool
    {
        private Point _ScrollMouseDownPoint;
        private Point _MouseDownPoint;
        private Point _ScrollMouseCurrentPoint;
        private Point _MouseCurrentPoint;
        private Window _ListeningWindow;

        protected ScrollTool(SheetBaseView bv)
            : base(bv)
        {
            _MouseDownPoint = MousePosition.GetMousePosition(SheetView.ItemPanel);
            _MouseCurrentPoint = _MouseDownPoint;
            _ScrollMouseDownPoint = _MouseDownPoint;
            // Adding offsets converts to content coordinates: with HorizontalOffset 100, a press
            // at X 20 becomes X 120, which stays tied to the content when the panel scrolls.
            _ScrollMouseDownPoint.X += SheetView.ItemPanel.HorizontalOffset;
            _ScrollMouseDownPoint.Y += SheetView.ItemPanel.VerticalOffset;
            _ScrollMouseCurrentPoint = _ScrollMouseDownPoint;

            // Capture keeps move and up events coming to the panel even when the pointer leaves it
            // mid-drag.
            SheetView.ItemPanel.CaptureMouse();

            _ListeningWindow = Window.GetWindow(SheetView.ItemPanel);
            // The handler is attached to the window rather than the panel, so Escape is seen
            // wherever focus sits; EndTool detaches it.
            Keyboard.AddPreviewKeyDownHandler(_ListeningWindow, PreviewKeyDown);
        }

        public Point MouseDownPoint
        {
            get { return _MouseDownPoint; }
        }
        protected Point ScrollMouseDownPoint
        {
            get { return _ScrollMouseDownPoint; }
        }
        public Point MouseCurrentPoint
        {
            get { return _MouseCurrentPoint; }
        }
        protected Point ScrollMouseCurrentPoint
        {
            get { return _ScrollMouseCurrentPoint; }
        }
        protected SheetItemPanel ScrollingElement
        {
            get { return SheetView.ItemPanel; }
        }

        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // If the panel has unloaded or the view is no longer linked, the drag is cancelled
            // rather than committed.
            if (!ScrollingElement.IsLoaded || !View.IsMVPLinked)
            {
                EndTool(true);
                return;
            }

            // A move with the left button up means the release was not seen here, so the drag is
            // committed as if the button came up.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndTool(false);
                return;
            }

            _MouseCurrentPoint = MousePosition.GetMousePosition(ScrollingElement);
            UpdateScrollPoint();
        }

        /// <summary>
        /// The content point is rebuilt from the last panel point with the current offsets, so
        /// scrolling with a still pointer also counts: offset 0 to 50 turns Y 200 into 250 and
        /// fires MousePointsUpdated.
        /// </summary>
        internal override void UpdateScrollPoint()
        {
            Point newScrollMouseCurrentPoint = _MouseCurrentPoint;
            newScrollMouseCurrentPoint.X += SheetView.ItemPanel.HorizontalOffset;
            newScrollMouseCurrentPoint.Y += SheetView.ItemPanel.VerticalOffset;

            if (_ScrollMouseCurrentPoint != newScrollMouseCurrentPoint)
            {
                _ScrollMouseCurrentPoint = newScrollMouseCurrentPoint;
                MousePointsUpdated();
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            EndTool(false);
            base.OnMouseUp(e);
        }

        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                EndTool(true);
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        public virtual void EndTool(bool cancelChanges)
        {
            Keyboard.RemovePreviewKeyDownHandler(_ListeningWindow, PreviewKeyDown);

            SheetView.Tool = new SelectionTool(SheetView);
            SheetView.ItemPanel.ReleaseMouseCapture();
        }

        protected abstract void MousePointsUpdated();
    }
}
