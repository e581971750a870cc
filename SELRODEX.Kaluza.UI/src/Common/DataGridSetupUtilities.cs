namespace SELRODEX.Kaluza.UI.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using SELRODEX.Kaluza.UI.Common.Resources;

    /// <summary>
    /// <see cref="DataGridSetup" /> attached property utilities.
    /// </summary>
    public static class DataGridSetupUtilities
    {
        /// <summary>
        /// Creates the <see cref="DataTrigger" /> for a gray <see cref="TextBox" />.
        /// </summary>
        /// <param name="binding">binding object used for attached a gray TextBox.</param>
        /// <param name="value">attached property.</param>
        /// <returns>trigger used for attached a gray TextBox.</returns>
        public static DataTrigger CreateGrayTextBoxTrigger(BindingBase binding, bool value)
        {
            // Background and foreground use the same brush, so the text blends into the
            // background.
            return new DataTrigger()
            {
                Binding = binding,
                Value = value,
                Setters =
                {
                    new Setter(Control.BackgroundProperty, AllStyles.FindGlobalResource<Brush>(SystemColors.ControlBrushKey)),
                    new Setter(Control.ForegroundProperty, AllStyles.FindGlobalResource<Brush>(SystemColors.ControlBrushKey)),
                    new Setter(TextBoxBase.IsReadOnlyProperty, true),
                    new Setter(UIElement.IsEnabledProperty, false),
                    new Setter(UIElement.FocusableProperty, false),
                    new Setter(FrameworkElement.MarginProperty, new Thickness(0)),
                }
            };
        }

        /// <summary>
        /// Creates the <see cref="DataTrigger" /> for a gray <see cref="TextBlock" />.
        /// </summary>
        /// <param name="binding">binding object used for attached a gray TextBlock.</param>
        /// <param name="value">attached property.</param>
        /// <returns>trigger used for attached a gray TextBlock.</returns>
        public static DataTrigger CreateGrayTextBlockTrigger(BindingBase binding, bool value)
        {
            // Same gray look for text blocks; stretching vertically lets the background fill the
            // cell height.
            return new DataTrigger()
            {
                Binding = binding,
                Value = value,
                Setters =
                {
                    new Setter(TextBlock.BackgroundProperty, AllStyles.FindGlobalResource<Brush>(SystemColors.ControlBrushKey)),
                    new Setter(TextBlock.ForegroundProperty, AllStyles.FindGlobalResource<Brush>(SystemColors.ControlBrushKey)),
                    new Setter(UIElement.IsEnabledProperty, false),
                    new Setter(UIElement.FocusableProperty, false),
                    new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                    new Setter(FrameworkElement.MarginProperty, new Thickness(0)),
                }
            };
        }

        /// <summary>
        /// Creates the <see cref="DataTrigger" /> for a gray <see cref="DataGridCell" />.
        /// </summary>
        /// <param name="binding">binding object used for attached a gray DataGridCell.</param>
        /// <param name="value">attached property.</param>
        /// <returns>trigger used for attached a gray DataGridCell.</returns>
        public static DataTrigger CreateGrayDataGridCellTrigger(BindingBase binding, bool value)
        {
            // Cells only get a border brush; their content is left to the text triggers.
            return new DataTrigger()
            {
                Binding = binding,
                Value = value,
                Setters =
                {
                    new Setter(UIElement.FocusableProperty, false),
                    new Setter(UIElement.IsEnabledProperty, false),
                    new Setter(Control.PaddingProperty, new Thickness(0)),
                    new Setter(Control.BorderBrushProperty, AllStyles.FindGlobalResource<Brush>(SystemColors.ControlBrushKey)),
                }
            };
        }
    }
}
