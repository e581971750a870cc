/*
 * Shows and edits the display options of the selected information sheet items inside a radial menu
 * page. Update stores the selection state and folds the options of every selected item into single
 * values for the combo boxes and check boxes. It holds _Updating while the controls are filled, so
 * the change handlers stay quiet. When the user later changes a control, OptionsChanged reads
 * every control back and executes one SetInformationPlotOptionsAction on the host model for the
 * whole selection.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for InformationDisplayPage.xaml
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Page" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class InformationDisplayPage : BaseDisplayRadialPage, INotifyPropertyChanged
    {
        #region instance variables - private

        /// <summary>
        /// The current state
        /// </summary>
        SelectionState _CurrentState;

        /// <summary>
        /// Set while the controls are being filled from the current state
        /// </summary>
        bool _Updating;

        #endregion

        #region instance variables - private

        /// <summary>
        /// Shows only information plot is selected
        /// </summary>
        bool _OnlyInformationPlotSelected;

        #endregion

        #region properties - public

        /// <summary>
        /// Gets or sets a value indicating whether [only information plot selected].
        /// </summary>
        /// <value></value>
        public bool OnlyInformationPlotSelected
        {
            get { return _OnlyInformationPlotSelected; }
            set 
            {
                // Raises PropertyChanged only on a real change, so XAML bindings are not refreshed
                // by repeated equal assignments.
                if (_OnlyInformationPlotSelected != value)
                {
                    _OnlyInformationPlotSelected = value;
                    OnPropertyChanged("OnlyInformationPlotSelected");
                }
            }
        }
        #endregion

        #region constructor - public

        /// <summary>
        /// Initializes a new instance of the <see cref="InformationDisplayPage"/> class.
        /// </summary>
        public InformationDisplayPage()
        {
            InitializeComponent();
            // Makes XAML bindings resolve against this page, so they see
            // OnlyInformationPlotSelected and its change notifications.
            DataContext = this;
            // Catches Click bubbling up from any button inside the page; the event passes through
            // the button's own handlers before it reaches this one.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        #endregion

        #region EventHandlers - private

        /// <summary>
        /// Stops the bubbling up to the radial menu
        /// </summary>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region method - public overwrite

        /// <summary>
        /// Updates the elements in the page
        /// </summary>
        public override void Update(SelectionState state)
        {
            _CustomTitleBlock.Update(state);
            _CurrentState = state;

            // With a null state only the title block is updated, and the controls keep their
            // previous values.
            if (_CurrentState != null)
            {
                SheetItem si;
                // Expects at least one selected item; item 0 is read through IInformationDisplay
                // to seed the merged values below.
                si = _CurrentState.SheetItems[0].Item;
                UpdateByInformationType(si as IInformationDisplay);
            }
        }
        #endregion

        #region method - private

        /// <summary>
        /// Updates the UI elements based on the type of current state
        /// </summary>
        private void UpdateByInformationType(IInformationDisplay info)
        {
            // The local flag is true when the selection type includes InformationEx, and the
            // property is set to its negation. The color and configuration-link controls are
            // therefore filled and read only when InformationEx is absent.
            bool onlyInformationPlotSelected = ((_CurrentState.SelectionType & SelectionType.InformationEx) != 0);
            OnlyInformationPlotSelected = !onlyInformationPlotSelected;

            ColorPattern? evenColor = null;
            ColorPattern? oddColor = null;
            bool? showConfigLinks = false;
            bool? showBorders = info.ShowBorders;

            if (OnlyInformationPlotSelected)
            {
                evenColor = info.EvenColor;
                oddColor = info.OddColor;
                showConfigLinks = info.ShowConfigLinks;
            }

            // Starts at 1 because item 0 already seeded the values; each later item is folded in
            // with MergeValues, whose nullable result goes straight into a three-state check box
            // or a combo box selection.
            for (int i = 1; i < _CurrentState.SheetItems.Count; i++)
            {
                info = _CurrentState.SheetItems[i].Item as IInformationDisplay;

                showBorders = RadialMenuUtilities.MergeValues(showBorders, info.ShowBorders);

                if (OnlyInformationPlotSelected)
                {
                    evenColor = RadialMenuUtilities.MergeValues(evenColor, info.EvenColor);
                    oddColor = RadialMenuUtilities.MergeValues(oddColor, info.OddColor);
                    showConfigLinks = RadialMenuUtilities.MergeValues(showConfigLinks, info.ShowConfigLinks);
                }
            }

            try
            {
                // Set before assigning the controls, so the SelectionChanged and check box events
                // those assignments raise are ignored by OptionsChanged instead of executing
                // actions. The finally block clears it even if an assignment throws.
                _Updating = true;

                if (OnlyInformationPlotSelected)
                {
                    _EvenColor.SelectedItem = evenColor;
                    _OddColor.SelectedItem = oddColor;
                    ShowConfigurationCheckBox.IsChecked = showConfigLinks;
                }

                _ShowBordersCheckBox.IsChecked = showBorders;
            }
            finally
            {
                _Updating = false;
            }
        }
        #endregion

        #region event handler - private

        /// <summary>
        /// Occurs when [options changed].
        /// </summary>
        private void OptionsChanged(object sender, RoutedEventArgs e)
        {
            // Does nothing while Update is filling the controls or before any state has been
            // given.
            if (!_Updating && _CurrentState != null)
            {
                ColorPattern? evenC = null;
                ColorPattern? oddC = null;
                bool? showConfigurationLinks = null;

                // When InformationEx is part of the selection, the colors and configuration links
                // are sent as null, and only the border setting is taken from its check box.
                if (OnlyInformationPlotSelected)
                {
                    evenC = (ColorPattern?)_EvenColor.SelectedItem;
                    oddC = (ColorPattern?)_OddColor.SelectedItem;
                    showConfigurationLinks = ShowConfigurationCheckBox.IsChecked;
                }

                SetInformationPlotOptionsAction action = new SetInformationPlotOptionsAction(_CurrentState.SheetItemSelection,
                                                                                evenC, oddC,
                                                                                _ShowBordersCheckBox.IsChecked,
                                                                                showConfigurationLinks);

                // A single action covers every item in the current selection and is executed
                // through the host's model.
                _CurrentState.Host.Model.Execute(action);
            }
        }
        #endregion

        #region event handler - private

        /// <summary>
        /// Occurs when [color selection changed].
        /// </summary>
        private void ColorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sends both color combo boxes down the same path as the check boxes.
            OptionsChanged(sender, e);
        }
        #endregion

        # region On Property changed

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        { 
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = PropertyChanged;  
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
