/*
 * Hosts a radial menu in a light-dismiss popup opened at an absolute screen point, and closes it
 * on button clicks, Escape, or presses outside the menu. Show installs a RadialMenuBase as the
 * child and adds a key handler on the main window; OnClosed and ClearCurrent undo this, and
 * ClearCurrent also closes the menu's page through ShowPage(null). Dragging with the left button
 * moves the popup, using a press point and an original top-left kept in two nullable fields that
 * are cleared on release. Drag-and-drop copies from inside are cancelled and selection changes are
 * marked handled.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using SELRODEX.Kaluza.UI.Common;

using CheckBox = System.Windows.Controls.CheckBox;
using Decorator = System.Windows.Controls.Decorator;
using RadioButton = System.Windows.Controls.RadioButton;
using DragDropUtilities = SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    public class RadialMenuHost : Popup
    {
        /// <summary>
        /// _MouseDownPoint is set on a left press. _OriginalPosition is non-null only while a
        /// drag-move is in progress, and OnClickThrough uses it to ignore outside-capture events
        /// during the move.
        /// </summary>
        private Nullable<Point> _MouseDownPoint;
        private Nullable<Point> _OriginalPosition;
        private RadialMenuBase _Content;

        public RadialMenuHost()
        {
            this.AllowsTransparency = true;
            this.Focusable = true;
            this.Placement = PlacementMode.Absolute;
            this.StaysOpen = false;

            // Clicks bubbling from any button inside the menu reach ButtonClicked; the
            // outside-capture mouse events and loss of capture all lead to MenuStayOpenCheck.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.ButtonClicked), false);
            this.AddHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent, new MouseButtonEventHandler(this.OnClickThrough));
            this.AddHandler(Mouse.PreviewMouseUpOutsideCapturedElementEvent, new MouseButtonEventHandler(this.OnClickThrough));
            this.AddHandler(Mouse.LostMouseCaptureEvent, new MouseEventHandler(this.MouseCaptureLost));

            // prevent drag & drop
            this.AddHandler(DataObject.CopyingEvent, new DataObjectCopyingEventHandler(this.DataObjectCopyingEvent));

            // suppress selection changes of Selectors inside the menu popup
            this.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(this.SelectorEvent), false);
        }

        private void DataObjectCopyingEvent(object source, DataObjectEventArgs e)
        {
            if (e.IsDragDrop)
            {
                e.CancelCommand();
            }
        }

        private void SelectorEvent(object sender, RoutedEventArgs e)
        {
            // Marking SelectionChanged handled stops it from bubbling any further up from the
            // popup.
            e.Handled = true;
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // if clicked checkbox or radiobutton in the radial menu, don't close it
            if (e.OriginalSource is CheckBox || e.OriginalSource is RadioButton)
            {
                return;
            }

            // if clicked scroller in the radial menu, don't close it
            if (VisualTreeUtilities.FindVisualParent<ScrollBar>((DependencyObject)e.OriginalSource) != null)
            {
                return;
            }

            // Any other button click closes the menu and gives keyboard focus to the enclosing
            // SheetBaseView, found by walking up the visual tree from this popup.
            this.IsOpen = false;
            Keyboard.Focus(VisualTreeUtilities.FindVisualParent<SheetBaseView>((DependencyObject)this));
        }

        private void MouseCaptureLost(object sender, MouseEventArgs e)
        {
            this.MenuStayOpenCheck(e);
        }

        private void OnClickThrough(object sender, MouseEventArgs e)
        {
            // Ignored while a drag-move is running or when the pointer is over a RadialMenuPanel
            // inside the child.
            if ((this._OriginalPosition.HasValue) // move menu event is processing.
                || (this.Child.InputHitTest(e.GetPosition(this.Child)) is RadialMenuPanel)) // hitted the menu component
            {
                return;
            }

            this.MenuStayOpenCheck(e);
        }

        private void MenuStayOpenCheck(MouseEventArgs e)
        {
            // Nothing is done when the popup is already closed or while StaysOpen is set, which
            // OnPreviewMouseLeftButtonUp does during a drag release.
            if (!this.IsOpen || this.StaysOpen) // if closed, don't close anymore or was stayed open.
            {
                return;
            }

            // captured element inside the menu content->don't close it.
            var captured = Mouse.Captured as DependencyObject;
            // If mouse capture is held by an element inside the content, the menu is not closed;
            // StaysOpen is turned on and straight back off, so later presses outside can still
            // dismiss it.
            if (VisualTreeUtilities.FindVisualParent(captured, new Predicate<DependencyObject>((parent) => parent == this._Content), true) != null)
            {
                this.StaysOpen = true;

                this.StaysOpen = false; // manual change to false

                return;
            }

            // Otherwise the menu closes, its content is detached and mouse capture is released.
            this.IsOpen = false;
            this.ClearCurrent();
            Mouse.Capture(null);
        }

        public void Show(RadialMenuBase content, Point point)
        {
            // Any previous content is detached first, so the host shows one menu at a time.
            this.ClearCurrent();

            this._Content = content;
            this.Child = this._Content;
            this._Content.Loaded += this._Content_Loaded;

            this.HorizontalOffset = point.X;
            this.VerticalOffset = point.Y;
            // The Escape handler is registered on the main window and removed again in OnClosed.
            Application.Current.MainWindow.AddHandler(Keyboard.KeyUpEvent, new KeyEventHandler(this.OnKeyUpEvent), false);
            this.IsOpen = true;
        }

        private void _Content_Loaded(object sender, RoutedEventArgs e)
        {
            this._Content.SetPopupParentCursor();
        }

        private void OnKeyUpEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                RadialMenuManager.CloseOpenMenu();
            }
        }

        public void Update()
        {
            if (!this.IsOpen || this._Content == null)
            {
                return;
            }

            this._Content.Update();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The press point is taken in WPF screen coordinates, the same space as
            // HorizontalOffset and VerticalOffset under Absolute placement.
            this._MouseDownPoint = MousePosition.CurrentWpfScreenPoint(PresentationSource.FromVisual(this));
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (this._MouseDownPoint.HasValue)
            {
                var currentPoint = MousePosition.CurrentWpfScreenPoint(PresentationSource.FromVisual(this));

                if (this._OriginalPosition.HasValue)
                {
                    // While moving, each offset is the original top-left plus the pointer's
                    // travel. With an original of (200, 150), a press at (300, 300) and the
                    // pointer now at (320, 290), the offsets are (220, 140); the page popup is
                    // then repositioned to follow.
                    this.HorizontalOffset = (this._OriginalPosition.Value.X + (currentPoint.X - this._MouseDownPoint.Value.X));
                    this.VerticalOffset = (this._OriginalPosition.Value.Y + (currentPoint.Y - this._MouseDownPoint.Value.Y));
                    this._Content.RepositionPopup();
                }
                else if (DragDropUtilities.DragDropManager.DragToleranceExceeded(currentPoint, this._MouseDownPoint.Value))
                {
                    // The first move beyond drag tolerance starts the move: the popup captures the
                    // mouse and records the child window's current top-left as the base.
                    this.CaptureMouse();
                    this._OriginalPosition = WindowUtilities.GetWindowRect(this.Child).TopLeft;
                }
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this._MouseDownPoint.HasValue)
            {
                this._MouseDownPoint = null;
            }

            if (this._OriginalPosition.HasValue)
            {
                this._OriginalPosition = null;

                // After a move, StaysOpen is held true around releasing capture and the base
                // handler, so the release does not dismiss the popup; it is then turned back off
                // for light dismiss.
                this.StaysOpen = true;
                this.ReleaseMouseCapture();

                base.OnPreviewMouseLeftButtonUp(e);
                this.StaysOpen = false; // manual change to false
            }
            else
            {
                base.OnPreviewMouseLeftButtonUp(e);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // A new delegate over the same method matches the one added in Show, so RemoveHandler
            // finds it.
            Application.Current.MainWindow.RemoveHandler(Keyboard.KeyUpEvent, new KeyEventHandler(this.OnKeyUpEvent));
            if (this._Content != null)
            {
                this._Content.Loaded -= this._Content_Loaded;
            }

            this.ClearCurrent();
            base.OnClosed(e);
        }

        private void ClearCurrent()
        {
            if (this._Content != null)
            {
                this.Child = null;
                this._Content.Loaded -= this._Content_Loaded;
                this._Content.ShowPage(null);

                // The content is also removed from any Decorator still holding it, so it has no
                // parent when set as a Child again.
                var parent = (Decorator)VisualTreeHelper.GetParent(this._Content);
                if (parent != null)
                {
                    parent.Child = null;
                }

                this._Content = null;
            }

            // Drag state is reset whether or not any content was present.
            this._OriginalPosition = null;
            this._MouseDownPoint = null;
        }
    }
}
