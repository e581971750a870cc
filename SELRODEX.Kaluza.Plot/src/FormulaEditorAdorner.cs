using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    public class FormulaEditorAdorner: Adorner
    {
        /// <summary>
        /// The amount by which the superscripted formula is scaled
        /// relative to the Adorned elment font size.
        /// </summary>
        public static readonly double AdornedElementFontScale = 0.85;

        public FormulaEditorAdorner(TextBox adornedElement)
            : base(adornedElement)
        {
            // The hint text must not catch the mouse, so clicks reach the text box underneath.
            IsHitTestVisible = false;
            // Visibility is set here because TextChanged fires only on later edits, not for text
            // already in the box.
            UpdateVisibility();
            adornedElement.TextChanged += new TextChangedEventHandler(AdornedElementTextChanged);
        }

        public new TextBox AdornedElement => (TextBox) base.AdornedElement;

        public Size AdornedElementSize => AdornedElement.RenderSize;

        private FormattedText AssistiveText
        {
            get
            {
                // Create the Typeface to match; Italic and 85% the size of the AdornedElement
                Typeface typeface = new Typeface(AdornedElement.FontFamily, FontStyles.Italic, FontWeights.Normal, FontStretches.Normal);

                // Create the FormatedText to appear in the editor element, using the
                // Typeface to match and 85% the size of the AdornedElement.
                FormattedText result = new FormattedText(PlotConstants.FormulaEditorHelpText, global::System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, AdornedElement.FontSize * AdornedElementFontScale, SystemColors.GrayTextBrush);

                // Ensure that the text is properlty clipped to the renderable area of the
                // AdornedElement. The following code first ensures that space is calculated
                // to respect the Offset. Since FormattedText creates the FormattedText
                // without wrapping, if the text is too long, then we merely convert it
                // into an ellipsized string and set that as the ToolTip of the AdornedElement.
                double space = Math.Max(AdornedElementSize.Width - Offset, 0.0);
                // The tooltip is cleared only when the hint fits, so a stale tooltip from an
                // earlier, narrower size does not remain.
                if (result.Width <= space)
                {
                    AdornedElement.ClearValue(FrameworkElement.ToolTipProperty);
                }
                else
                {
                    // Force the LineHeight to that which was originally calculated.
                    result.MaxTextHeight = result.Height;

                    // Restrict maximium text width to space available. This has the
                    // effect of evaluating text trimming.
                    result.MaxTextWidth = space;
                    result.Trimming = TextTrimming.CharacterEllipsis;

                    // Update the ToolTip property of the AdornedElement
                    // to have the value of the too-long assistive text.
                    AdornedElement.ToolTip = result.Text;
                }

                return result;
            }
        }

        private double Offset
        {
            get
            {
                // NOTE: The 6.0 value added to the calculated Offset is
                // to account for the length of the vertical navigation
                // arrow as well as an epsilon to help assure visibility
                // of the assistive text.
                return (2.0 * AdornedElement.Padding.Left) + 6.0;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            FormattedText text = AssistiveText;
            double x = Offset;
            // Centers the hint vertically; for a 24-unit-high box and a 14-unit text height, y =
            // 5.
            double y = 0.5 * (AdornedElementSize.Height - text.Height);
            drawingContext.DrawText(text, new Point(x, y));
        }

        private void UpdateVisibility()
        {
            // The hint shows only while the box is empty.
            Visibility = (AdornedElement.Text.Length == 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AdornedElementTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateVisibility();
        }
    }
}
