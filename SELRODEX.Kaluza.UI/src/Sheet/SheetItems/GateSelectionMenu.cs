/*
 * Builds and opens a context menu for choosing gates. Display adds, in order: a limit warning when
 * SelectionLimit is set, an optional Ungated entry, up to four recent gates, and submenus of
 * common, quadrant and (outside acquisition) boolean gates for SelectedDataSet. Every gate row
 * comes from NewGateItem, which binds the row's check mark to a per-gate GateSelectionAdaptor held
 * in GateAdaptors while the menu lives. Clicks edit the caller's SelectedGates list in place and
 * report it through GateSelectionChanged. Closing clears the adaptors and calls
 * GateSelectionMenuClosed. HistogramSettings, a plain holder of histogram display options, sits
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Common.Resources;
using ColorMode = SELRODEX.Kaluza.Model.ColorMode;
using MenuItem = System.Windows.Controls.MenuItem;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    class GateSelectionMenu : IGateSelectionPopup
    {
        private const int Menu_Icon_Size = 16;
        private const int Gate_MRU_Limit = 4;

        /// <summary>
        /// Built only when SelectionLimit is non-null. It is visible only while SelectedGates.Count
        /// has reached the limit.
        /// </summary>
        private MenuItem MaximumLimitWarning;
        /// <summary>
        /// One adaptor per gate, shared by every row for that gate. A gate can appear both among
        /// recent gates and in its category, so both rows bind to the same IsSelected and show the
        /// same check state. The dictionary is cleared on each Display and on close.
        /// </summary>
        private Dictionary<Gate, GateSelectionAdaptor> GateAdaptors = new Dictionary<Gate, GateSelectionAdaptor>();

        public bool ShowUngatedEntry { get; set; }
        public bool SupportsMultipleGateSelection { get; set; }
        /// <summary>
        /// Maximum number of gates in multi-select mode; null means no limit. Once it is reached,
        /// clicks on unchecked gates are ignored.
        /// </summary>
        public int? SelectionLimit { get; set; }
        public string MaximumSelectedWarningText { get; set; }
        public string MaximumSelectedWarningDetail { get; set; }

        public IEnumerable<DataSetRef> DataSets { get; set; }
        public IList<Gate> AvailableGates { get; set; }
        public DataSetRef SelectedDataSet { get; set; }
        /// <summary>
        /// Edited in place by the click handlers rather than replaced, so the list passed to
        /// GateSelectionChanged is this same instance.
        /// </summary>
        public IList<Gate> SelectedGates { get; set; }
        public DataSetChanged DataSetChanged { get; set; }
        public GateHistoryList RecentGates { get; set; }
        public GateSelectionChanged GateSelectionChanged { get; set; }
        public Action GateSelectionMenuClosed { get; set; }
        
        public void Display( FrameworkElement parent, PlacementMode desiredPlacement ) { Display( parent, desiredPlacement, string.Empty ); }
        /// <summary>
        /// Each call builds a fresh EnhancedContextMenu. Clearing GateAdaptors first makes every
        /// row take its check state from the current SelectedGates rather than from an earlier
        /// menu.
        /// </summary>
        public void Display( FrameworkElement parent, PlacementMode desiredPlacement, string menuName )
        {
            GateAdaptors.Clear();
            var contextMenu = new EnhancedContextMenu { Name = menuName };
            // MenuClosed calls GateSelectionMenuClosed without a null check, so the handler is
            // attached only when that callback exists.
            if( GateSelectionMenuClosed != null )
                contextMenu.Closed += MenuClosed;
          
            // With a parent, the menu becomes its ContextMenu and is placed relative to it.
            // Without one, no placement target is set.
            if( parent != null )
            {
                parent.ContextMenu = contextMenu;
                contextMenu.Placement = desiredPlacement;
                contextMenu.PlacementTarget = parent;
            }

            if( SelectionLimit != null )
            {
                var icon = new Image();
                icon.Style=(Style) contextMenu.FindResource("imgSmallStyle");
                icon.Source = new BitmapImage(new Uri(@"pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/warning.png"));

                // Starts collapsed while below the limit. For example, with a limit of 3 and 3
                // gates already selected, the warning shows as the menu opens.
                MaximumLimitWarning = new MenuItem
                                                    {
                                                        Header = MaximumSelectedWarningText, 
                                                        Icon = icon,
                                                        Style = AllStyles.FindResource<Style>( contextMenu, "miWarning" ),
                                                        Visibility = SelectedGates.Count < SelectionLimit.Value ? Visibility.Collapsed : Visibility.Visible
                                                    };
                if( !string.IsNullOrEmpty( MaximumSelectedWarningDetail ) )
                    MaximumLimitWarning.ToolTip = MaximumSelectedWarningDetail;
                contextMenu.Items.Add( MaximumLimitWarning );
            }

            // The menu title is set only when the Ungated entry is shown.
            if( ShowUngatedEntry )
            {
            	contextMenu.MenuTitle = Properties.Resources.Sheet_GateMenu_Gates;
                contextMenu.Items.AddUngatedItem( ungatedEntry =>
                                                      {
                                                          ungatedEntry.StaysOpenOnClick = false;
                                                          // Checked when nothing is selected, or when the
                                                          // first selected entry is a null gate.
                                                          ungatedEntry.IsChecked = SelectedGates.Count == 0 || SelectedGates[0] == null;
                                                          ungatedEntry.Click += UngatedEntryClicked;
                                                      } );
            }

            // Both builders receive NewGateItem, so every gate row shares the same click handler
            // and adaptor lookup.
            contextMenu.Items.AddRecentGateItems( SelectedDataSet, AvailableGates, RecentGates, SupportsMultipleGateSelection, NewGateItem );
            contextMenu.Items.AddGateCategories( SelectedDataSet, AvailableGates, SupportsMultipleGateSelection, NewGateItem );

            contextMenu.IsOpen = true;
        } // Display()

        /// <summary>
        /// StaysOpenOnClick keeps the menu open in multi-select mode so several gates can be
        /// toggled; in single-select mode a click closes it. Only the first row made for a gate
        /// creates its adaptor, seeded from SelectedGates.Contains.
        /// </summary>
        private MenuItem NewGateItem( Gate gate )
        {
            var menuItem = GateMenuConstructionExtensions.ConstructGateMenuItem( gate );
            menuItem.StaysOpenOnClick = SupportsMultipleGateSelection;

            if( !GateAdaptors.ContainsKey( gate ) )
            {
                GateAdaptors.Add( gate, new GateSelectionAdaptor( SelectedGates.Contains( gate ) ) );
            }
            menuItem.DataContext = GateAdaptors[ gate ];
            menuItem.SetBinding( MenuItem.IsCheckedProperty, new System.Windows.Data.Binding( "IsSelected" ) );

            // The click handler reads the gate back from Tag.
            menuItem.Tag = gate;
            menuItem.Click += GateItemClicked;

            return menuItem;
        } // NewGateItem()

        /// <summary>
        /// Clears the whole selection and hides the limit warning. GateSelectionChanged fires only
        /// if something was selected before.
        /// </summary>
        private void UngatedEntryClicked( object sender, RoutedEventArgs e )
        {
            // Marking the click handled stops it routing further up the menu tree.
            e.Handled = true;
            if( MaximumLimitWarning != null )
                MaximumLimitWarning.Visibility = Visibility.Collapsed;

            if( SelectedGates.Count > 0 )
            {
                SelectedGates.Clear();
                this.GateSelectionChanged( SelectedGates );                
            }
        } // UngatedEntryClicked()

        private void GateItemClicked( object sender, RoutedEventArgs e )
        {
            e.Handled = true;

            // Get the actual configured gate from the Tag, because the Gate Display Name may have been altered.
            // The Configured Gate is used to ensure that each Gate Display Pair applies to actual data contained by the engine.
            var menuItem = (MenuItem) sender ;
            var configuredGate = menuItem.Tag as Gate;

            if( SupportsMultipleGateSelection )
            {
                // IsCheckable is left false, so WPF does not toggle IsChecked on click; here it
                // still holds the state from before the click. Checked therefore means the gate is
                // being removed.
                if( menuItem.IsChecked )
                {
                    SelectedGates.Remove( configuredGate );
                }
                else
                {
                    // At the limit, a click on an unchecked gate does nothing: no toggle and no
                    // notification. With a limit of 2 and 2 selected, a third gate's click returns
                    // here.
                    if( SelectionLimit != null && SelectedGates.Count >= SelectionLimit.Value )
                        return;
                    SelectedGates.Add( configuredGate ); 
                }
                // MenuItem.IsChecked binds two-way by default, so flipping it writes to the shared
                // adaptor. That also updates any other row for the same gate.
                menuItem.IsChecked = !menuItem.IsChecked;

                this.GateSelectionChanged( SelectedGates );

                // Rechecks the warning after every add or remove. Removing one of 3 gates under a
                // limit of 3 collapses it.
                if( SelectionLimit != null )
                    MaximumLimitWarning.Visibility = SelectedGates.Count < SelectionLimit.Value ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // Single selection replaces the list with the clicked gate and notifies even if
                // that gate was already the selection.
                SelectedGates.Clear();
               SelectedGates.Add( configuredGate );
               this.GateSelectionChanged( SelectedGates );
            }
        } // gateItemClicked()

        /// <summary>
        /// Unhooks itself from the closed menu and drops the adaptors before notifying the owner.
        /// It is hooked only when GateSelectionMenuClosed was set at Display.
        /// </summary>
        private void  MenuClosed( object sender, RoutedEventArgs e )
        {
            var contextMenu = sender as ContextMenu;
            contextMenu.Closed -= MenuClosed;

            GateAdaptors.Clear();
            GateSelectionMenuClosed();
        }

        #region Support Class(es)
        /// <summary>
        /// Holds one gate's check state. It raises PropertyChanged only when the value actually
        /// changes, which drives the IsChecked binding of every row sharing it.
        /// </summary>
        internal class GateSelectionAdaptor : System.ComponentModel.INotifyPropertyChanged
        {
            private bool _IsSelected;

            public GateSelectionAdaptor( bool isSelected )
            {
                _IsSelected = isSelected;
            }

            public bool IsSelected
            {
                get { return _IsSelected; }
                set
                {
                    if( _IsSelected != value )
                    {
                        _IsSelected = value;
                        OnChanged( "IsSelected" );
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private void OnChanged( string propertyName )
            {
                if( PropertyChanged != null )
                    PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( propertyName ) );
            }
        }
        #endregion
    } // class GateSelectionMenu

    /// <summary>
    /// Appends rows to a menu's items. Gate rows come from the caller's itemGenerator, which
    /// decides their check state and click handling.
    /// </summary>
    internal static class GateMenuConstructionExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException for a null gate. A colour-enabled gate gets a 16x16 icon: a
        /// black-outlined square filled from the gate's colour pattern.
        /// </summary>
        public static MenuItem ConstructGateMenuItem( this Gate gate )
        {
            if( gate == null ) throw new ArgumentNullException( "gate" );

            var menuItem = new MenuItem { Header = gate.Name, Style = AllStyles.FindGlobalResource<Style>( "GateMenuItem" ) };

            if( gate.IsColorEnabled )
            {
                var colorBorder = new Border { Height = 16, Width = 16 };
                var indicatorSquare = new Rectangle { Fill = ColorPalette.BrushFromPatternColor( gate.Color ), HorizontalAlignment = HorizontalAlignment.Stretch, Stroke = Brushes.Black, VerticalAlignment = VerticalAlignment.Stretch };
                colorBorder.Child = indicatorSquare;
                menuItem.Icon = colorBorder;
            }

            return menuItem;
        }

        #region Common Menu Construction Items
        /// <summary>
        /// Caps the recent-gate section at four rows.
        /// </summary>
        private const int Gate_MRU_Limit = 4;

        /// <summary>
        /// A disabled row that shows text only. It stands in when a list would otherwise be empty.
        /// </summary>
        internal static MenuItem NewPlaceholderItem( string text, bool staysOpen )
        {
            var menuItem = new MenuItem { Header = text };
            menuItem.StaysOpenOnClick = staysOpen;
            menuItem.IsEnabled = false;
            return menuItem;
        }

        #region Top-Level Detachments
        /// <summary>
        /// configItem runs before the item is added, so the caller can set its check state and
        /// handlers first.
        /// </summary>
        internal static void AddUngatedItem( this ItemCollection items, Action<MenuItem> configItem )
        {
            var ungateItem = new MenuItem { Header = Properties.Resources.Sheet_Ungated };
            configItem( ungateItem );
            items.Add( ungateItem );
        }

        /// <summary>
        /// Adds a header, then recent gates that belong to dataSet and are still in availableGates,
        /// in history order. At most Gate_MRU_Limit are shown: six matching history entries yield
        /// the first four. A null history, or no matches, gives a disabled placeholder instead.
        /// </summary>
        internal static void AddRecentGateItems( this ItemCollection items, DataSetRef dataSet, IEnumerable<Gate> availableGates, GateHistoryList recentGates, bool staysOpen, Func<Gate, MenuItem> itemGenerator )
        {
            items.Add( new MenuItem { Header = Properties.Resources.Sheet_GateMenu_RecentGates, Style = AllStyles.FindGlobalResource<Style>( "miSubcategoryHeader" ) } );

            var hasRecentGates = false;
            if( recentGates != null )
            {
                foreach( var recentGate in recentGates.Where( g => g.DataSetRef == dataSet && availableGates.Contains( g ) ).Take( Gate_MRU_Limit ) )
                {
                    hasRecentGates = true;
                    items.Add( itemGenerator( recentGate ) );
                }
            }
            if( !hasRecentGates )
                items.Add( NewPlaceholderItem( Properties.Resources.Sheet_NoRecentGates, staysOpen ) );
        }

        /// <summary>
        /// The common and quadrant submenus are always added; the boolean submenu only when the
        /// application is not in acquisition state.
        /// </summary>
        internal static void AddGateCategories( this ItemCollection items, DataSetRef dataSet, IEnumerable<Gate> availableGates, bool staysOpen, Func<Gate, MenuItem> itemGenerator )
        {
            items.Add( new MenuItem { Header = Properties.Resources.Sheet_GateMenu_ByCategory, Style = AllStyles.FindGlobalResource<Style>( "miSubcategoryHeader" ) } );

            AddCommonGateSubmenu( items, dataSet, availableGates, staysOpen, itemGenerator );
            AddQuadGateSubmenu( items, dataSet, availableGates, staysOpen, itemGenerator );
            if( !ApplicationState.CurrentState.IsAcquisition )
                AddBooleanGateSubmenu( items, dataSet, availableGates, staysOpen, itemGenerator );
        }
        #endregion // Top-Level Detachments

        #region Category-Level Deatachments
        /// <summary>
        /// Lists common gates of dataSet sorted by name. An empty result gets a disabled
        /// placeholder, so the category still opens a submenu.
        /// </summary>
        internal static void AddCommonGateSubmenu( this ItemCollection items, DataSetRef dataSet, IEnumerable<Gate> availableGates, bool staysOpen, Func<Gate, MenuItem> itemGenerator )
        {
            var commonGatesMenu = new MenuItem { Header = Properties.Resources.Common_CommonGate };
            foreach( var gate in from gate in availableGates
                                 where gate.DataSetRef == dataSet
                                 where gate.GetGateType() == GateType.Common
                                 orderby gate.Name
                                 select gate )
            {
                commonGatesMenu.Items.Add( itemGenerator( gate ) );
            }

            if( commonGatesMenu.Items.Count == 0 )
                commonGatesMenu.Items.Add( NewPlaceholderItem( Properties.Resources.Sheet_NoGatesDefined, staysOpen ) );

            items.Add( commonGatesMenu );
        }

        /// <summary>
        /// Same filtering, ordering and placeholder as the common submenu, for quadrant gates.
        /// </summary>
        internal static void AddQuadGateSubmenu( this ItemCollection items, DataSetRef dataSet, IEnumerable<Gate> availableGates, bool staysOpen, Func<Gate, MenuItem> itemGenerator )
        {
            var quadGatesMenu = new MenuItem { Header = Properties.Resources.Common_QuadrantGate };
            foreach( var gate in from gate in availableGates
                                 where gate.DataSetRef == dataSet
                                 where gate.GetGateType() == GateType.Quadrant
                                 orderby gate.Name
                                 select gate )
            {
                quadGatesMenu.Items.Add( itemGenerator( gate ) );
            }

            if( quadGatesMenu.Items.Count == 0 )
                quadGatesMenu.Items.Add( NewPlaceholderItem( Properties.Resources.Sheet_NoGatesDefined, staysOpen ) );

            items.Add( quadGatesMenu );
        }

        /// <summary>
        /// Same filtering, ordering and placeholder as the common submenu, for boolean gates.
        /// </summary>
        internal static void AddBooleanGateSubmenu( this ItemCollection items, DataSetRef dataSet, IEnumerable<Gate> availableGates, bool staysOpen, Func<Gate, MenuItem> itemGenerator )
        {
            var booleanGatesMenu = new MenuItem { Header = Properties.Resources.Common_BooleanGate };
            foreach( var gate in from gate in availableGates
                                 where gate.DataSetRef == dataSet
                                 where gate.GetGateType() == GateType.Boolean
                                 orderby gate.Name
                                 select gate )
            {
                booleanGatesMenu.Items.Add( itemGenerator( gate ) );
            }

            if( booleanGatesMenu.Items.Count == 0 )
                booleanGatesMenu.Items.Add( NewPlaceholderItem( Properties.Resources.Sheet_NoGatesDefined, staysOpen ) );

            items.Add( booleanGatesMenu );
        }
        #endregion // Category-Level Detachments

        #endregion // Common Menu Construction Items
    } // static class GateMenuConstructionExtensions

    // Contains information about histogram settings.
    public class HistogramSettings
	{
        public bool AutoComputeLimits { get; set; }
        public bool ClipChannels { get; set; }
        public Brush FillBrush { get; set; }
        public double Maximum { get; set; }
        public double Minimum { get; set; }
        public BinScale Scale { get; set; }
        public bool ShowGridLines { get; set; }
        public bool ShowLabel { get; set; }
        public bool ShowTickMarks { get; set; }
        public bool SmoothData { get; set; }
		public ColorMode ColorMode { get; set; }
		public int? SmoothLevel { get; set; }
		public byte? Opacity { get; set; }
	}

}
