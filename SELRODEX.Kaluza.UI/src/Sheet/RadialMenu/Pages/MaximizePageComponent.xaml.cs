/*
 * Drives the radial-menu page that maximizes, restores or resets the size of selected sheet items.
 * Update receives the current SelectionState, decides whether the selection is supported, and
 * either shows the buttons or shows a not-supported text or hides the control. The two click
 * handlers reuse the state stored by the last Update, send an action to the host model and close
 * the open radial menu, so Update must run before a click does anything.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for MaximizePageComponent.xaml
    /// </summary>
    public partial class MaximizePageComponent : BaseDisplayRadialPage
    {
        SelectionState _CurrentState;
        /// <summary>
        /// Captured after InitializeComponent, so this holds the XAML-defined content and can be
        /// put back when a supported selection returns after a "not supported" message.
        /// </summary>
        private object _RegularContent;
        private TextBlock _TextBlockContent;
        /// <summary>
        /// When true, an unsupported selection swaps in the message text; when false, the whole
        /// control collapses instead.
        /// </summary>
        private bool _UsedAsPage;
        public MaximizePageComponent() :
            this(false)
        {
        }

        public MaximizePageComponent(bool usedAsPage)
        {
            InitializeComponent();

            _RegularContent = Content;
            _UsedAsPage = usedAsPage;
            _TextBlockContent = new TextBlock();
            _TextBlockContent.Text = Properties.Resources.Sheet_RadialNotSupported;
            _TextBlockContent.TextAlignment = TextAlignment.Center;
            _TextBlockContent.MaxWidth = 175d;
        }


        public override void Update(SelectionState state)
        {
            _CurrentState = state;

            // Any annotation, gate constraint, gate or marker in the selection, or any sheet item
            // that cannot be resized, makes the page unsupported; an empty SheetItems list still
            // passes the All check.
            if (_CurrentState == null ||
                _CurrentState.Annotations.Count > 0 ||
                _CurrentState.GateConstraints.Count > 0 ||
                _CurrentState.Gates.Count > 0 ||
                _CurrentState.Markers.Count > 0 ||
                !_CurrentState.SheetItems.All(a => a.CanBeResized()))
            {
                if (_UsedAsPage)
                {
                    Content = _TextBlockContent;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }

                return;
            }

            // A supported selection undoes whichever of the two hiding strategies the constructor
            // flag chose.
            if (_UsedAsPage)
            {
                Content = _RegularContent;
            }
            else
            {
                Visibility = Visibility.Visible;
            }

            PlotSheet sheet = _CurrentState.Host.Sheet as PlotSheet;
            // The maximize toggle needs a plot sheet and exactly one selected item, so selecting
            // two plots hides it; a non-plot host sheet counts as not maximized, leaving reset
            // enabled.
            bool hasSelectedPlot = sheet != null && _CurrentState.SheetItems.Count == 1;
            bool isMaximized = sheet != null && sheet.MaximizedNode != null;
            _ResetSizeButton.IsEnabled = !isMaximized;
            
            if (hasSelectedPlot)
            {
                _MaxMinButton.Visibility = Visibility.Visible;
                _MaxMinButton.Content = isMaximized ? Properties.Resources.Sheet_Restore : Properties.Resources.Sheet_Maximize;
            }
            else
            {
                _MaxMinButton.Visibility = Visibility.Collapsed;
            }
        }

        private void MaxMinClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null) { return; }

            // The toggle acts on the stored selection, so the button label chosen in Update
            // (Restore or Maximize) reflects the state this action flips.
            _CurrentState.Host.Model.Execute(new ToggleMaximizedAction(_CurrentState.SheetItemSelection));
            RadialMenuManager.CloseOpenMenu();
        }

        private void ResetSizeClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null) { return; }

            _CurrentState.Host.Model.Execute(new ResetSheetItemSizeAction(_CurrentState.SheetItemSelection));
            RadialMenuManager.CloseOpenMenu();
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Casts value to the type inferred from the second argument, whose value is never read;
        /// this lets a caller name a type only expressible through an instance, such as an
        /// anonymous type. A mismatched runtime type throws InvalidCastException.
        /// </summary>
        public static T CastObj<T>(this object value, T smaple)
        {
            return (T)value;
        }
    }
}
