/*
 * Draws grey italic placeholder text over a TextBox in the Information table settings search box,
 * using the box's font family and size. The adorner starts visible. Focus events on the text box
 * drive its visibility: gaining focus hides it, and losing focus shows it again only when the box
 * is empty.
 */
using SELRODEX.Kaluza.UI.Common.Resources;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Class to display 'Keywords Filter' as assistive text inside the search textbox in
    /// Information table settings tab page
    /// </summary>
    internal class KeywordFilterAdorner
        : Adorner
    {
        #region Constructors

        public KeywordFilterAdorner(TextBox adornedElement)
        :
            base(adornedElement)
        {
            // Hit testing is turned off so mouse clicks pass through the drawn text to the text
            // box underneath.
            IsHitTestVisible = false;

            // These two handlers are the only thing that toggles visibility after construction, so
            // the text shows from the start whatever the box contains.
            adornedElement.GotKeyboardFocus += AdornedElementGotKeyboardFocus;
            adornedElement.LostKeyboardFocus += AdornedElementLostKeyboardFocus;
        }

        #endregion

        #region Methods

        protected override void OnRender(
            DrawingContext drawingContext)
        {
            Size adornedElementSize = AdornedElementSize;
            Typeface typeface
                =
                    new Typeface(
                        AdornedElement.FontFamily,
                        FontStyles.Italic, FontWeights.Normal, FontStretches.Normal);
            Brush brush
                =
                AllStyles.FindGlobalResource<Brush>(SystemColors.GrayTextBrushKey);
            FormattedText formattedText
                =
                    new FormattedText(
                        Properties.Resources.Sheet_InformationFilterKeywordsAssistiveText,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        AdornedElement.FontSize,
                        brush);

            // The x offset is twice the box's left padding, and y centres the text vertically. For
            // example, a 24-unit-high box with 16-unit text gives y = 0.5 * (24 - 16) = 4.
            drawingContext.DrawText(
                formattedText,
                new Point(2 * AdornedElement.Padding.Left, 0.5 * (adornedElementSize.Height - formattedText.Height)));
        }

        private void AdornedElementGotKeyboardFocus(
            object sender,
            KeyboardFocusChangedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void AdornedElementLostKeyboardFocus(
            object sender,
            KeyboardFocusChangedEventArgs e)
        {
            // The placeholder returns only on an empty box, so typed text is never overdrawn.
            if (string.IsNullOrEmpty(AdornedElement.Text))
            {
                Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base property to give the TextBox type. The cast cannot fail because the
        /// constructor accepts only a TextBox.
        /// </summary>
        public new TextBox AdornedElement
        {
            get { return (TextBox)base.AdornedElement; }
        }

        public Size AdornedElementSize
        {
            get { return AdornedElement.RenderSize; }
        }

        #endregion
    }
}
