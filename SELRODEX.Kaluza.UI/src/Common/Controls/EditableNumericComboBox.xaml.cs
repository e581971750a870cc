/*
 * Provides an editable combo box for a nullable double that offers a drop-down of preset values
 * beside free typing. The preset values are Shortcuts, plus Minimum and Maximum when asked for.
 * SetupShortcuts rounds each one to DecimalPlaces, formats it, and keeps it only if that text
 * parses back as valid and its rounded value is not already listed. The texts go into
 * ShortcutStrings, and each rounded value is mapped to its text in ShortcutMapping. The list is
 * rebuilt when the shortcut properties change, and while the control is loaded also when
 * DecimalPlaces, Minimum or Maximum change. After each Value change the matching entry is
 * selected, while typing, colouring and committing run in the base class through the combo's inner
 * TextBox.
 */
using SELRODEX.Kaluza.UI.Common.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    public partial class EditableNumericComboBox : NumericControl
    {
        /// <summary>
        /// Register is the base helper, so this binds two-way by default; any new collection
        /// triggers a full rebuild of the list, but changes inside an already-set collection do
        /// not.
        /// </summary>
        public static readonly DependencyProperty ShortcutsProperty = Register("Shortcuts", typeof(IEnumerable<double>), typeof(EditableNumericComboBox), null, ShortcutsPropertyChanged);
        public IEnumerable<double> Shortcuts
        {
            get { return (IEnumerable<double>)GetValue(ShortcutsProperty); }
            set { SetValue(ShortcutsProperty, value); }
        }


        /// <summary>
        /// When true, Minimum is put first in the list; it still has to pass TryParse like any
        /// other entry.
        /// </summary>
        public static readonly DependencyProperty IncludeMinimumShortcutProperty = Register("IncludeMinimumShortcut", typeof(bool), typeof(EditableNumericComboBox), false, ShortcutsPropertyChanged);
        public bool IncludeMinimumShortcut
        {
            get { return (bool)GetValue(IncludeMinimumShortcutProperty); }
            set { SetValue(IncludeMinimumShortcutProperty, value); }
        }


        /// <summary>
        /// When true, Maximum is appended after the Shortcuts entries, unless an identical
        /// unrounded value is already among them.
        /// </summary>
        public static readonly DependencyProperty IncludeMaximumShortcutProperty = Register("IncludeMaximumShortcut", typeof(bool), typeof(EditableNumericComboBox), false, ShortcutsPropertyChanged);
        public bool IncludeMaximumShortcut
        {
            get { return (bool)GetValue(IncludeMaximumShortcutProperty); }
            set { SetValue(IncludeMaximumShortcutProperty, value); }
        }



        private static void ShortcutsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((EditableNumericComboBox)obj).SetupShortcuts();
        }

        /// <summary>
        /// Clears and refills the two collections in place rather than replacing them, so anything
        /// bound to ShortcutStrings sees the change through collection notifications.
        /// </summary>
        private void SetupShortcuts()
        {
            ShortcutStrings.Clear();
            ShortcutMapping.Clear();

            // With no Shortcuts the list stays empty even if IncludeMinimumShortcut or
            // IncludeMaximumShortcut is set, and the selection is left untouched.
            if (Shortcuts == null)
                return;

            var set = new List<double>();

            if (IncludeMinimumShortcut && !set.Contains(Minimum))
            {
                set.Add(Minimum);
            }

            set.AddRange(Shortcuts);

            if (IncludeMaximumShortcut && !set.Contains(Maximum))
            {
                set.Add(Maximum);
            }

            foreach (var r in set)
            {
                var original = (double)r;
                // Math.Round uses banker's rounding: with DecimalPlaces 1, 2.25 becomes 2.2 and
                // formats as "2.2" in an en-US culture.
                var rounded = Math.Round(original, DecimalPlaces);
                var text = FormatValueForDisplay(rounded);

                double? result;

                // TryParse drops entries outside Minimum..Maximum. The key check drops later
                // entries that round to an already listed value, e.g. with DecimalPlaces 1 the
                // shortcuts 1.04 and 0.96 both give 1.0, so only the first is kept.
                if (TryParse(text, out result) && !ShortcutMapping.ContainsKey(rounded))
                {
                    ShortcutStrings.Add(text);
                    ShortcutMapping.Add(rounded, text);
                }
            }
            
            // The list and its formatting may have changed, so both the selection and the
            // displayed text are brought back in line with Value.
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
        /// <summary>
        /// Keyed by the rounded value, so it can be looked up directly with a Value produced by
        /// TryParse, which is rounded the same way.
        /// </summary>
        private Dictionary<double, string> ShortcutMapping = new Dictionary<double, string>();
        private ObservableCollection<string> _ShortcutStrings = new ObservableCollection<string>();

        public EditableNumericComboBox() 
        {
            InitializeComponent();
            
            // These properties are registered on NumericControl with their own callbacks, so a
            // descriptor listener is added while the control is loaded to rebuild the shortcuts
            // when any of them changes as well.
            _ShortcutSourceChanged = (s, e) => 
            {
                SetupShortcuts();
            };
            Loaded += (s, e) => SetShortcutListeners(true);
            Unloaded += (s, e) => SetShortcutListeners(false);
        }

        /// <summary>
        /// These are registered with NumericControl as owner, which is why the descriptors below
        /// are looked up for that type.
        /// </summary>
        private static readonly DependencyProperty[] ShortcutSourceProperties = new[] 
        {
            DecimalPlacesProperty, MaximumProperty, MinimumProperty
        };
        private EventHandler _ShortcutSourceChanged;
        /// <summary>
        /// Guards against attaching twice when Loaded fires more than once without an Unloaded in
        /// between.
        /// </summary>
        private bool _ShortcutListenersAttached;

        /// <summary>
        /// DependencyPropertyDescriptor.AddValueChanged keeps a strong reference to the handler, so
        /// listeners are removed on unload. Attaching also rebuilds once, to catch up with changes
        /// made while the control was unloaded.
        /// </summary>
        private void SetShortcutListeners(bool attach)
        {
            if (attach == _ShortcutListenersAttached)
                return;
            _ShortcutListenersAttached = attach;

            foreach (var r in ShortcutSourceProperties)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(r, typeof(NumericControl));
                if (attach)
                    descriptor.AddValueChanged(this, _ShortcutSourceChanged);
                else
                    descriptor.RemoveValueChanged(this, _ShortcutSourceChanged);
            }

            if (attach)
                SetupShortcuts();
        }

        /// <summary>
        /// Parses whatever is in the combo's text into Value, or restores the text from Value if it
        /// does not parse.
        /// </summary>
        private void ComboBox_CommitHandler(object sender, EventArgs e)
        {
            CommitValue();
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigning the base TextBox property wires the focus, text and enabled handlers and
            // writes the current Value into the box.
            TextBox = VisualTreeUtilities.FindVisualChild<TextBox>(ComboBox);

            // Error highlighting goes on the combo box's border rather than the inner text box.
            SetBorderBrush = (brush) =>
            {
                ComboBox.SetValue(Control.BorderBrushProperty, brush);
            };
        }

        private void ValueChangedHandler(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            SetSelectedToValue();
        }

        private void SetSelectedToValue()
        {
            if (Shortcuts == null)
                return;

            // The lookup is by exact double, so a Value set from outside with more digits than
            // DecimalPlaces matches no entry and clears the selection (-1). Typed values match:
            // with DecimalPlaces 1, typing 2.24 commits 2.2.
            this.ComboBox.SelectedIndex = Value != null && ShortcutMapping.ContainsKey((double)Value) ? ShortcutStrings.ToList().IndexOf(ShortcutMapping[(double)Value]) : -1;
        }
    }
}
