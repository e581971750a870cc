/*
 * Provides the base for text-entry controls whose text is parsed into a typed Value and is
 * highlighted in an error colour while it does not parse. Subclasses supply TryParse and
 * FormatValueForDisplay and assign the TextBox they host; the TextBox setter wires that box's
 * focus, text and enabled events. Typed text stays only in the box until it is committed by
 * Return, focus loss or a subclass call. CommitValue stores the parsed result in Value when valid,
 * then always rewrites the text from Value, so invalid text is discarded. Each Value change raises
 * a bubbling ValueChanged routed event and refreshes the text, and Escape restores the text from
 * Value.
 */
using SELRODEX.Kaluza.UI.Common.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    public abstract class InvalidControl<T> : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty = Register("IsReadOnly", typeof(bool), typeof(InvalidControl<T>), false, OnIsReadOnlyChanged);

        /// <summary>
        /// Defaults to 16 * 1024 = 16384 characters, copied to the TextBox when one is assigned and
        /// on every change.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = Register("MaxLength", typeof(int), typeof(InvalidControl<T>), 16 * 1024, OnMaxLengthChanged);

        public static readonly DependencyProperty ScrollToEndProperty = Register("ScrollToEnd", typeof(bool), typeof(InvalidControl<T>), false, OnScrollToEndChanged);

        /// <summary>
        /// default(T) is null for both string and double?, the two type arguments used here.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = Register("Value", typeof(T), typeof(InvalidControl<T>), default(T), OnValueChanged);

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<T>), typeof(InvalidControl<T>));

        private TextBox _TextBox;

        /// <summary>
        /// Key handlers sit on the control itself, so keys pressed in the hosted TextBox reach them
        /// by bubbling.
        /// </summary>
        protected InvalidControl()
        {
            KeyDown += InvalidControl_KeyDown;
            KeyUp += InvalidControl_KeyUp;

            SizeChanged += InvalidControl_SizeChanged;
        }

        public TextBox TextBox
        {
            get { return _TextBox; }
            set
            {
                // The old box is detached before the new one is attached, so assigning a box again
                // does not double-subscribe its events.
                if (_TextBox == value)
                    return;

                if (_TextBox != null)
                {
                    _TextBox.LostFocus -= TextBox_LostFocus;
                    _TextBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                    _TextBox.TextChanged -= TextBox_TextChanged;
                    _TextBox.IsEnabledChanged -= TextBox_IsEnabledChanged;
                }

                _TextBox = value;

                if (_TextBox != null)
                {
                    // The property callbacks return early while no box exists, so current values
                    // are pushed here instead.
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Center;
                    _TextBox.MaxLength = MaxLength;
                    _TextBox.IsReadOnly = IsReadOnly;
                    
                    _TextBox.LostFocus += TextBox_LostFocus;
                    _TextBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                    _TextBox.TextChanged += TextBox_TextChanged;
                    _TextBox.IsEnabledChanged += TextBox_IsEnabledChanged;

                    SetTextToValue();
                    Scroll();
                }
            }
        }

        protected Action<object> SetBorderBrush { get; set; }

        protected abstract bool TryParse(string text, out T result);

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Committing again is harmless, because after a commit the text equals the formatting
            // of Value.
            CommitValue();
            Scroll();
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitValue();
            Scroll();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the colour changes on each keystroke; Value stays as it is until a commit.
            SetColor();
        }

        private void TextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetColor();
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private static void OnIsReadOnlyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            InvalidControl<T> owner = obj as InvalidControl<T>;

            if (owner == null || owner.TextBox == null)
                return;

            owner.TextBox.IsReadOnly = owner.IsReadOnly;
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }
        private static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            InvalidControl<T> owner = (InvalidControl<T>)obj;

            if (owner.TextBox == null)
                return;

            owner.TextBox.MaxLength = owner.MaxLength;
        }

        public bool ScrollToEnd
        {
            get { return (bool)GetValue(ScrollToEndProperty); }
            set { SetValue(ScrollToEndProperty, value); }
        }
        /// <summary>
        /// New ScrollToEnd values take effect at the next Scroll call: on focus loss, resize or
        /// TextBox assignment.
        /// </summary>
        private static void OnScrollToEndChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            
        }


        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var owner = (InvalidControl<T>)obj;

            var newValue = (T)e.NewValue;

            // The event is raised before the text is refreshed, so handlers see the new Value
            // while the box still shows the old text.
            owner.RaiseEvent(new RoutedPropertyChangedEventArgs<T>((T)e.OldValue, newValue, ValueChangedEvent));
            
            owner.SetTextToValue();
        }

        public event RoutedPropertyChangedEventHandler<T> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }


        /// <summary>
        /// Every property registered through this binds two-way by default. A callback must always
        /// be passed, because its Invoke is bound when the metadata is built.
        /// </summary>
        protected static DependencyProperty Register(string name, Type type, Type ownerType, object defaultValue, Action<DependencyObject, DependencyPropertyChangedEventArgs> callback)
        {
            return DependencyProperty.Register(name, type, ownerType, new FrameworkPropertyMetadata(defaultValue,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, callback.Invoke));
        }

        /// <summary>
        /// Skips the write when the boxed old and new values are equal, so setting the same value
        /// raises no change callback. Only calls resolved on this type or a subclass go through
        /// this check.
        /// </summary>
        public void SetValue(DependencyProperty property, object value)
        {
            var oldValue = GetValue(property);

            if ((oldValue == null && value == null) || (oldValue != null && oldValue.Equals(value)))
            {
                return;
            }

            base.SetValue(property, value);
        }

        private void InvalidControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits but is left unhandled, so it still bubbles to outer handlers; Escape
            // reverts the text and is handled.
            if (e.Key == Key.Return)
            {
                CommitValue();
            }
            else if (e.Key == Key.Escape)
            {
                SetTextToValue();
                e.Handled = true;
            }
        }

        private void InvalidControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Marks Escape as handled on key-up too, so its release also stops here.
            e.Handled = e.Key == Key.Escape;
        }

        private void InvalidControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Scroll();
        }

        protected void CommitValue()
        {
            if (TextBox != null)
            {
                T result;

                if (TryParse(TextBox.Text, out result))
                {
                    Value = result;
                }
            }

            SetTextToValue();

            if (TextBox != null)
            {
                // Changing UndoLimit clears the TextBox undo stack, and -1 then restores an
                // unlimited one, so undo cannot bring back text from before the commit.
                TextBox.UndoLimit = 0;
                TextBox.UndoLimit = -1;
            }
        }

        protected void SetColor()
        {
            if (TextBox == null)
                return;

            T result;

            var isValid = TryParse(TextBox.Text, out result);

            // UnsetValue removes the local Foreground, so the styled colour returns as soon as the
            // text is valid again.
            TextBox.SetValue(Control.ForegroundProperty, isValid ? DependencyProperty.UnsetValue : AllStyles.FindGlobalResource<Brush>("brErrorHighlight"));

            if (SetBorderBrush != null)
            {
                // While the box is disabled the border is never highlighted, although the
                // foreground still shows invalid text.
                SetBorderBrush(isValid || !TextBox.IsEnabled ? DependencyProperty.UnsetValue : AllStyles.FindGlobalResource<Brush>("brErrorHighlight"));
            }
        }

        protected abstract string FormatValueForDisplay(T value);

        protected void SetTextToValue()
        {
            if (TextBox == null)
                return;

            TextBox.Text = FormatValueForDisplay(Value);
        }

        private void Scroll()
        {
            if (TextBox == null)
                return;

            // With ScrollToEnd a long text shows its end; otherwise the view returns to the start.
            if (ScrollToEnd)
            {
                TextBox.ScrollToHorizontalOffset(double.MaxValue);
            }
            else
            {
                TextBox.ScrollToHome();
            }
        }
    }
}
