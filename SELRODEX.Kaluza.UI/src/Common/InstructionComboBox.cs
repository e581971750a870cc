/*
 * Shows faint, italic placeholder text over a combo box while nothing is selected. The text lives
 * in one TextBlock whose font size is bound to the combo box. Each change to InstructionText
 * rebuilds an adorner around that TextBlock and adds it to the adorner layer. Selection and
 * Visibility changes then toggle the adorner, keeping it shown only while SelectedIndex is -1. The
 * adorner ignores hit tests and sizes itself to the combo box's rendered size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace SELRODEX.Kaluza.UI.Common
{
    public class InstructionComboBox : ComboBox
    {
        /// <summary>
        /// The default is an empty string, so the placeholder shows no text until a value is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty InstructionTextProperty =
          DependencyProperty.Register(
            "InstructionText", // Name
            typeof(string), // Property type
            typeof(InstructionComboBox), // Owner
            new UIPropertyMetadata("")); // Default Value

        /// <summary>
        /// Null until InstructionText first changes; the selection and visibility handlers do
        /// nothing while it is null.
        /// </summary>
        private InstructionAdorner InstructionAdorner;
        private TextBlock InstructionTextBlock;

        public InstructionComboBox()
        {
            // Every adorner built later reuses this same TextBlock; only its Text is replaced.
            InstructionTextBlock = new TextBlock();

            // Binding to this control's FontSize keeps the placeholder the same size as the combo
            // box text when the font size changes.
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath(Control.FontSizeProperty);
            InstructionTextBlock.SetBinding(TextBlock.FontSizeProperty, binding);
            InstructionTextBlock.TextWrapping = TextWrapping.NoWrap;
            InstructionTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            InstructionTextBlock.FontStyle = (FontStyle)new FontStyleConverter().ConvertFromString("Italic");
            InstructionText = "";
        }

        public string InstructionText
        {
            get { return (string)GetValue(InstructionTextProperty); }
            set { SetValue(InstructionTextProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == InstructionTextProperty)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                // The old adorner is removed before a new one is built, so the layer never holds
                // two placeholders from this control.
                if (InstructionAdorner != null)
                {
                    adornerLayer.Remove(InstructionAdorner);
                }

                InstructionTextBlock.Text = (string)e.NewValue;

                InstructionAdorner = new InstructionAdorner(this, InstructionTextBlock);
                // A new adorner starts collapsed if the control is hidden or an item is already
                // selected.
                InstructionAdorner.Visibility = IsVisible && SelectedIndex == -1 ?
                    Visibility.Visible : Visibility.Collapsed;

                adornerLayer.Add(InstructionAdorner);
            }
            else if (e.Property == VisibilityProperty && InstructionAdorner != null)
            {
                // While an item is selected, the adorner stays collapsed whatever the control's
                // Visibility becomes.
                if (SelectedIndex == -1)
                {
                    InstructionAdorner.Visibility = (Visibility)e.NewValue;
                }
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (InstructionAdorner == null)
            {
                return;
            }

            // A SelectedIndex of -1 means no selection, so the placeholder shows; any selection
            // hides it.
            if (SelectedIndex == -1)
            {
                InstructionAdorner.Visibility = Visibility.Visible;
            }
            else
            {
                InstructionAdorner.Visibility = Visibility.Collapsed;
            }
        }
    }

    internal class InstructionAdorner : Adorner
    {
        private readonly ContentPresenter ContentPresenter;

        public InstructionAdorner(UIElement adornedElement, object instruction)
            : base(adornedElement)
        {
            // Clicks pass through the placeholder to the combo box beneath it.
            IsHitTestVisible = false;

            ContentPresenter = new ContentPresenter();
            ContentPresenter.Content = instruction;
            ContentPresenter.Opacity = 0.7;
            // Insets the text by the control's margin and padding plus fixed offsets, and the
            // right side also reserves a vertical scroll bar width plus 1. Example: margin 0 and
            // padding 2 give a left inset of 7 and a top inset of 4.5.
            ContentPresenter.Margin = new Thickness(
                Control.Margin.Left + Control.Padding.Left + 5,
                Control.Margin.Top + Control.Padding.Top + 2.5,
                Control.Margin.Right + Control.Padding.Right + SystemParameters.VerticalScrollBarWidth + 1,
                Control.Margin.Bottom + Control.Padding.Bottom);
        }

        private Control Control
        {
            get { return (Control)AdornedElement; }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return ContentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Reports the combo box's rendered size, ignoring the constraint, so the adorner
            // covers the whole control.
            ContentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The presenter fills the full area, and its margin alone sets where the text appears.
            ContentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
