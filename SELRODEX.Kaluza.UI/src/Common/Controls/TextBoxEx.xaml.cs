/*
 * Wires a plain text box into the StringControl base, passing the base both the box and an action
 * that recolors the box's border.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    /// <summary>
    /// Interaction logic for TextBoxEx.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class TextBoxEx : StringControl
    {
        public TextBoxEx()
        {
            InitializeComponent();
            TextBox = TextBoxExTextBox;
            SetBorderBrush = brush => TextBoxExTextBox.SetValue(Control.BorderBrushProperty, brush);
        }
    }
}
