using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Overlay drawn over a sheet item view showing its error text and an icon, falling back to
    /// icon only with the text in a tooltip when space is short.
    /// </summary>
    public class SheetItemMessageAdorner : Adorner
    {
        private ImageSource DisplayIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/error.png"));
        /// <summary>
        /// Gets the sheet item view to which this decoration applies.
        /// </summary>
        public BaseSheetItemView SheetItemView { get; private set; }

        public SheetItemMessageAdorner(UIElement adornedElement)
            :base(adornedElement)
        {
            // Null when the adorned element is not a BaseSheetItemView; UpdateText and the mouse
            // handler then fail, so only adorn sheet item views.
            SheetItemView = adornedElement as BaseSheetItemView;

            // Empty means "use the whole adorned element" when positioning in GetDesiredTransform.
            VisibleRectangle = Rect.Empty;
            SnapsToDevicePixels = true;
            Margin = new Thickness(1);
            BackgroundBrush = AllStyles.FindGlobalResource<Brush>("brAssistiveTextBackground");
            ForegroundBrush = AllStyles.FindGlobalResource<Brush>(SystemColors.HighlightTextBrushKey);
        }

        #region Content Dependancies

        private const double Corner_Radius = 10;
        private const double Default_Horizontal_Padding = 10;
        private const double Default_Vertical_Padding = 10;
        private const double Text_Collapse_Width = 20;

        private FormattedText DisplayText;
        private Brush BackgroundBrush;
        private Brush ForegroundBrush;
        private Rect ImageRect;
        private Point TextOrigin;
        private bool ShowTextInDisplay;
        private bool ShowTextInTooltip;
        private string _ErrorText;
        protected string ErrorText
        {
            get { return _ErrorText; }
            set
            {
                // Ordinal comparison so only a real text change rebuilds the formatted text and
                // triggers a new measure.
                if (string.Compare(value, _ErrorText, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.Ordinal) != 0)
                {
                    _ErrorText = value;

                    if (!string.IsNullOrEmpty(_ErrorText))
                    {
                        FontTheme fontTheme = Themes.FindFontTheme(FontThemes.Standard);
                        var typeface = new Typeface(fontTheme.FontFamily, fontTheme.FontStyle, fontTheme.FontWeight, FontStretches.Normal);
                        // The foreground brush is captured here, so changing ForegroundBrush later
                        // does not recolour text already formatted.
                        DisplayText = new FormattedText(_ErrorText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection, typeface, fontTheme.FontSize, ForegroundBrush);
                        DisplayText.Trimming = TextTrimming.WordEllipsis;
                    }
                    else
                    {
                        DisplayText = null;
                    }

                    InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Determines the constraint size for the adorned element.
        /// </summary>
        private Size DetermineAdornedElementConstraint()
        {
            Size constraint = AdornedElement.RenderSize;
            // Before the adorned element's first arrange its render size is zero, so the desired
            // size is used instead.
            if (DoubleUtilities.IsZero(constraint.Width) && DoubleUtilities.IsZero(AdornedElement.RenderSize.Height))
            {
                return AdornedElement.DesiredSize;
            }
            return AdornedElement.RenderSize;
        }

        /// <summary>
        /// Measure Override
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double desiredWidth;
            double desiredHeight;

            double horizontalPadding = Default_Horizontal_Padding;
            double verticalPadding = Default_Vertical_Padding;

            Size targetSize = DetermineAdornedElementConstraint();
            // Never lay out larger than either the offered constraint or the adorned element.
            double width = Math.Min(constraint.Width, targetSize.Width);
            double height = Math.Min(constraint.Height, targetSize.Height);

            ShowTextInDisplay = true;
            ShowTextInTooltip = false;
            if (DisplayText != null)
            {
                // Measure space available for text and icon taking into account default padding
                double textAvailableWidth = Math.Max(0, width - 3 * horizontalPadding - DisplayIcon.Width);
                // Less than 20 units for the text means the text is dropped and only the icon is
                // shown.
                if (textAvailableWidth < Text_Collapse_Width)
                {
                    // No space, we'll just do the icon, resized if necessary.
                    horizontalPadding = Math.Min(Default_Horizontal_Padding, Math.Max(1, 0.5 * (width - DisplayIcon.Width)));
                    verticalPadding = Math.Min(Default_Vertical_Padding, Math.Max(1, 0.5 * (height - DisplayIcon.Height)));

                    double padding = Math.Min(horizontalPadding, verticalPadding); // Uniform padding for icon only.

                    // The icon is shrunk to whatever fits inside the padding, and kept square by
                    // taking the smaller of the two sides.
                    double imagesize = Math.Min(DisplayIcon.Width, width - (2 * padding));
                    double images = Math.Min(DisplayIcon.Height, height - (2 * padding));
                    double imagen = Math.Min(imagesize, images); // Uniform size
                    ImageRect = new Rect(padding, padding, imagen, imagen); // Force uniform resizing.

                    ShowTextInTooltip = true; // Use tooltip to show error text
                    ShowTextInDisplay = false; // Don't draw error text

                    // Size = Padding + Image + Padding
                    desiredWidth = padding * 2 + imagen;
                    desiredHeight = desiredWidth;
                }
                else
                {
                    // Have space for something -- choose text & icon or text only
                    double textGray = Math.Max(0, height - 2 * verticalPadding);
                    // Icon at natural size only if it is strictly shorter than the height left
                    // after vertical padding.
                    if (DisplayIcon.Height < textGray)
                    {
                        ImageRect = new Rect(horizontalPadding, verticalPadding, DisplayIcon.Width, DisplayIcon.Height);
                    }
                    else
                    {
                        // Resize icon down to make it fit and center it vertically
                        verticalPadding = Math.Max(1, 0.5 * (height - DisplayIcon.Height));
                        textGray = Math.Max(0, height - 2 * verticalPadding);
                        ImageRect = new Rect(horizontalPadding, verticalPadding, textGray, textGray);
                    }
                    // The text starts after the natural icon width even when the icon was drawn
                    // smaller, so the text column does not move.
                    TextOrigin = new Point(2 * horizontalPadding + DisplayIcon.Width, ImageRect.Top);
                    // Reset the height limit first so DisplayText.Height reports the full wrapped
                    // height, not the value clipped in an earlier measure.
                    DisplayText.MaxTextHeight = Double.PositiveInfinity;
                    DisplayText.MaxTextWidth = textAvailableWidth;

                    desiredWidth = horizontalPadding * 3 + ImageRect.Width + Math.Min(textAvailableWidth, DisplayText.Width);
                    // Tooltip when a single word cannot fit the width or the wrapped text is
                    // taller than the room available.
                    ShowTextInTooltip = DisplayText.MaxTextWidth < DisplayText.MinWidth || DoubleUtilities.GreaterThan(DisplayText.Height, textGray);
                    if (DoubleUtilities.GreaterThan(DisplayText.Height, textGray))
                    {
                        // Clipping the height lets WordEllipsis trim the drawn text, while the
                        // full text is shown in the tooltip.
                        DisplayText.MaxTextHeight = textGray;
                        ShowTextInTooltip = true;
                    }

                    // The desired height is always at least the height of the icon.
                    // Otherwise, center the smaller of icon or text vertically to
                    // keep the icon on screen (requires offsetting opposite the center).
                    // This will result in the text extending off the bottom of the
                    // element being adorned, but it's more desirable to keep the icon
                    // on-screen.
                    if (DisplayText.Height < ImageRect.Height)
                    {
                        TextOrigin.Offset(0, 0.5 * (ImageRect.Height - DisplayText.Height));
                    }
                    else
                    {
                        ImageRect.Offset(0, 0.5 * (DisplayText.Height - ImageRect.Height));
                    }

                    // Desired height is height of tallest element plus padding above and below
                    desiredHeight = Math.Max(ImageRect.Height, DisplayText.Height) + verticalPadding * 2;
                }
                // Result is clamped to the adorned element's size, so content may overflow and be
                // cut off rather than grow the overlay.
                return new Size(Math.Min(desiredWidth, targetSize.Width), Math.Min(desiredHeight, targetSize.Height));
            }
            else
            {
                return new Size(0, 0);
            }
        }

        /// <summary>
        /// Render to drawing context.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Pushed unconditionally so it matches the Pop at the end even when there is no text.
            drawingContext.PushOpacity(0.65); // Give it a little bit of transparency so underlying elements are still visible
            if (DisplayText != null)
            {
                drawingContext.DrawRoundedRectangle(BackgroundBrush, null, new Rect(RenderSize), Corner_Radius, Corner_Radius);
                drawingContext.DrawImage(DisplayIcon, ImageRect);
                if (ShowTextInDisplay)
                {
                    drawingContext.DrawText(DisplayText, TextOrigin);
                }
                if (ShowTextInTooltip)
                {
                    // The tooltip is set while rendering because the choice to use it is only made
                    // during measure.
                    ToolTip = _ErrorText;
                }
                else
                {
                    ClearValue(ToolTipProperty);
                }
            }
            drawingContext.Pop();
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Update the error text.
        /// </summary>
        public void UpdateText()
        {
            // Hidden rather than Collapsed, so the overlay keeps its layout slot.
            Visibility = SheetItemView.ErrorMessageCount > 0 ? Visibility.Visible : Visibility.Hidden;
            if (SheetItemView.ErrorMessageCount > 1)
            {
                // With several errors only a count is shown; clicking opens the full list.
                ErrorText = string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Sheet_MultipleErrorSheetItemAdornerFormat, SheetItemView.ErrorMessageCount);
                return;
            }
            else if (SheetItemView.ErrorMessageCount == 1)
            {
                var error = SheetItemView.ErrorMessages.First();
                ErrorText = string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Sheet_SingleErrorSheetItemAdornerFormat, error.Message, error.ErrorCode);
                return;
            }
            else
            {
                ErrorText = null;
            }
        }
        #endregion

        #region Transform Functions

        /// <summary>
        /// Places the adorner in the center of the <see cref="VisibleRectangle"/>,
        /// clipped to the bounds of the <see cref="Adorner.AdornedElement"/>.  Defaults
        /// to the AdornedElement if the VisibleRectangle is empty.
        /// </summary>
        /// <param name="transform"></param>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Rect is a struct, so the changes below affect a copy and not VisibleRectangle.
            Rect visible = VisibleRectangle;
            if (visible.IsEmpty)
            {
                visible = new Rect(0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
            }
            else
            {
                // If we're at the bottom of the visible rectangle, and the element extends
                // above the visible area, then move the visible area up until the bottom of
                // the element is visible, but without extending beyond the top of the
                // adorned element.
                if (visible.Height < RenderSize.Height)
                {
                    // Slide the area up so its bottom still meets the overlay's bottom, but never
                    // above 0, the adorned element's top.
                    visible.Y = Math.Max(0, visible.Bottom - RenderSize.Height);
                }

                // Still too short after sliding, so grow it to the overlay height, capped at the
                // adorned element height.
                if (visible.Height < RenderSize.Height)
                {
                    Size adornedSize = AdornedElement.RenderSize;
                    visible.Height = Math.Min(adornedSize.Height, RenderSize.Height);
                }

                // And if we're at right of the adorned region, adjust similarly.
                if (visible.Width < RenderSize.Width)
                {
                    visible.X = Math.Max(0, visible.Right - RenderSize.Width);
                }

                if (visible.Width < RenderSize.Width)
                {
                    Size adornedSize = AdornedElement.RenderSize;
                    visible.Width = Math.Min(adornedSize.Width, RenderSize.Width);
                }
            }


            // Centre the overlay in the area; a negative offset centres an overlay larger than the
            // area.
            double locationX = visible.Left + 0.5 * (visible.Width - RenderSize.Width);
            double locationY = visible.Top + 0.5 * (visible.Height - RenderSize.Height);

            // Translation is applied before the base transform, so the offsets are in the adorned
            // element's own coordinates.
            GeneralTransformGroup group = new GeneralTransformGroup
            {
                Children =
                {
                    new TranslateTransform(locationX, locationY),
                    base.GetDesiredTransform(transform),
                }
            };

            return group;
        }

        /// <summary>
        /// Specify the region to which within which the decoration should be placed.
        /// </summary>
        public Rect VisibleRectangle { get; set; }

        #endregion

        /// <summary>
        /// On MouseLeftButtonDown
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A single error is already fully shown, so only several errors open the message box
            // and handle the click.
            if (SheetItemView.ErrorMessageCount > 1)
            {
                ThemedMessageBox.Show(Window.GetWindow(AdornedElement), new KaluzaException(SheetItemView.ErrorMessages));
                e.Handled = true;
            }
            base.OnMouseLeftButtonDown(e);
        }
    }
}
