/*
 * Code-behind for a WPF pane that edits a list of parameters, with one row per item in icParams
 * and editable name, description, detector, source-type and signal-measurement fields. As the user
 * types, each field is checked through ParameterPresenter, and a shared popup shows any error
 * beside the field. When a field loses focus or the user presses Return, the value goes to a
 * presenter method, and the field reloads from its binding when the edit is refused. Each commit
 * plays a short fade of a bitmap snapshot on the overlay image Animator. Rows with invalid
 * parameters can be swapped for a valid loaded one: Old and New are set in ResolveCommitted,
 * animated by DoAnimation, and applied and cleared in Board_Completed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;


namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Interaction logic for ParameterView.xaml
    /// </summary>
    public partial class ParameterView : BaseView, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to false. The expand button toggles it, and ModelChanged forces it back to
        /// false when there are no parameters to show.
        /// </summary>
        public static readonly DependencyProperty ShowDetailsProperty = DependencyProperty.Register("ShowDetails", typeof(bool), typeof(ParameterView), new UIPropertyMetadata(false));
        /// <summary>
        /// Defaults to false, and ModelChanged forces it back to false when there are no parameters
        /// to show.
        /// </summary>
        public static readonly DependencyProperty ShowSignalMeasurementPreferencesProperty = DependencyProperty.Register("ShowSignalMeasurementPreferences", typeof(bool), typeof(ParameterView), new UIPropertyMetadata(false));

        /// <summary>
        /// One popup serves every field. UpdateValidationMessage moves it to the control that
        /// raised the error, and its text follows ValidationMessage through the binding set up in
        /// the constructor.
        /// </summary>
        private Popup PopErrorMessage = new Popup();
        private string _ValidationMessage = "";
        /// <summary>
        /// The invalid parameter being resolved. ResolveCommitted sets it, DoAnimation and
        /// Board_Completed read it, and both paths reset it to null.
        /// </summary>
        private ObservableParameter Old;
        /// <summary>
        /// The valid parameter chosen as the replacement for Old. It stays null when nothing
        /// matching was selected, and then no animation or replacement happens.
        /// </summary>
        private ObservableParameter New;
        /// <summary>
        /// InvalidParam_KeyDown sets this and InvalidParam_KeyUp clears it, so a KeyUp acts only
        /// when the same element also saw the matching KeyDown.
        /// </summary>
        private bool InvalidParamKeyDown; // Prevent key up bubbling
        /// <summary>
        /// Set when Escape is pressed in the resolve drop-down, so the DropDownClosed that follows
        /// skips the commit exactly once and then resets the flag.
        /// </summary>
        private bool EscapeHit;
        /// <summary>
        /// Backing field for MaxGridWidth, which BaseView_SizeChanged keeps equal to the view's
        /// ActualWidth.
        /// </summary>
        private double _MaxGridWidth;

        public double MaxGridWidth
        {
            get 
            {
                return _MaxGridWidth;
            }
            set
            {
                // Notifies only on a real change, so size events that report the same width do not
                // refresh the bindings again.
                if (_MaxGridWidth != value)
                {
                    _MaxGridWidth = value;
                    OnNotifyPropertyChanged("MaxGridWidth");
                }
            }
        }


        /// <summary>
        /// Builds the error popup in code. The visual tree is a TextBlock bound to
        /// ValidationMessage, inside a padded border, inside a drop-shadow chrome.
        /// </summary>
        public ParameterView()
        {
            InitializeComponent();
            
            PopErrorMessage.AllowsTransparency = true;
            Themes.SetFontTheme(PopErrorMessage, FontThemes.Standard);
            var border = new Border();
            border.Padding = new Thickness(5);
            border.BorderBrush = new SolidColorBrush(Colors.Black);
            border.BorderThickness = new Thickness(1);
            var tb = new TextBlock();
            var tbb = new Binding();
            // The binding source is this view, so each ValidationMessage assignment raises
            // PropertyChanged and updates the popup text.
            tbb.Source = this;
            tbb.Path = new PropertyPath("ValidationMessage");
            tb.SetBinding(TextBlock.TextProperty, tbb);
            border.Child = tb;
            // The brushes come from the theme resources reachable from this view, which keeps the
            // popup consistent with the rest of the pane.
            tb.Foreground = AllStyles.FindResource<Brush>(this, SystemColors.ControlTextBrushKey);
            border.Background = AllStyles.FindResource<Brush>(this, "brControlGradient");      
            var shadow = new Microsoft.Windows.Themes.SystemDropShadowChrome();
            shadow.Child = border;
            // The right and bottom margins of 4 leave room for the drop shadow inside the
            // transparent popup.
            shadow.Margin = new Thickness(0, 0, 4, 4);
            PopErrorMessage.Child = shadow;
            // With StaysOpen false, the popup closes on its own when the user clicks outside it.
            PopErrorMessage.StaysOpen = false;
            PopErrorMessage.Focusable = false;
            // The popup sits to the right of its target, shifted 5 units further right and 5 units
            // up.
            PopErrorMessage.VerticalOffset = -5;
            PopErrorMessage.HorizontalOffset = 5;
            PopErrorMessage.Placement = PlacementMode.Right;
        }

        /// <summary>
        /// Narrows the base model to AnalysisModel. The cast throws if the linked model is of
        /// another type.
        /// </summary>
        public new AnalysisModel Model
        {
            get
            {
                return (AnalysisModel) base.Model;
            }
        }

        /// <summary>
        /// Narrows the base presenter to ParameterPresenter. Nearly every handler below goes
        /// through this property, so it must be linked before they run.
        /// </summary>
        public new ParameterPresenter Presenter
        {
            get
            {
                return (ParameterPresenter) base.Presenter;
            }
        }

        protected override void OnLinked(System.EventArgs e)
        {
            base.OnLinked(e);
            // The view is its own DataContext, so bindings in the markup resolve against
            // properties such as HasParameters, ShowDetails and MaxGridWidth.
            this.DataContext =  this;
            // The data-set box shares this view's presenter for its attribute handling.
            DataSetBox.AttributesPresenter = Presenter;
        }

        protected override void OnUnlinked(System.EventArgs e)
        {
            base.OnUnlinked(e);
        }

        

        /// <summary>
        /// True when a data set is selected and at least one parameter is valid. With no data set
        /// it is false without looking at the list.
        /// </summary>
        public bool HasValidParameters
        {
            get
            {
                return HasParameters && Presenter.Parameters.Any(P => P.IsValid);
            }
        }

        public bool HasParameters
        {
            get
            {
                // A CurrentDataSetIndex of -1 counts as no data set, and an empty parameter list
                // also counts as having no parameters.
                if (Presenter.CurrentDataSetIndex == -1 || Presenter.Parameters.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True only when parameters exist and none of them are valid. It is false for an empty
        /// list as well as for a list with any valid entry.
        /// </summary>
        public bool HasOnlyInvalidParameters
        {
            get
            {
                return HasParameters && !HasValidParameters;
            }
        }


        /// <summary>
        /// Hides both detail panels when there is nothing to show, then refreshes every computed
        /// property before the base class handles the change.
        /// </summary>
        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            if (!HasParameters)
            {
                ShowDetails = false;
                ShowSignalMeasurementPreferences = false;
            }
            // An empty property name tells WPF bindings that all properties changed, which makes
            // HasParameters, HasValidParameters and HasOnlyInvalidParameters re-evaluate.
            OnNotifyPropertyChanged("");
            base.ModelChanged(e);
        }

        #region Validation

        public string ValidationMessage
        {
            get
            {
                return _ValidationMessage;
            }
            set
            {
                // The setter raises PropertyChanged even when the text is unchanged, so the popup
                // binding always refreshes.
                _ValidationMessage = value;
                OnNotifyPropertyChanged("ValidationMessage");
            }
        }

        /// <summary>
        /// Turns an error case into a message such as the formatted text for a blank name, then
        /// places the popup on the control. ErrorCase.None closes the popup, and any unlisted case
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateValidationMessage(UIElement placementTarget, ErrorCase errorCase, string name)
        {
            if (errorCase != ErrorCase.None)
            {
                string errorText = "";
                switch (errorCase)
                {
                    case ErrorCase.Blank:
                        errorText = Properties.Resources.Parameters_Blank;                        
                        break;

                    case ErrorCase.InvalidCharacters:
                        errorText = Properties.Resources.Parameters_InvalidCharacters;                              
                        break;

                    case ErrorCase.Unique:
                        errorText = Properties.Resources.Parameters_NotUnique;                      
                        break;

                    case ErrorCase.Warning:
                        errorText = Properties.Resources.Parameters_Warning;                     
                        break;

                    case ErrorCase.WhiteSpace:
                        errorText = Properties.Resources.Parameters_Whitespace;                     
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("errorCase");
                }

                // The message comes from the Parameters_ValidationFormat resource, filled with the
                // field label (for example the name label) and the error text chosen above.
                ValidationMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.Parameters_ValidationFormat, name, errorText);
                if (PopErrorMessage.PlacementTarget != placementTarget)
                {                                                           // Popup is not current target            
                    PopErrorMessage.IsOpen = false;                         // Close it immediately
                }                
                PopErrorMessage.PlacementTarget = placementTarget;          // Set the target
                
                if (PopErrorMessage.PlacementTarget.IsKeyboardFocusWithin)    // Open the popup message if it is within the focuesed element (i.e. it will disappear when clicking outside of the interal element e.g clicking outside a textbox)                          
                {
                    PopErrorMessage.IsOpen = true;                
                }
            }
            else
            {
                // The popup is closed for ErrorCase.None, which is how a corrected field clears
                // its message.
                PopErrorMessage.IsOpen = false;
            }
        }

        /// <summary>
        /// Used to create a fade animation marking a change to parameter definitions.
        /// Call CreateFadeAnimation to get the new animation and use normal fold
        /// back logic to start the effect at the correct place
        /// </summary>
        private DoubleAnimation CreateFadeAnimation(FrameworkElement fe, Point p)
        {
            // Fades opacity from 1 to 0 over 150 ms. The caller makes Animator visible and starts
            // the animation on its Opacity property.
            var fadeout = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(150)));
            fadeout.By = 0.1;
            fadeout.Completed += Fadeout_Completed;
            // Snapshots the element at 96 DPI, so one pixel matches one device-independent unit.
            // The size is rounded up, so an element of 120.4 by 22.6 gives a 121 by 23 bitmap.
            var rtb = new RenderTargetBitmap((int) Math.Ceiling(fe.ActualWidth), 
                                             (int) Math.Ceiling(fe.ActualHeight),
                                             96, 96, PixelFormats.Pbgra32);
            rtb.Render(fe);
            // p is the screen position of the element's top-left corner, captured by the caller.
            // Converting it to canvas coordinates puts the snapshot exactly over the control.
            Point ptPlace = canvasAnimation.PointFromScreen(p);
            // Stops any running overlay or row animation before the overlay gets its new image, so
            // two effects never share the overlay.
            ClearAnimations();
            Animator.Source = rtb;
            Animator.Width = rtb.Width;
            Animator.Height = rtb.Height;
            Canvas.SetLeft(Animator, ptPlace.X);
            Canvas.SetTop(Animator, ptPlace.Y);
            return fadeout;
        }

        /// <summary>
        /// Hides the overlay once the fade ends and removes any leftover animations.
        /// </summary>
        private void Fadeout_Completed(object sender, EventArgs e)
        {
            Animator.Visibility = System.Windows.Visibility.Hidden;
            ClearAnimations();
            AnimationClock ac = sender as AnimationClock;
            ac.Completed -= Fadeout_Completed;
        }

        #endregion
        #region General

        /// <summary>
        /// Commits a name edit. The same method also handles Return, where it is called with a null
        /// event argument.
        /// </summary>
        private void Name_LostFocus(object sender, RoutedEventArgs e)
        {
            if (PopErrorMessage.IsOpen)
            {
                PopErrorMessage.IsOpen = false;
            }
            TextBox tb = sender as TextBox;

            // Hidden text boxes are skipped, so no commit or animation runs for a row that is not
            // on screen.
            if (!tb.IsVisible)
            {
                return;
            }
            // The position is read before the presenter call, and the fade snapshot is placed at
            // this point.
            Point pt = tb.PointToScreen(new Point(0, 0));
            // The name is trimmed before it is passed on, so " Gain " is committed as "Gain".
            bool revertState = Presenter.NameLostFocus(ParamFromControl(sender) as ObservableParameter, tb.Text.Trim());

            // When the presenter returns false, the box reloads the stored name from its source,
            // dropping the typed text. The validation state is then rebuilt from that stored name.
            if (!revertState)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                              (tb, TextBox.TextProperty);
                bindingExp.UpdateTarget();
                var pm = ParamFromControl(sender) as ObservableParameter;
                pm.ValidationState = Presenter.ValidateName(pm, pm.Name);                
            }

            // The fade runs whether or not the edit was accepted.
            DoubleAnimation fadeout = CreateFadeAnimation(tb, pt);

            // Start the animation
            Animator.Visibility = System.Windows.Visibility.Visible;
            Animator.BeginAnimation(Canvas.OpacityProperty, fadeout);
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;

            // && binds tighter than ||, so this returns when the event reports zero changes or the
            // box is hidden. A null event argument alone does not return.
            if (e != null && e.Changes != null && e.Changes.Count == 0 || !tb.IsVisible) //only change the validation message whe the users have made changes to the texts
            {
                return;
            }
            var pm = ParamFromControl(sender) as ObservableParameter;
            // Invalid parameters, which are waiting for resolution, skip live validation.
            if (!pm.IsValid) return;
            // The trimmed text is checked against the presenter's name rules. The resulting state
            // goes onto the parameter, and its error case drives the popup.
            ValidationState state = Presenter.ValidateName(pm, tb.Text.Trim());
            pm.ValidationState = state;
            UpdateValidationMessage(tb, state.ErrorCase, Properties.Resources.Parameters_NameText);
        }

        /// <summary>
        /// Return commits as a lost focus would and then tabs to the next control. Escape reloads
        /// the text from its binding, discarding the edit.
        /// </summary>
        private void ParamName_KeyDown(object sender, KeyEventArgs e)
        {
            // The following prevents the routed event (bubbling) from causing changes to selected row etc.
            if (e.Key == Key.Return)
            {
                Name_LostFocus(sender, null);
                FocusNext(sender as FrameworkElement);
            }
            else if (e.Key == Key.Escape)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                                                   ((TextBox)sender, TextBox.TextProperty);
                bindingExp.UpdateTarget();
            }
        }
        

        /// <summary>
        /// Commits a description edit the same way Name_LostFocus does. It also restores the
        /// default TextBox style, which removes any error style set while typing.
        /// </summary>
        private void Description_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (!tb.IsVisible)
            {
                return;
            }
            Point pt = tb.PointToScreen(new Point(0, 0));
            // The presenter receives the row's item untyped. A false result reloads the text from
            // its source.
            bool revertState = Presenter.DescriptionLostFocus(ParamFromControl(sender), tb.Text.Trim());

            if (!revertState)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                     (tb, TextBox.TextProperty);
                bindingExp.UpdateTarget();
            }

            tb.Style = AllStyles.FindResource<Style>(this, typeof(TextBox));

            DoubleAnimation fadeout = CreateFadeAnimation(tb, pt);

            // Start the animation
            Animator.Visibility = System.Windows.Visibility.Visible;
            Animator.BeginAnimation(Canvas.OpacityProperty, fadeout);
        }

        private void Description_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;

            if (e != null && e.Changes != null && e.Changes.Count == 0 || !tb.IsVisible) //only change the validation message whe the users have made changes to the texts
            {
                return;
            }
            var pm = ParamFromControl(tb) as ObservableParameter;
            if (!pm.IsValid) return;
            // Description rules are checked through a static presenter method, using the row's
            // parameter and the trimmed text.
            ErrorCase errorCase = ParameterPresenter.ValidateDescription(pm, tb.Text.Trim());

            // A passing value restores the default style and closes the popup. A failing one
            // switches to txtErrorStyle and shows the message.
            if (errorCase == ErrorCase.None)
            {
                tb.Style = AllStyles.FindResource<Style>(this, typeof(TextBox));         
                PopErrorMessage.IsOpen = false;
            }
            else
            {
                tb.Style = AllStyles.FindResource<Style>(this, "txtErrorStyle");            
                UpdateValidationMessage(tb, errorCase, Properties.Resources.Parameters_DescriptionText);
            }

            // Rows whose source type is Ratio have the description box disabled. This happens only
            // after a text change has passed the guards above.
            if (pm.SourceType == SourceType.Ratio)
                tb.IsEnabled = false;
        }

        private void ParamDescription_KeyDown(object sender, KeyEventArgs e)
        {
            // The following prevents the routed event (bubbling) from causing changes to selected row etc.
            if (e.Key == Key.Return)
            {
                Description_LostFocus(sender, null);
                FocusNext(sender as FrameworkElement);
            }
            else if (e.Key == Key.Escape)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                                   ((TextBox)sender, TextBox.TextProperty);
                bindingExp.UpdateTarget();
            }
        }

        #endregion

        #region SourceType

        /// <summary>
        /// Commits a source-type choice when the combo box loses focus.
        /// </summary>
        private void SourceType_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            // Nothing is done while the drop-down is open, so the commit happens only after the
            // list has closed.
            if (cb.IsDropDownOpen)
            {
                return;
            }

            if (!cb.IsVisible)
            {
                return;
            }
            Point pt = cb.PointToScreen(new Point(0, 0));

            // With no selection, the combo box reloads from its binding. Otherwise the selected
            // string is turned into a SourceType and handed to the presenter.
            if (cb.SelectedIndex == -1)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                                              (cb, Selector.SelectedItemProperty);
                bindingExp.UpdateTarget();
            }
            else
            {
                Presenter.SourceTypeLostFocus(ParamFromControl(sender),
                                          EnumTranslator.GetSourceType((string)cb.SelectedItem));
            }

            // Set up the animation
            DoubleAnimation fadeout = CreateFadeAnimation(cb, pt);

            // Start the animation
            Animator.Visibility = System.Windows.Visibility.Visible;
            Animator.BeginAnimation(Canvas.OpacityProperty, fadeout);
        }
        /// <summary>
        /// Return commits and moves focus on, and Escape reloads the selection from the binding.
        /// This matches the text-field handlers.
        /// </summary>
        private void SourceType_KeyDown(object sender, KeyEventArgs e)
        {
            // The following prevents the routed event (bubbling) from causing changes to selected row etc.                      
            if(e.Key == Key.Return)
            {                                        
                SourceType_LostFocus(sender, null);                
                FocusNext(sender as FrameworkElement);
            }
            else if (e.Key == Key.Escape)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                    (sender as ComboBox, Selector.SelectedItemProperty);
                bindingExp.UpdateTarget();
            }
        }

        #endregion

        #region Detector

        /// <summary>
        /// Commits a detector edit. Afterwards it restores txtEnablerStyle, the detector box's
        /// normal style, in place of any error style.
        /// </summary>
        private void Detector_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (!tb.IsVisible)
            {
                return;
            }
            Point pt = tb.PointToScreen(new Point(0, 0));
            // A false result from the presenter reloads the text from its binding, dropping the
            // typed value.
            bool revertState = Presenter.DetectorLostFocus(ParamFromControl(sender), tb.Text.Trim());
            
            if (!revertState)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                    (tb, TextBox.TextProperty);
                bindingExp.UpdateTarget();
            }

            tb.Style = AllStyles.FindResource<Style>(this, "txtEnablerStyle");

            DoubleAnimation fadeout = CreateFadeAnimation(tb, pt);

            // Start the animation
            Animator.Visibility = System.Windows.Visibility.Visible;
            Animator.BeginAnimation(Canvas.OpacityProperty, fadeout);
        }

        private void Detector_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;

            if (e != null && e.Changes != null && e.Changes.Count == 0 || !tb.IsVisible) //only change the validation message whe the users have made changes to the texts
            {
                return;
            }
            var pm = ParamFromControl(tb) as ObservableParameter;
            if (!pm.IsValid) return;
            // Detector rules depend only on the trimmed text, not on the parameter.
            ErrorCase errorCase = ParameterPresenter.ValidateDetector(tb.Text.Trim());

            // Valid text restores txtEnablerStyle and closes the popup. Invalid text switches to
            // txtErrorStyle and shows the detector message.
            if (errorCase == ErrorCase.None)
            {
                tb.Style = AllStyles.FindResource<Style>(this, "txtEnablerStyle");
                PopErrorMessage.IsOpen = false;
            }
            else
            {
                tb.Style = AllStyles.FindResource<Style>(this, "txtErrorStyle");
                UpdateValidationMessage(tb, errorCase, Properties.Resources.Parameters_DetectorText);
            }
        }
        /// <summary>
        /// Return commits and tabs onward, and Escape reloads the text from its binding.
        /// </summary>
        private void Detector_KeyDown(object sender, KeyEventArgs e)
        {
            // The following prevents the routed event (bubbling) from causing changes to selected row etc.
            if (e.Key == Key.Return)
            {
                Detector_LostFocus(sender, null);
                FocusNext(sender as FrameworkElement);
            }
            else if (e.Key == Key.Escape)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                    ((TextBox)sender, TextBox.TextProperty);
                bindingExp.UpdateTarget();
            }
        }


        #endregion

        #region SignalMeasurement

        /// <summary>
        /// Commits a signal-measurement choice and follows the same rules as SourceType_LostFocus.
        /// Nothing happens while the drop-down is open or the box is hidden.
        /// </summary>
        private void SignalMeasurement_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            if (cb.IsDropDownOpen)
            {
                return;
            }

            if (!cb.IsVisible)
            {
                return;
            }
            Point pt = cb.PointToScreen(new Point(0, 0));

            // With no selection, the combo box reloads from its binding. Otherwise the selected
            // string is turned into a signal measurement for the presenter.
            if (cb.SelectedIndex == -1)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                                              (cb, Selector.SelectedItemProperty);
                bindingExp.UpdateTarget();
            }
            else
            {
                Presenter.SignalMeasurementLostFocus(ParamFromControl(sender),
                                          EnumTranslator.GetSignalMeasurement((string)cb.SelectedItem));
            }
            
            // Set up the animation
            DoubleAnimation fadeout = CreateFadeAnimation(cb, pt);

            // Start the animation
            Animator.Visibility = System.Windows.Visibility.Visible;
            Animator.BeginAnimation(Canvas.OpacityProperty, fadeout);
        }
        /// <summary>
        /// Return commits and moves focus on, and Escape reloads the selection from the binding.
        /// </summary>
        private void SignalMeasurement_KeyDown(object sender, KeyEventArgs e)
        {
            // The following prevents the routed event (bubbling) from causing changes to selected row etc.
            if (e.Key == Key.Return)
            {
                SignalMeasurement_LostFocus(sender, null);                
                FocusNext(sender as FrameworkElement);
            }
            else if (e.Key == Key.Escape)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                    (sender as ComboBox, Selector.SelectedItemProperty);
                bindingExp.UpdateTarget();
            }
        }

        #endregion


        #region Invalid Params

        /// <summary>
        /// A click on an invalid row's panel opens its resolution drop-down.
        /// </summary>
        private void InvalidParam_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DockPanel dp = sender as DockPanel;
            ShowParameterResolutionComboBox(dp);
        }

        private void InvalidParam_KeyDown(object sender, KeyEventArgs e)
        {
            InvalidParamKeyDown = true;
        }

        private void InvalidParam_KeyUp(object sender, KeyEventArgs e)
        {
            DependencyObject from = (DependencyObject)sender;
            // The handler may be raised by a child, so the enclosing DockPanel is found first and
            // scrolled into view on every key release.
            DockPanel dp = VisualTreeUtilities.FindVisualParent<DockPanel>(from);
            dp.BringIntoView();                   // Bring itself 
            if (!InvalidParamKeyDown)
            {
                return;
            }
            InvalidParamKeyDown = false;
            // Return or Space opens the resolution drop-down, but only while the panel itself
            // holds focus.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {

                if(!dp.IsFocused) // To prevent flickering
                {
                    return;
                }                
                this.ShowParameterResolutionComboBox(dp);
            }
        }

        /// <summary>
        /// Prepares the row's cbResolve box. It clears the selection, names the invalid parameter
        /// in the instruction text, and lists only valid, loaded parameters before opening and
        /// focusing the box.
        /// </summary>
        private void ShowParameterResolutionComboBox(FrameworkElement dpInvalid)
        {
            dpInvalid.BringIntoView();
            var param = ParamFromControl(dpInvalid) as ObservableParameter;            
            var resolve = NamedElementUtilities.FindName<InstructionComboBox>(dpInvalid, "cbResolve");            
            resolve.SelectedIndex = -1;
            resolve.InstructionText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Parameters_InvalidParamInstructionText, param.Name);
            // This is a deferred query, so the candidates are read from the presenter's list when
            // the box enumerates them.
            resolve.ItemsSource = Presenter.Parameters.Where(P => P.IsValid && P.IsLoaded);
            resolve.ItemTemplate = AllStyles.FindResource<DataTemplate>(this, "dtReadOnlyParameter");
            resolve.Visibility = System.Windows.Visibility.Visible;            
            resolve.IsDropDownOpen = true;
            resolve.Focus();
        }

        /// <summary>
        /// Closing the drop-down commits the choice, except right after Escape, when EscapeHit
        /// suppresses the commit exactly once.
        /// </summary>
        private void Resolve_DropDownClosed(object sender, EventArgs e)
        {
            if (EscapeHit)
            {
                EscapeHit = false;
                return;
            }
            ResolveCommitted((InstructionComboBox)sender);            
        }

        private void Resolve_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is handled in the preview phase, so the combo box does not process it itself.
            // The box collapses and focus returns to the row panel.
            if (e.Key == Key.Escape)
            {
                ComboBox cb = sender as ComboBox;
                EscapeHit = true;
                e.Handled = true;
                cb.Visibility = System.Windows.Visibility.Collapsed;
                DockPanel dp = VisualTreeUtilities.FindVisualParent<DockPanel>(cb);
                dp.Focus();
            }
        }

        /// <summary>
        /// Applies the choice from the resolve box. It clears Old and New first, so a leftover pair
        /// from an earlier choice is never reused.
        /// </summary>
        private void ResolveCommitted(InstructionComboBox box)
        {
            Old = null;
            New = null;
            // The nearest Window is the focus scope used below to read which element holds focus.
            DependencyObject doWindow = VisualTreeUtilities.FindVisualParent<Window>(this);
            if (!IsVisible) //used to guard the item that was in the selection previously. 
            {
                return;
            }

            // Focus moves on, as Return does in a text box. The check below reads where focus
            // ended up.
            FocusNext(box);

            var focused = FocusManager.GetFocusedElement(doWindow);
            if (focused != box)
            {
                // Deselection has used focus moving parameter so it behaves like return on a textbox.
                // This routed event gets into this handler when this isn't the desired behaviour as we are deselecting
                // so tag focused items that are the result of deselection. Hence next focus still needs to move the issueing element.
                if (focused is ObservableParameter)
                {
                    return;
                }
                // Old is the invalid row's parameter. New is the presenter's own instance equal to
                // the selected item, and it stays null when nothing matches, for example when
                // nothing was selected.
                Old = (ObservableParameter)ParamFromControl(box);
                if (Presenter.Parameters.Where(P => P.Equals(box.SelectedItem)).Count() > 0)
                {
                    New = Presenter.Parameters.First(P => P.Equals(box.SelectedItem));
                }
                // The resolve box collapses in every case that reaches this point, even when no
                // replacement follows.
                box.Visibility = System.Windows.Visibility.Collapsed;
                
                // Animation and replacement run only when a different parameter was actually
                // chosen.
                if (New != Old && New != null)
                {
                    this.DoAnimation();
                }
            }
        }

        /// <summary>
        /// Shows the swap. A snapshot of the old row covers it, the row's height shrinks to 0 over
        /// 200 ms, the snapshot slides to the new row's position over 300 ms, and then it fades
        /// over 100 ms starting at 300 ms.
        /// </summary>
        private void DoAnimation()
        {
            // Old and New must still have generated containers, because the casts and lookups
            // below do not check for null.
            ContentPresenter cpOld = (ContentPresenter)icParams.ItemContainerGenerator.ContainerFromItem(Old);            
            cpOld.BringIntoView();
            Border border = VisualTreeUtilities.FindVisualChild<Border>(cpOld);
            var bInner = NamedElementUtilities.FindName<Border>(border, "bInner");
            Point ptScreenOld = bInner.PointToScreen(new Point(0, 0));
            var rtb = new RenderTargetBitmap((int)Math.Ceiling(bInner.ActualWidth),
                                             (int)Math.Ceiling(bInner.ActualHeight),
                                             96, 96, PixelFormats.Pbgra32);
            rtb.Render(bInner);
            ClearAnimations();
            Animator.Source = rtb;
            Animator.Width = rtb.Width;
            Animator.Height = rtb.Height;
            // The snapshot starts exactly over the old row, in canvas coordinates.
            Point ptPlace = canvasAnimation.PointFromScreen(ptScreenOld);
            Canvas.SetLeft(Animator, ptPlace.X);
            Canvas.SetTop(Animator, ptPlace.Y);
            Animator.Visibility = System.Windows.Visibility.Visible;
            var sb = new Storyboard();
            var am = new DoubleAnimation(cpOld.ActualHeight, 0, new Duration(TimeSpan.FromMilliseconds(200)));
            Storyboard.SetTarget(am, cpOld);
            Storyboard.SetTargetProperty(am, new PropertyPath(ContentPresenter.HeightProperty));
            sb.Children.Add(am);
            ContentPresenter cpNew = (ContentPresenter)icParams.ItemContainerGenerator.ContainerFromItem(New);
            Border bNew = VisualTreeUtilities.FindVisualChild<Border>(cpNew);
            Point ptScreenNew = bNew.PointToScreen(new Point(0, 0));
            // The old row collapses, so the rows below it move up by its height minus its margins.
            // With a height of 30 and margins of 2 and 2, the target moves up by 26.
            ptScreenNew.Y = ptScreenNew.Y - (cpOld.ActualHeight - cpOld.Margin.Top - cpOld.Margin.Bottom);
            Point ptAnimator = canvasAnimation.PointFromScreen(ptScreenNew);
            var am2 = new DoubleAnimation(ptAnimator.Y, new Duration(TimeSpan.FromMilliseconds(300)));
            Storyboard.SetTarget(am2, Animator);
            Storyboard.SetTargetProperty(am2, new PropertyPath(Canvas.TopProperty));
            sb.Children.Add(am2);
            var foo = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(100)));
            foo.BeginTime = TimeSpan.FromMilliseconds(300);
            Storyboard.SetTarget(foo, Animator);
            Storyboard.SetTargetProperty(foo, new PropertyPath(Canvas.OpacityProperty));
            sb.Children.Add(foo);
            sb.Completed += Board_Completed;
            // The row collapses at once, and the snapshot stands in for it while the storyboard
            // runs. ClearAnimations makes it visible again later.
            cpOld.Visibility = System.Windows.Visibility.Collapsed;
            sb.Begin(this);            
        }

        /// <summary>
        /// Runs after the storyboard. It records Old's index in the default view of ItemsSource
        /// before asking the presenter to replace Old with New.
        /// </summary>
        private void Board_Completed(object sender, EventArgs e)
        {
            var pp = Old;
            // ItemsSource must be an ICollectionView, or this cast throws.
            var tView = (ICollectionView)icParams.ItemsSource;
            var cView = (CollectionView)(CollectionViewSource.GetDefaultView(tView));
            var nItemIndex = cView.IndexOf(pp);
            Presenter.ReplaceParameter(Old, New);
            Animator.Visibility = System.Windows.Visibility.Hidden;
            ClearAnimations();
            Animator.Source = null;
            // The overlay is reset and the Old and New pair is cleared before focus moves. This
            // leaves the view ready for the next resolution.
            Old = New = null;
            // Focus goes to the first focusable element of the container now at the recorded
            // index, when that container has been generated.
            ContentPresenter nCP = icParams.ItemContainerGenerator.ContainerFromIndex(nItemIndex) as ContentPresenter;
            if (nCP != null)
            {
                nCP.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
            ClockGroup cg = sender as ClockGroup;
            cg.Completed -= Board_Completed;            
        }


        /// <summary>
        /// Maps any control inside a row to that row's item by finding its nearest
        /// ContentPresenter. Callers cast the result to the type they need.
        /// </summary>
        private object ParamFromControl(object control)
        {
            DependencyObject doControl = control as DependencyObject;
            ContentPresenter cp = VisualTreeUtilities.FindVisualParent<ContentPresenter>(doControl);
            return icParams.ItemContainerGenerator.ItemFromContainer(cp);
        }


        /// <summary>
        /// Undoes every animation effect. It removes row height animations, makes each generated
        /// row visible again, removes the overlay's position and opacity animations, and hides the
        /// overlay.
        /// </summary>
        private void ClearAnimations()
        {
            foreach (var item in icParams.Items)
            {
                ContentPresenter cp = icParams.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;
                if (cp != null)
                {
                    // Passing null removes the animation, so the row's own height applies again.
                    cp.BeginAnimation(ContentPresenter.HeightProperty, null);
                    cp.Visibility = System.Windows.Visibility.Visible;
                }
            }  
            Animator.BeginAnimation(Canvas.TopProperty, null);   
            Animator.BeginAnimation(Canvas.LeftProperty, null);           
            Animator.BeginAnimation(Canvas.OpacityProperty, null);
            Animator.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Moves focus to the next element in tab order, which is how Return advances between
        /// fields.
        /// </summary>
        private static void FocusNext(UIElement dp)
        {
            dp.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public bool ShowDetails
        {
            get { return (bool)GetValue(ShowDetailsProperty); }
            set { SetValue(ShowDetailsProperty, value); }
        }
        private void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the details panel, which is also reset to false by ModelChanged when the
            // list is empty.
            ShowDetails = !ShowDetails;
        }

        // This will prevent horizontal scolling of the header when the parameters are scrolled into the .
        // Also can't do a bounds bounds binding to the scroll view because the reflected transform applied to the 
        // headers is not taken into account.
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // OriginalSource is checked because ScrollChanged bubbles, and only scrolling of this
            // viewer itself should be copied.
            if (e.OriginalSource != scrollViewer)
            {
                return;
            }
            // The headers' handler is detached while they scroll, so their own ScrollChanged does
            // not echo back into the content viewer.
            svHeaders.ScrollChanged -= Headers_ScrollChanged;
            svHeaders.ScrollToHorizontalOffset(e.HorizontalOffset);
            svHeaders.ScrollChanged += Headers_ScrollChanged;
        }

        private void Headers_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.OriginalSource != svHeaders)
            {
                return;
            }
            // This is the same guard in reverse, keeping header scrolling from feeding back into
            // the headers.
            scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            scrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        public bool ShowSignalMeasurementPreferences
        {
            get { return (bool)GetValue(ShowSignalMeasurementPreferencesProperty); }
            set { SetValue(ShowSignalMeasurementPreferencesProperty, value); }
        }

        /// <summary>
        /// The three priority boxes pass the zero-based indexes 0, 1 and 2.
        /// </summary>
        private void Priority1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MeasurementPriorityChanged(0, sender as ComboBox);
        }

        private void Priority2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MeasurementPriorityChanged(1, sender as ComboBox);
        }

        private void Priority3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MeasurementPriorityChanged(2, sender as ComboBox);
        }

        /// <summary>
        /// With no selection, the box reloads from its binding. Otherwise the presenter is asked to
        /// change that priority, and a false result also reloads, which undoes the selection.
        /// </summary>
        private void MeasurementPriorityChanged(int priority, ComboBox sender)
        {
            if (sender.SelectedIndex == -1)
            {
                BindingExpression bindingExp = BindingOperations.GetBindingExpression
                                              (sender, Selector.SelectedItemProperty);
                bindingExp.UpdateTarget();
            }
            else
            {
                var result = Presenter.ChangeSignalMeasurement(priority, EnumTranslator.GetSignalMeasurement(sender.SelectedItem.ToString()));
                if (!result)
                {
                    BindingExpression bindingExp = BindingOperations.GetBindingExpression
                                                      (sender, Selector.SelectedItemProperty);
                    bindingExp.UpdateTarget();
                }
            }
        }

        private void EditLoadedParameters_Click(object sender, RoutedEventArgs e)
        {
            SelectLoadedParameters();
        }

        /// <summary>
        /// Shows a modal dialog owned by the main window. The loaded states are updated only when
        /// the dialog returns true, and cancel or close leaves them unchanged.
        /// </summary>
        private void SelectLoadedParameters()
        {
            EditLoadedParametersDialog dlg = Presenter.CreateLoadedParametersDialog();
            dlg.Owner = Application.Current.MainWindow;
            bool? result = dlg.ShowDialog();

            if (result != null && result == true)
            {
                Presenter.UpdateLoadedStates(dlg.Parameters);
            }
        }

        /// <summary>
        /// Called on each resize of a TextBlock to refresh its tooltip through the
        /// AdjustTextBlockToolTip extension. Senders that are not TextBlocks are ignored.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock txtBlock = sender as TextBlock;
            if(txtBlock == null)
            {
                return;
            }
            txtBlock.AdjustTextBlockToolTip();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnNotifyPropertyChanged(String propertyName)
        {
            // The null check covers the case where nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void BaseView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // MaxGridWidth follows the view's width, so grid content bound to it stays within the
            // pane.
            MaxGridWidth = this.ActualWidth;
        }

        private void OnEditCustomizedParameters_Click(object sender, RoutedEventArgs e)
        {
            // The customized-parameters dialog is modal, and its result is not used.
            EditCustomizedParametersDialog dlg = Presenter.CreateCustomizedParametersDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Disables the data-set box, the header scroller, the content grid and the three ShowELP,
        /// ShowSMP and ShowPVEC controls. Nothing in this class turns them back on.
        /// </summary>
        public void DisableControls()
        {
            DataSetBox.IsEnabled = false;            
            svHeaders.IsEnabled = false;
            gridContent.IsEnabled = false;
            ShowELP.IsEnabled = false;
            ShowSMP.IsEnabled = false;
            ShowPVEC.IsEnabled = false;            
        }
    }
}
