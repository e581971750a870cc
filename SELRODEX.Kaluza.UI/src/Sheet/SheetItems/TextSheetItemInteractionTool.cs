using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Handles user interaction with a TextSheetItemView.
    /// </summary>
    public class TextSheetItemInteractionTool : BaseTool
    {
        /// <summary>
        /// Location of left mouse button down within the view.
        /// </summary>
        private Nullable<Point> LeftButtonDownLoc = null;

        /// <summary>
        /// The amount of time in ms to wait after a left mouse button up to start editing
        /// </summary>
        private static readonly int DoubleClickTime = (int)NativeMethods.GetDoubleClickTime();

        /// <summary>
        /// When the left mouse button goes up, the editor is started after this amount
        /// Of time. If it goes down, we stop the timer
        /// </summary>
        private DispatcherTimer StartEditingTimer;

        /// <summary>
        /// Create a new instance of <see cref="TextSheetItemInteractionTool"/>
        /// </summary>
        /// <param name="bv">The view.</param>
        public TextSheetItemInteractionTool(BaseSheetItemView bv)
            : base(bv)
        {
            // The delay equals the system double-click time, so a second click can arrive and stop
            // the timer before editing begins.
            StartEditingTimer = new DispatcherTimer();
            StartEditingTimer.Interval = new TimeSpan(0, 0, 0, 0, DoubleClickTime);
            StartEditingTimer.Tick += StartEditingTick;
        }

        /// <summary>
        /// Timer tick.  Start editing.
        /// </summary>
        private void StartEditingTick(object sender, EventArgs e)
        {
            // The timer is one-shot: it is disabled before doing anything so editing starts at
            // most once per click.
            StartEditingTimer.IsEnabled = false;
            // The view may have been unlinked from its presenter while the timer was pending;
            // editing then is skipped.
            if (View.IsMVPLinked)
            {
                View.StartEditing();
            }
        }

        /// <summary>
        /// Gets the sheet item view.
        /// </summary>
        public new TextSheetItemView View { get { return (TextSheetItemView)base.View; } }

        /// <inheritdoc />
        public override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // Escape also drops a pending start, otherwise editing could begin just after
                    // being cancelled.
                    StartEditingTimer.IsEnabled = false;
                    View.CancelEditing();
                    e.Handled = true;
                    break;
            }

            base.OnKeyDown(e);
        }

        /// <inheritdoc />
        public override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Any new press stops a pending start, which is how a double click avoids entering
            // edit mode.
            StartEditingTimer.IsEnabled = false;
            // Only a press on an already selected item is recorded, so the first click selects and
            // a later single click edits.
            if (View.Presenter.Node.Item.IsSelected)
                LeftButtonDownLoc = e.GetPosition(View);
        }

        /// <inheritdoc />
        public override void OnMouseMove(MouseEventArgs e)
        {
            // Once the pointer moves past the drag tolerance the press counts as a drag and can no
            // longer start editing.
            if (LeftButtonDownLoc.HasValue && DragDropManager.DragToleranceExceeded(LeftButtonDownLoc.Value, e.GetPosition(View)))
                LeftButtonDownLoc = null;
        }

        /// <inheritdoc />
        public override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Only a plain single click with no modifier keys, outside edit mode, that began on a
            // selected item may start editing.
            if (e.ClickCount == 1 && LeftButtonDownLoc.HasValue && Keyboard.Modifiers == ModifierKeys.None && !View.IsEditing)
            {
                if (!DragDropManager.DragToleranceExceeded(LeftButtonDownLoc.Value, e.GetPosition(View)))
                {
                    StartEditingTimer.IsEnabled = true;
                }
            }

            // Cleared on every release so a stale press position never carries over to the next
            // click.
            LeftButtonDownLoc = null;
        }
    }
}
