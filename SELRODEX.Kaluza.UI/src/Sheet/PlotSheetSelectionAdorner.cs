namespace SELRODEX.Kaluza.UI.Sheet
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Sheet.SheetItems;


    /// <summary>
    /// Adorns highlighted plots in <see cref="PlotSheetView"/>.
    /// </summary>
    public class PlotSheetSelectionAdorner : SheetSelectionAdorner
    {

        #region Private Membership
        /// <summary>
        /// Where the right and bottom resizers meet.
        /// </summary>
        private Rect _Corner;

        /// <summary>
        /// The direction that the element is being resized, if any.
        /// </summary>
        private ResizeDirections _CurrentDirection;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PlotSheetSelectionAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned <see cref="SELRODEX.Kaluza.UI.Sheet.SheetItems.BaseSheetItemView"/>.</param>
        /// <param name="sheetView">The attached <see cref="SheetBaseView"/>.</param>
        public PlotSheetSelectionAdorner(BaseSheetItemView adornedElement, SheetBaseView sheetView)
            : base(adornedElement, sheetView)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the direction the SheetItem is being resized in, or <see cref="ResizeDirections.None"/> if it is not being resized.
        /// </summary>
        /// <value>The direction the SheetItem is being resized in.</value>
        public override ResizeDirections ResizeDirection
        {
            get { return _CurrentDirection; }
        }
        #endregion
        #region Event Override Handlers

        /// <summary>
        /// Mouse move event handler.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The position is in adorner coordinates, the same space in which OnRender built
            // _Corner.
            Point position = e.GetPosition(this);

            // The resize cursor and direction are offered only for a selected, linked item in
            // Editing mode with the pointer tool; otherwise any previous direction is cleared.
            if (!(SheetItemView.IsMVPLinked && SheetItemView.Presenter.Node.Item.IsSelected && SheetView.Presenter.InteractionMode == InteractionMode.Normal && SheetView.Presenter.CurrentSheetToolType == SheetTool.Selection))
            {
                ClearValue(CursorProperty);
                _CurrentDirection = ResizeDirections.None;
            }
            else if (_Corner.Contains(position))
            {
                KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNWSE");
                _CurrentDirection = ResizeDirections.BottomRight;
            }
            else if (position.X >= _Corner.Left && position.X <= _Corner.Right)
            {
                KaluzaCursors.CurrentCursors.SetCursor(this, "SizeEW");
                _CurrentDirection = ResizeDirections.Right;
            }
            else if (position.Y >= _Corner.Top && position.Y <= _Corner.Bottom)
            {
                KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNS");
                _CurrentDirection = ResizeDirections.Bottom;
            }
            else
            {
                KaluzaCursors.CurrentCursors.ClearCursor(this);
                ClearValue(CursorProperty);
                _CurrentDirection = ResizeDirections.None;
            }

            // The base handler runs in every case so that mouse move routing continues after the
            // cursor is chosen.
            base.OnMouseMove(e);
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Renders the adorner overlay.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Unselected or unlinked items draw nothing, which also leaves them without
            // hit-testable area in the adorner.
            if (!(SheetItemView.IsMVPLinked && SheetItemView.Presenter.Node.Item.IsSelected))
            {
                return;
            }

            Brush brush = SelectionBrush;

            if (SheetView.Presenter.InteractionMode == InteractionMode.Normal && SheetItemView.CanBeResized)
            {
                // The 7 by 7 handle begins 3.5 units inside the item's bottom-right corner; for a
                // 100 by 80 item it spans 96.5 to 103.5 and 76.5 to 83.5.
                _Corner = new Rect(AdornedElement.RenderSize.Width - 4 + 0.5, AdornedElement.RenderSize.Height - 4 + 0.5, 7, 7);

                // Handles are drawn only in Editing mode for items that can be resized; otherwise
                // _Corner keeps its last value.
                drawingContext.DrawRectangle(brush, null, _Corner);
                // The transparent strips draw nothing visible but make the right and bottom edges
                // hit-testable, so OnMouseMove receives events there.
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(_Corner.Left, 0, _Corner.Width, AdornedElement.RenderSize.Height));
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, _Corner.Top, AdornedElement.RenderSize.Width, _Corner.Height));
            }

            // The outline sits 1.5 units outside the item with a one-unit pen, so the border does
            // not cover the item's own pixels.
            drawingContext.DrawRectangle(null, new Pen(brush, 1), new Rect(-1.5, -1.5, AdornedElement.RenderSize.Width + 2, AdornedElement.RenderSize.Height + 2));
        }
        #endregion
    }
}
