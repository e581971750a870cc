namespace SELRODEX.Kaluza.UI.Sheet
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.Resources;
    using SELRODEX.Kaluza.UI.Sheet.SheetItems;

    /// <summary>
    /// Common base class for the SheetItem selection adorner's.
    /// </summary>
    public abstract class SheetSelectionAdorner : Adorner
    {
        #region Properties

        /// <summary>
        /// Gets the direction the SheetItem is being resized in, or <see cref="ResizeDirections.None"/> if it is not being resized.
        /// </summary>
        /// <value>The direction the SheetItem is being resized in.</value>
        public abstract ResizeDirections ResizeDirection 
        { 
            get; 
        }

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.UI.Sheet.SheetItems.BaseSheetItemView"/> that is adorned.
        /// </summary>
        /// <value>The <see cref="SELRODEX.Kaluza.UI.Sheet.SheetItems.BaseSheetItemView"/> that is adorned.</value>
        protected BaseSheetItemView SheetItemView
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the <see cref="SELRODEX.Kaluza.UI.Sheet.SheetBaseView"/> that contains the adorned elements.
        /// </summary>
        /// <value>The <see cref="SELRODEX.Kaluza.UI.Sheet.SheetBaseView"/> that contains the adorned elements.</value>
        protected SheetBaseView SheetView
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the brush used for this selection adorner.
        /// </summary>
        /// <value>The <see cref="Brush"/> used to render the selection adorner.</value>
        protected Brush SelectionBrush
        {
            // The adorner is drawn in the highlight colour only while the sheet has keyboard focus
            // and in a dark control colour otherwise, so selection in an inactive sheet looks
            // muted.
            get
            {
                if (SheetView.IsKeyboardFocusWithin)
                {
                    return Kaluza.UI.Common.Resources.AllStyles.FindGlobalResource<Brush>(SystemColors.HighlightBrushKey);
                }
                else
                {
                    return Kaluza.UI.Common.Resources.AllStyles.FindGlobalResource<Brush>(SystemColors.ControlDarkBrushKey);
                }
            }
        }

        #endregion
        
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetSelectionAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned <see cref="SELRODEX.Kaluza.UI.Sheet.SheetItems.BaseSheetItemView"/>.</param>
        /// <param name="sheetView">The parent <see cref="SheetBaseView"/>.</param>
        protected SheetSelectionAdorner(BaseSheetItemView adornedElement, SheetBaseView sheetView)
            : base( adornedElement.Parent as UIElement )
        {
            // The adorner is attached to the item's parent, not the item itself, so the item view
            // is kept here to reach its presenter and size.
            this.SheetItemView = adornedElement;
            this.SheetView = sheetView;
            // Aliased edges keep the one-pixel selection lines and handles sharp instead of
            // blurred across two pixels.
            this.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
        }

        #endregion
    }
}
