/*
 * Edits a minutes-and-seconds TimeSpan through two text boxes, with a popup listing preset times.
 * Typing only recolors the boxes and border: red when the text is not an in-range time. Return,
 * losing focus from both boxes, toggling the drop-down, or picking a preset is what writes Value;
 * each commit rewrites both boxes from Value. While the popup is open, the control listens on the
 * main window for deactivation and outside clicks to close it. Each Value change raises the
 * bubbling ValueChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using SELRODEX.Kaluza.UI.Common.Resources;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    /// <summary>
    /// Interaction logic for TimeControl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class TimeControl
    {
        public TimeControl()
        {
            InitializeComponent();
            // Binds the XAML to this control's own properties, such as ShortcutStrings. The
            // initial text shows the default Value of zero as "0" and "00".
            DataContext = this;
            SetTextToValue();
            // Marks mouse presses inside the popup as handled, so they stop routing once they
            // reach the popup.
            this.popup.PreviewMouseDown += (sender, e) => { e.Handled = true; };
            this.popup.MouseDown += (sender, e) => { e.Handled = true; };
        }

        #region Dependency Properties
        /// <summary>
        /// The MaxValue and MinValue defaults leave the range effectively unbounded until Minimum
        /// or Maximum is set.
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty = Register("Maximum", typeof(TimeSpan), typeof(TimeControl), TimeSpan.MaxValue, MaximumPropertyChanged);
        public TimeSpan Maximum
        {
            get { return (TimeSpan)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }
        private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((TimeControl)obj).SetTextColor();
        }

        public static readonly DependencyProperty MinimumValueProperty = Register("Minimum", typeof(TimeSpan), typeof(TimeControl), TimeSpan.MinValue, MinimumPropertyChanged);
        public TimeSpan Minimum
        {
            get { return (TimeSpan)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }
        private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((TimeControl)obj).SetTextColor();
        }

        public static readonly DependencyProperty ShortcutsProperty = Register("Shortcuts", typeof(IEnumerable<TimeSpan>), typeof(TimeControl), null, ShortcutsPropertyChanged);
        public IEnumerable<TimeSpan> Shortcuts
        {
            get { return (IEnumerable<TimeSpan>)GetValue(ShortcutsProperty); }
            set { SetValue(ShortcutsProperty, value); }
        }
        private static void ShortcutsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var timeControl = (TimeControl)obj;
            // Rebuilds the preset labels from scratch each time Shortcuts is replaced; null clears
            // them. The list is read only at replacement time, so later changes inside the same
            // collection are not seen.
            timeControl.ShortcutStrings.Clear();
            var list = e.NewValue as IEnumerable<TimeSpan>;
            // Each label is the Minutes component, the culture's time separator, then two-digit
            // seconds; 90 seconds becomes "1:30". Only the Minutes component is used, so hours are
            // dropped from the label.
            if (list != null) foreach (var ts in list) timeControl.ShortcutStrings.Add(ts.Minutes.ToString(MinutesFormatString, System.Globalization.CultureInfo.CurrentCulture)
                                                                                     + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator
                                                                                     + ts.Seconds.ToString(SecondsFormatString, System.Globalization.CultureInfo.CurrentCulture));
        }

        private ObservableCollection<string> _ShortcutStrings = new ObservableCollection<string>();
        public ObservableCollection<string> ShortcutStrings
        {
            get { return _ShortcutStrings; }
        }

        public static readonly DependencyProperty ValueProperty = Register("Value", typeof(TimeSpan), typeof(TimeControl), TimeSpan.FromSeconds(0), ValuePropertyChanged);
        public TimeSpan Value
        {
            get { return (TimeSpan)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var tc = (TimeControl)obj;
            // Raises ValueChanged before refreshing the boxes, so handlers see the new Value while
            // the text still shows the old one.
            tc.RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>((TimeSpan)e.OldValue, (TimeSpan)e.NewValue, ValueChangedEvent));
            tc.SetTextToValue();
        }

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<TimeSpan>),
            typeof(TimeControl)
        );
        public event RoutedPropertyChangedEventHandler<TimeSpan> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected static DependencyProperty Register(string name, Type type, Type ownerType, object defaultValue, Action<DependencyObject, DependencyPropertyChangedEventArgs> callback)
        {
            // Every property registered here binds two-way by default, so a binding on Value
            // writes user edits back to the source.
            return DependencyProperty.Register(
                name,
                type,
                ownerType,
                new FrameworkPropertyMetadata(
                    defaultValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(callback)
                )
            );
        }

        /// <summary>
        /// Skips assignments equal to the current value, so setting the same value does not store a
        /// new local value. The hiding applies only when the call is made through TimeControl.
        /// </summary>
        public new void SetValue(DependencyProperty property, object value)
        {
            var oldValue = GetValue(property);
            if ((oldValue == null && value == null) || (oldValue != null && oldValue.Equals(value))) return;
            base.SetValue(property, value);
        }
        #endregion

        private void Window_Deactivated(object sender, EventArgs e)
        {
            popup.IsOpen = false;
        }

        private void CloseIfOutsideClick(object sender, RoutedEventArgs e)
        {
            var source = e.OriginalSource as Visual;
            if (source == null)
            {
                popup.IsOpen = false;
                return;
            }
            // Clicks on the toggle button are left to the button itself, so the popup is not
            // closed here and then reopened by the toggle.
            if (ToggleButton.IsAncestorOf(source)) return;

            // A click closes the popup unless it lands inside the popup or the drop-down border.
            if (!popup.IsAncestorOf(source) && !DropDownBorder.IsAncestorOf(source))
                popup.IsOpen = false;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // Subscribing through BeginInvoke runs after the current input event finishes, so the
            // event that opened the popup does not reach CloseIfOutsideClick.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Application.Current.MainWindow.Deactivated += Window_Deactivated;
                Application.Current.MainWindow.PreviewMouseDown += CloseIfOutsideClick;
            }));

        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            // Unsubscribes through the dispatcher as well, so removal is queued after any pending
            // subscription from Popup_Opened.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Application.Current.MainWindow.Deactivated -= Window_Deactivated;
                Application.Current.MainWindow.PreviewMouseDown -= CloseIfOutsideClick;
            }));

        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            SetTextColor();
        }

        private void TimeControl_LostAnyFocus(object sender, RoutedEventArgs e)
        {
            // Commits only when focus has left both boxes; moving focus between minutes and
            // seconds keeps the popup and the text as they are.
            if (!MinutesBox.IsKeyboardFocused && !SecondsBox.IsKeyboardFocused)
            {
                popup.IsOpen = false;
                CommitValue();
            }
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            CommitValue();
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            CommitValue();
        }

        private void MinutesBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Tab without Shift, or Right with the caret at the end of the minutes box, jumps to
            // the seconds box with its text selected.
            if ((e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                || (e.Key == Key.Right && MinutesBox.CaretIndex == MinutesBox.Text.Length))
            {
                SecondsBox.SelectAll();
                SecondsBox.Focus();
                e.Handled = true;
            }
            else CommonKeyDown(sender, e);
        }

        private void MinutesBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing ":" in the minutes box jumps to seconds, and the colon is never inserted.
            if (e.Text == ":")
            {
                SecondsBox.SelectAll();
                SecondsBox.Focus();
                e.Handled = true;
            }
        }

        private void SecondsBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Tab, or Left with the caret at the start of the seconds box, jumps back to the
            // minutes box.
            if ((e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
               || (e.Key == Key.Left && SecondsBox.CaretIndex == 0))
            {
                MinutesBox.SelectAll();
                MinutesBox.Focus();
                e.Handled = true;
            }
            else CommonKeyDown(sender, e);
        }

        private void CommonKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CommitValue();
            }
            else if (e.Key == Key.Escape)
            {
                // Escape throws away the typed text and restores the boxes from Value.
                SetTextToValue();
                e.Handled = true;
            }
        }

        private void CommitValue()
        {
            // Invalid or out-of-range text leaves Value unchanged; either way the boxes are
            // rewritten from Value below.
            if (TextParsesToValidValue())
            {
                var minutes = string.IsNullOrEmpty(MinutesBox.Text.Trim()) ? 0 : int.Parse(MinutesBox.Text, System.Globalization.CultureInfo.CurrentCulture);
                var seconds = string.IsNullOrEmpty(SecondsBox.Text.Trim()) ? 0 : int.Parse(SecondsBox.Text, System.Globalization.CultureInfo.CurrentCulture);
                // Empty boxes count as zero, and seconds may overflow into minutes. For example,
                // "1" and "75" become 2:15, and the boxes are then rewritten as "2" and "15".
                Value = new TimeSpan(0, minutes, seconds);
            }
            SetTextToValue();
        }

        private const string MinutesFormatString = "N0";
        private const string SecondsFormatString = "D2";
        private void SetTextToValue()
        {
            // Minutes come from TotalMinutes, so hours fold into minutes: 1 hour 5 minutes shows
            // "65". Seconds are zero-padded, so 5 shows as "05".
            MinutesBox.Text = ((int)Value.TotalMinutes).ToString(MinutesFormatString, System.Globalization.CultureInfo.InvariantCulture);
            SecondsBox.Text = Value.Seconds.ToString(SecondsFormatString, System.Globalization.CultureInfo.InvariantCulture);
        }

        private bool TextParsesToValidValue()
        {
            var minutes = 0;
            var seconds = 0;
            // Blank boxes count as zero; any other text that is not an integer makes the whole
            // input invalid.
            if ((!string.IsNullOrEmpty(MinutesBox.Text.Trim()) && !int.TryParse(MinutesBox.Text, out minutes))
                || (!string.IsNullOrEmpty(SecondsBox.Text.Trim()) && !int.TryParse(SecondsBox.Text, out seconds)))
            {
                return false;
            }
            var newValue = new TimeSpan(0, minutes, seconds);
            // Both bounds are inclusive.
            return newValue >= Minimum
                && newValue <= Maximum;
        }

        private void SetTextColor()
        {
            if (TextParsesToValidValue())
            {
                // Clearing the local values lets the XAML styles supply the normal border and text
                // colors again.
                border.ClearValue(Border.BorderBrushProperty);
                MinutesBox.ClearValue(TextBox.ForegroundProperty);
                SecondsBox.ClearValue(TextBox.ForegroundProperty);
                return;
            }

            // Invalid input paints both boxes and the border with the global brErrorHighlight
            // brush.
            var highlightBrush = AllStyles.FindGlobalResource<Brush>("brErrorHighlight");
            MinutesBox.Foreground = highlightBrush;
            SecondsBox.Foreground = highlightBrush;
            border.BorderBrush = highlightBrush;
        }

        private void TextBlockBorderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Accepts either the clicked TextBlock itself or a container holding one; if no
            // TextBlock is found, nothing happens.
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                var depObject = sender as DependencyObject;
                if (depObject == null) return;
                textBlock = depObject.FindVisualChild<TextBlock>();
                if (textBlock == null) return;
            }

            // Splits a preset label back on the culture's time separator, so "1:30" becomes 1
            // minute 30 seconds.
            var parts = textBlock.Text.Split(new[] { System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator }, StringSplitOptions.None);
            Value = new TimeSpan(0, int.Parse(parts[0], System.Globalization.CultureInfo.CurrentCulture), int.Parse(parts[1], System.Globalization.CultureInfo.CurrentCulture));
            popup.IsOpen = false;
            e.Handled = true;
        }
    }
}
