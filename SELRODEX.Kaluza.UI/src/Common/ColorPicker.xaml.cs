using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Color picker control that allows to pick color patterns.
    /// </summary>
    public partial class ColorPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region constructor
        
        /// <summary>
        /// Default control constructor
        /// </summary>
        public ColorPicker()
        {
            // InitializeComponent must run first because ComboBoxMain is created by it.
            this.InitializeComponent();
            // The combobox binds IsDropDownOpen against the picker itself, so it needs the picker
            // as data context.
            this.ComboBoxMain.DataContext = this;

            // The Mode changed callback does not fire for the default value, so the item source is
            // filled here explicitly.
            SetMode(this, this.Mode);
            var collection = this.UsedColors as System.Collections.Specialized.INotifyCollectionChanged;
            if (collection != null)
            {
                this.AddCollectionChangedEventHandler(collection);
            }
        }

        #endregion
        
        #region events
        
        /// <summary>
        /// Fired if the selected color changes
        /// </summary>
        public event System.Windows.Controls.SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Function that fires the updated selection changed event.
        /// </summary>
        /// <param name="e">
        /// Nearly unused information about the event
        /// </param>
        private void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, e);
            }
        }

        /// <summary>
        /// Handles the selection changed event of the combobox
        /// </summary>
        /// <param name="sender">
        /// Source of the event
        /// </param>
        /// <param name="e">
        /// Information concerning the event
        /// </param>
        private void ComboBoxMain_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var colorWrapper = this.ComboBoxMain.SelectedItem as ColorWrapper;
            if (colorWrapper != null)
            {
                // A null selection in the combobox leaves SelectedItem unchanged, but
                // SelectionChanged is still raised.
                this.SelectedItem = colorWrapper.Color;
            }
            
            this.OnSelectionChanged(e);
        }

        /// <summary>
        /// Fired if the drop down gets opened
        /// </summary>
        public event EventHandler DropDownOpened;

        /// <summary>
        /// Function that fires the updated drop down opened event.
        /// </summary>
        /// <param name="e">
        /// Nearly unused information about the event
        /// </param>
        private void OnDropDownOpened(EventArgs e)
        {
            if (this.DropDownOpened != null)
            {
                this.DropDownOpened(this, e);
            }
        }

        /// <summary>
        /// Handling of the dropdown opened event
        /// </summary>
        /// <param name="sender">
        /// Source of the event
        /// </param>
        /// <param name="e">
        /// Information concerning the event
        /// </param>
        private void ComboBoxMain_DropDownOpened(object sender, EventArgs e)
        {
            this.OnDropDownOpened(e);
        }

        /// <summary>
        /// Event raised when a value of one of the public properties changed.
        /// </summary>
        /// <remarks>
        /// This event is needed for the data binding i.e. the display of 
        /// selected item in picker. 
        /// </remarks>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="property">
        /// name of the property that has been changed
        /// </param>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        #endregion
        
        #region private members
        
        /// <summary>
        /// Updateable collection of source colors for speedy update of the list
        /// and an efficient access to already created colors.
        /// </summary>
        private UpdateableCollection<ColorPattern, ColorWrapper> SourceColors = new UpdateableCollection<ColorPattern, ColorWrapper>(
                   ColorPalette.SortedColors,
                   (CP, CW) => CW.Color == CP,
                   CP => new ColorWrapper(CP)
            );

        #endregion
        
        #region public properties
        
        #region dependency properties
        
        #region Mode

        /// <summary>
        /// Identification of the <see cref="Mode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(
                "Mode",
                typeof(ColorMode),
                typeof(ColorPicker),
                    new FrameworkPropertyMetadata(
                        ColorMode.Colors,
                        ModeChanged,
                        CoerceMode),
                ValidateMode);

        /// <summary>
        /// Gets or sets the mode of the color picker.
        /// </summary>
        public ColorMode Mode
        {
            get
            {
                return (ColorMode)GetValue(ModeProperty);
            }

            set
            {
                SetValue(ModeProperty, value);
            }
        }

        #region Mode Helper Functions

        /// <summary>
        /// Set the mode of the control to either a colorpattern or a color combobox.
        /// </summary>
        /// <param name="sender">
        /// Dependency object that is changing its value
        /// </param>
        /// <param name="value">
        /// New value
        /// </param>
        /// <returns>
        /// Possibly updated value
        /// </returns>
        private static object CoerceMode(DependencyObject sender, object value)
        {
            // Accepts a ColorMode directly or a case-insensitive name string such as
            // "colorpatterns"; everything else ends in ArgumentException.
            if (value is ColorMode)
            {
                return value;
            }

            string modeString;
            try
            {
                modeString = (string)value;
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("Input to Mode must be a ColorMode");
            }

            if (string.IsNullOrEmpty(modeString))
            {
                throw new ArgumentException("Input to Mode must be a ColorMode");
            }
            
            object enumValue = null;
            try
            {
                enumValue = Enum.Parse(typeof(ColorMode), modeString, true);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException("Input to Mode must be a ColorMode");
            }

            return enumValue;
        }

        /// <summary>
        /// Return if the assigned value is valid acording to shape rules.
        /// </summary>
        /// <param name="o">
        /// Proposed value of the property
        /// </param>
        /// <returns>
        /// True if value is a ColorMode, false otherwise
        /// </returns>
        private static bool ValidateMode(object o)
        {
            try
            {
                // Validation reuses coercion, so a value is valid exactly when CoerceMode would
                // not throw.
                CoerceMode(null, o);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Handler for the event of the mode changing.
        /// </summary>
        /// <param name="sender">
        /// Dependency object that is changing its value
        /// </param>
        /// <param name="e">
        /// Information about the event
        /// </param>
        private static void ModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)sender;
            SetMode(picker, (ColorMode)e.NewValue);
        }

        /// <summary>
        /// Update the combo box item source based on the mode of the combobox
        /// </summary>
        /// <param name="picker">
        /// Color picker where the items source changed
        /// </param>
        /// <param name="mode">
        /// New mode
        /// </param>
        private static void SetMode(ColorPicker picker, ColorMode mode)
        {
            // Any ColorMode other than Colors and ColorPatterns throws here.
            if (mode == ColorMode.Colors)
            {
                picker.SourceColors.SourceCollection = ColorPalette.SortedColors;
            }
            else if (mode == ColorMode.ColorPatterns)
            {
                picker.SourceColors.SourceCollection = ColorPalette.SortedPatternedColors;
            }
            else
            {
                throw new NotImplementedException();
            }
            // Update must run before the ItemsSource assignment so the combobox sees the wrappers
            // for the new source.
            picker.SourceColors.Update();
            picker.ComboBoxMain.ItemsSource = picker.SourceColors;
        }

        #endregion

        /// <summary>
        /// Set the source colors for the combobox
        /// </summary>
        /// <param name="picker">
        /// Colorpicker where to set the source colors
        /// </param>
        /// <param name="sourceColors">
        /// Source colors that will be displayed within that colorpicker
        /// </param>
        public static void SetSourceColors(ColorPicker picker, IEnumerable<ColorPattern> sourceColors)
        {
            // This replaces the palette chosen by Mode until Mode changes again; a later mode
            // change overwrites it.
            picker.SourceColors.SourceCollection = sourceColors;
            picker.SourceColors.Update();
            picker.ComboBoxMain.ItemsSource = picker.SourceColors;
        }

        #endregion
        
        #region IsDropdownOpen

        /// <summary>
        /// Dependency property to identify the value of <see cref="IsDropDownOpen"/>.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
                DependencyProperty.Register(
                    "IsDropDownOpen",
                    typeof(bool),
                    typeof(ColorPicker),
                    new UIPropertyMetadata(
                        false,
                        IsDropDownOpenChanged,
                        CoerceDropDownChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the drop down is open
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            { 
                return (bool)GetValue(IsDropDownOpenProperty);
            }

            set
            {
                SetValue(IsDropDownOpenProperty, value);
            }
        }
        
        /// <summary>
        /// Function that assures that IsDropdownOpen is never set to null
        /// </summary>
        /// <param name="d">
        /// Dependency object whose dependency property is changed
        /// </param>
        /// <param name="value">
        /// New value of the property
        /// </param>
        /// <returns>
        /// Possibly updated value
        /// </returns>
        private static object CoerceDropDownChanged(DependencyObject d, object value)
        {
            // A null value is coerced to false; any other non-bool value is coerced to false as
            // well.
            if (value == null)
            {
                return false;
            }

            if (value is bool)
            {
                return value;
            }

            return false;
        }

        /// <summary>
        /// Handles the isdropdownopen changed event
        /// </summary>
        /// <param name="sender">
        /// Dependency object who's dependency property changed
        /// </param>
        /// <param name="e">
        /// Event arguments
        /// </param>
        private static void IsDropDownOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var colorPicker = sender as ColorPicker;
            if (colorPicker != null)
            {
                // The combobox binds IsDropDownOpen TwoWay to this property, so the target is
                // pushed explicitly. If that binding is replaced or removed, binding is null and
                // the next line throws.
                BindingExpression binding = colorPicker.ComboBoxMain.GetBindingExpression(ComboBox.IsDropDownOpenProperty);
                binding.UpdateTarget();
            }
        }
        
        #endregion
        
        #region SelectedItemProperty
        /// <summary>
        /// DependencyProperty for <see cref="SelectedItem"/>.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(object),
                typeof(ColorPicker),
                    new FrameworkPropertyMetadata(
                        default(ColorPattern),
                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        SelectedItemChanged),
                ValidateSelectedItem);

        /// <summary>
        /// Gets or sets the color picker's currently selected color or color pattern.
        /// </summary>
        /// <remarks>
        /// The type of the SelectedItem is defined by the mode of the control, either a patterned color or a color.
        /// </remarks>
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }

            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Update the interface because the selected color changed.
        /// </summary>
        /// <param name="sender">
        /// Dependency object whose dependency property changed
        /// </param>
        /// <param name="e">
        /// Event arguments
        /// </param>
        private static void SelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender as ColorPicker != null)
            {
                ColorPicker colorPicker = (ColorPicker)sender;

                try
                {
                    // A null SelectedItem casts to a null pattern and matches no wrapper; a
                    // pattern missing from the current source also selects nothing.
                    var selected = (ColorPattern)colorPicker.SelectedItem;
                    ColorWrapper matchingWrapper = colorPicker.SourceColors.FirstOrDefault(CW => CW.Color == selected);
                    colorPicker.ComboBoxMain.SelectedItem = matchingWrapper;
                }
                catch
                {
                    // The given selected item value is unkown, the control has to react.
                    colorPicker.ComboBoxMain.SelectedItem = null;
                }
                finally
                {
                    // SelectedColorWrapper has no setter, so listeners are told to re-read it
                    // after every selection change, whether or not matching succeeded.
                    colorPicker.OnPropertyChanged("SelectedColorWrapper");
                }
            }
        }

        /// <summary>
        /// Validate the given selected item
        /// </summary>
        /// <param name="item">
        /// Item that gets applied to the selected item
        /// </param>
        /// <returns>
        /// True if the type of the item is correct
        /// </returns>
        private static bool ValidateSelectedItem(object item)
        {
            // Only ColorPattern or null is accepted, so a plain Color assigned to SelectedItem is
            // rejected.
            return item is ColorPattern || item == null;
        }

        /// <summary>
        /// Get the ColorWrapper as represented and actually selected within the combobox.
        /// </summary>
        /// <returns>
        /// ColorWrapper that is currently selected within the combobox
        /// </returns>
        public ColorWrapper SelectedColorWrapper
        {
            get
            {
                // When the selected pattern is not in the list, a temporary wrapper is built so
                // the selection can still be displayed; its used state is never updated.
                if (this.ComboBoxMain.SelectedItem != null)
                {
                    return this.ComboBoxMain.SelectedItem as ColorWrapper;
                }
                else if (this.SelectedItem is ColorPattern)
                {
                    return new ColorWrapper((ColorPattern)this.SelectedItem);
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
        
        #region UsedColorsProperty
        /// <summary>
        /// DependencyProperty for <see cref="UsedColors"/>.
        /// </summary>
        public static readonly DependencyProperty UsedColorsProperty =
            DependencyProperty.Register(
                "UsedColors",
                typeof(IEnumerable<ColorPattern>),
                typeof(ColorPicker),
                    new UIPropertyMetadata(
                        null,
                        UsedColorsChanged));

        /// <summary>
        /// Gets or sets a list of colors already used by the set of channels.
        /// </summary>
        public IEnumerable<ColorPattern> UsedColors
        {
            get
            {
                return (IEnumerable<ColorPattern>)GetValue(UsedColorsProperty);
            }

            set
            {
                SetValue(UsedColorsProperty, value);
            }
        }

        /// <summary>
        /// Update the used colors indication of the control.
        /// </summary>
        /// <param name="sender">
        /// Dependency object whose dependency property changed
        /// </param>
        /// <param name="e">
        /// Event arguments
        /// </param>
        private static void UsedColorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)sender;

            // Detaching from the old collection first prevents a replaced list from still driving
            // updates.
            var oldCollection = e.OldValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (oldCollection != null)
            {
                picker.RemoveCollectionChangedEventHandler(oldCollection);
            }

            var newCollection = e.NewValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (newCollection != null)
            {
                picker.AddCollectionChangedEventHandler(newCollection);
            }

            // Setting UsedColors to null leaves the previous used markers on the wrappers.
            if (e.NewValue != null)
            {
                foreach (var cpw in picker.SourceColors)
                {
                    cpw.UpdateIsUsed(e.NewValue as IEnumerable<ColorPattern>);
                }
            }
        }

        /// <summary>
        /// Add collection changed event handler to the given collection.
        /// </summary>
        /// <param name="collection">
        /// Collection where to add the event handler
        /// </param>
        private void AddCollectionChangedEventHandler(System.Collections.Specialized.INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.Collection_CollectionChanged);
        }

        /// <summary>
        /// Remove collection changed event handler from the given collection.
        /// </summary>
        /// <param name="collection">
        /// Collection from which to remove the event handler.
        /// </param>
        private void RemoveCollectionChangedEventHandler(System.Collections.Specialized.INotifyCollectionChanged collection)
        {
            // Removing a new delegate instance works because delegate equality compares target and
            // method.
            collection.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.Collection_CollectionChanged);
        }

        /// <summary>
        /// Handles the changed event of the collection.
        /// </summary>
        /// <param name="sender">
        /// Collection that sent the message
        /// </param>
        /// <param name="e">
        /// Details about the message
        /// </param>
        private void Collection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var cpw in this.SourceColors)
            {
                // UpdateIsUsed enumerates this collection, so a UsedColors of null here would
                // throw.
                cpw.UpdateIsUsed(this.UsedColors);
            }
        }

        #endregion
        
        #region InfoToolTip
        /// <summary>
        /// Identification of the <see cref="InfoToolTip"/> dependancy property.
        /// </summary>
        public static readonly DependencyProperty InfoToolTipProperty =
            DependencyProperty.Register(
                "InfoToolTip",
                typeof(string),
                typeof(ColorPicker),
                    new UIPropertyMetadata(
                        SELRODEX.Kaluza.UI.Properties.Resources.Common_ColorPickerInformationToolTip));

        /// <summary>
        /// Gets or sets the tooltip associated to the color picker.
        /// </summary>
        public string InfoToolTip
        {
            get
            {
                return (string)GetValue(InfoToolTipProperty);
            }

            set
            {
                SetValue(InfoToolTipProperty, value);
            }
        }
        #endregion

        #region IsToggleButtonFocusable

        /// <summary>
        /// Dependency property to identify the value of <see cref="IsToggleButtonFocusable"/>.
        /// </summary>
        public static readonly DependencyProperty IsToggleButtonFocusableProperty =
                DependencyProperty.Register(
                    "IsToggleButtonFocusable",
                    typeof(bool),
                    typeof(ColorPicker),
                    new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether the toggle button is focusable
        /// </summary>
        /// <remark>
        /// For the color picker it is important not to accept focus for the toggle button.
        /// If the toggle button gets focus, the wrong selection is drawn after the control got collapsed to a lower height and expanded to the original height
        /// </remark>
        public bool IsToggleButtonFocusable
        {
            get { return (bool)GetValue(IsToggleButtonFocusableProperty); }
            set { SetValue(IsToggleButtonFocusableProperty, value); }
        }

        #endregion
        
        #endregion
        
        #endregion
    }
}
