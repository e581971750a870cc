/*
 * Provides an editable combo box for a string value whose drop-down lists the Shortcuts entries
 * that pass the current Validator, in their given order. The list is rebuilt when Shortcuts or
 * Validator changes, and after each Value change the entry equal to Value is selected.
 * ComboBox_Loaded hands the combo's inner TextBox to the base class, which handles typing, error
 * colouring and committing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    public partial class EditableStringComboBox : StringControl
    {
        public static readonly DependencyProperty ShortcutsProperty = Register("Shortcuts", typeof(IEnumerable<string>), typeof(EditableStringComboBox), null, ShortcutsPropertyChanged);
        public IEnumerable<string> Shortcuts
        {
            get { return (IEnumerable<string>)GetValue(ShortcutsProperty); }
            set { SetValue(ShortcutsProperty, value); }
        }

        private static void ShortcutsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((EditableStringComboBox)obj).SetupShortcuts();
        }

        private void SetupShortcuts()
        {
            ShortcutStrings.Clear();

            if (Shortcuts == null)
                return;

            // Each shortcut is checked with the same TryParse used for typed text. With AutoTrim
            // on, the trimmed text is what gets validated, but the untrimmed original is what is
            // listed.
            foreach (var r in Shortcuts)
            {
                var text = FormatValueForDisplay(r);

                string output;

                if (TryParse(text, out output))
                {
                    // Duplicates are not filtered, so when two entries are equal the selection
                    // lands on the first.
                    ShortcutStrings.Add(r);
                }
            }

            SetSelectedToValue();
            SetTextToValue();
        }


        public ObservableCollection<string> ShortcutStrings
        {
            get
            {
                return _ShortcutStrings;
            }
        }
        private ObservableCollection<string> _ShortcutStrings = new ObservableCollection<string>();

        public EditableStringComboBox() : base()
        {
            InitializeComponent();
        }

        protected override void OnValidatorChanged()
        {
            // A different validator can accept or reject different shortcuts, so the list is
            // rebuilt from scratch.
            SetupShortcuts();
        }
        private void ComboBox_CommitHandler(object sender, EventArgs e)
        {
            CommitValue();
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox = VisualTreeUtilities.FindVisualChild<TextBox>(ComboBox);

            SetBorderBrush = (brush) =>
            {
                ComboBox.SetValue(Control.BorderBrushProperty, brush);
            };
        }

        private void ValueChangedHandler(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            SetSelectedToValue();
        }

        private void SetSelectedToValue()
        {
            if (Shortcuts == null)
                return;

            // The match is exact and case-sensitive; a Value not in the list selects nothing (-1).
            this.ComboBox.SelectedIndex = ShortcutStrings.ToList().IndexOf(Value);
        }
    }
}
