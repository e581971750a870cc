/*
 * Hosts a set of Element controls as stacked, resizable rows in a grid (DisplayPane) beside a
 * rotated sidebar that has one toggle button per element, and lets the whole pane collapse down to
 * just that sidebar. SetElements fills Elements and builds one RowDefinition and one toggle per
 * element. UpdateGrid then lays out the visible elements with a splitter row between neighbours
 * and recomputes the minimum sizes. A PaneManagerSettings held in _State records widths, row
 * heights and visibilities: UpdateState refreshes it from the live layout, and LoadFromState
 * pushes a saved one back. The Updating flag, set by BeginUpdate and cleared by EndUpdate, holds
 * back grid rebuilds and the visibility callback so that a batch of changes is laid out once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Pane
{
    public partial class PaneManager
    {
        #region Public API

        /// <summary>
        /// Raised after the display pane is shown or collapsed and the width has been adjusted. It
        /// is not raised for changes made while Updating is set, such as those in LoadFromState.
        /// </summary>
        public event EventHandler DisplayPaneVisibilityChanged;

        /// <summary>
        /// On collapse, the current width is saved in ExpandedSize and Width is set to NaN so the
        /// control shrinks to its content; on expand, that saved width is restored. The minimum
        /// width is recomputed before listeners are told, so they see the new limits.
        /// </summary>
        private void OnDisplayPaneVisibilityChanged(EventArgs e)
        {

            if (DisplayPaneVisibility == Visibility.Collapsed)
            {
                ExpandedSize = ActualWidth;
                Width = Double.NaN;
            }
            else
            {
                Width = ExpandedSize;
            }

            UpdateMinsAndMaxes();


            if (DisplayPaneVisibilityChanged != null)
            {
                DisplayPaneVisibilityChanged(this, e);
            }
        }

        /// <summary>
        /// Each read first rebuilds the snapshot from the live layout, so the result reflects
        /// current widths, row heights and visibilities rather than the last loaded ones.
        /// </summary>
        public PaneManagerSettings State
        {
            get
            {
                UpdateState();
                return _State;
            }
        }

        /// <summary>
        /// Splitter thickness comes from the resource dictionary; FindResource throws if the key is
        /// absent.
        /// </summary>
        private double GridSplitterSize
        {
            get { return (double)FindResource("GridSplitterSize"); }
        }

        #endregion

        #region Public DPs

        public Visibility DisplayPaneVisibility
        {
            get { return (Visibility)GetValue(DisplayPaneVisibilityProperty); }
            set { SetValue(DisplayPaneVisibilityProperty, value); }
        }
        /// <summary>
        /// Defaults to Collapsed. Changes go through DisplayPaneVisibilityChangedCallback, which
        /// skips the width handling while an update batch is open.
        /// </summary>
        public static readonly DependencyProperty DisplayPaneVisibilityProperty =
            DependencyProperty.Register("DisplayPaneVisibility",
                                        typeof(Visibility), typeof(PaneManager), new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, DisplayPaneVisibilityChangedCallback));

        public SidebarVisibility SidebarVisibility
        {
            get { return (SidebarVisibility)GetValue(SidebarVisibilityProperty); }
            // The CLR setter also rebuilds the grid. A value set through SetValue or a binding
            // bypasses this setter and only triggers the callback, which refreshes the sidebar.
            set
            {
                SetValue(SidebarVisibilityProperty, value);
                UpdateGrid();
            }
        }
        public static readonly DependencyProperty SidebarVisibilityProperty =
            DependencyProperty.Register("SideBarVisibility", typeof(SidebarVisibility),
                                        typeof(PaneManager), new FrameworkPropertyMetadata(SidebarVisibility.Always, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, UpdateSidebarCallback));

        static private void UpdateSidebarCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PaneManager pm = sender as PaneManager;
            pm.UpdateSidebar();
        }

        static private void DisplayPaneVisibilityChangedCallback(DependencyObject sender,
                                                      DependencyPropertyChangedEventArgs e)
        {
            PaneManager pm = sender as PaneManager;

            if (!pm.Updating)
            {
                pm.OnDisplayPaneVisibilityChanged(EventArgs.Empty);
            }
        }
        #endregion
        #region Private variables
        /// <summary>
        /// One row definition per entry in Elements, at the same index. UpdateGrid re-adds these
        /// same objects on every rebuild, so heights dragged with the splitters survive when rows
        /// are hidden and shown again.
        /// </summary>
        private List<RowDefinition> Definitions = new List<RowDefinition>();
        private List<Element> Elements = new List<Element>();
        /// <summary>
        /// Starts as an empty snapshot with no elements; SetElements replaces it through
        /// InitializeState.
        /// </summary>
        private PaneManagerSettings _State = new PaneManagerSettings(0, 0,
                                                        new List<double>(),
                                                        new List<bool>(),
                                                        false, 0);
        #endregion

        public PaneManager()
        {
            InitializeComponent();
            // With itself as DataContext, bindings declared without a source resolve against this
            // control's properties.
            DataContext = this;
        }

        /// <summary>
        /// Settings whose element count differs from Elements are rejected, because sizes and
        /// visibilities are applied by index.
        /// </summary>
        public void LoadFromState(PaneManagerSettings state)
        {
            if (state.ElementCount != Elements.Count)
            {
                throw new ArgumentException(
                    "The number of Elements in the input does not match the number of Elements in the Pane Manager.");
            }

            _State = state;

            LoadFromState();
        }

        /// <summary>
        /// Visibilities are applied inside an update batch, so the grid is rebuilt once, in
        /// EndUpdate. The visibility callback is suppressed there, so ExpandedSize is taken from
        /// the settings directly. Row heights are applied after the rebuild and the minimums are
        /// recomputed. A stored Width or Height below the new minimum is raised to it, and then the
        /// minimums are computed again with the final width.
        /// </summary>
        private void LoadFromState()
        {
            try
            {
                BeginUpdate();
                Width = _State.PaneManagerWidth;
                Height = _State.PaneManagerHeight;
                DisplayPaneVisibility = _State.DisplayPaneVisibility
                                                ? Visibility.Visible
                                                : Visibility.Collapsed;
                ExpandedSize = _State.DisplayPaneExtendedSize;

                for (int i = 0; i < Elements.Count; i++)
                {
                    // InitializeElements keeps sidebar child 0, so the toggle for element i sits
                    // at i + 1.
                    ToggleButton tb = Sidebar.Children[i + 1] as ToggleButton;

                    if (_State.GetElementVisibility(i))
                    {
                        Elements[i].Visibility = Visibility.Visible;
                        tb.IsChecked = true;
                    }
                    else
                    {
                        Elements[i].Visibility = Visibility.Collapsed;
                        tb.IsChecked = false;
                    }
                }
            }
            finally
            {
                EndUpdate();
            }

            // A NaN size leaves that row's current height alone. Stored values are star weights,
            // so only their ratios count: weights 1 and 3 split the free height 25% / 75%.
            for (int i = 0; i < Definitions.Count; i++)
            {
                if (!Double.IsNaN(_State.GetElementSize(i)))
                {
                    Definitions[i].Height = new GridLength(_State.GetElementSize(i), GridUnitType.Star);
                }
            }
            UpdateMinsAndMaxes();
            // NaN means automatic sizing, which has no value to clamp.
            if (!Double.IsNaN(Width) && Width < MinWidth)
            {
                Width = MinWidth;
            }
            if (!Double.IsNaN(Height) && Height < MinHeight)
            {
                Height = MinHeight;
            }

            UpdateMinsAndMaxes();
        }

        /// <summary>
        /// Width comes from ActualWidth, but height uses the Height property, which is NaN when
        /// height is automatic. Row sizes are the star values of Definitions. The restore width is
        /// ExpandedSize while the pane is collapsed and the current width while it is shown.
        /// </summary>
        private void UpdateState()
        {
            _State = new PaneManagerSettings(
                ActualWidth,
                Height,
                Definitions.Select(D => D.Height.Value),
                Elements.Select(E => E.Visibility == Visibility.Visible),
                DisplayPaneVisibility == Visibility.Visible,
                DisplayPaneVisibility != Visibility.Visible ? ExpandedSize : ActualWidth);
        }

        /// <summary>
        /// The sidebar has a 90-degree layout rotation, so its ActualHeight is the horizontal space
        /// it takes. When collapsed, the control sizes automatically and only the sidebar is
        /// required. When shown, the display pane's minimum and the outer splitter's width are
        /// added.
        /// </summary>
        private void UpdateMinsAndMaxes()
        {
            if (DisplayPaneVisibility == Visibility.Collapsed)
            {
                Width = Double.NaN;
                MinWidth = Sidebar.ActualHeight;
                return;
            }
            MinWidth = Sidebar.ActualHeight + DisplayPane.MinWidth + gsSizer.Width;
        }

        /// <summary>
        /// Resizes the whole control by the outer splitter's horizontal drag, clamped to
        /// MinWidth..MaxWidth. For example, ActualWidth 300 with a change of -250 gives 50, which
        /// is below a MinWidth of 100, so Width becomes 100.
        /// </summary>
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double next = ActualWidth + e.HorizontalChange;

            if (next < MinWidth)
            { Width = MinWidth; }
            else if (next > MaxWidth)
            { Width = MaxWidth; }
            else
            { Width = next; }
        }

        private void BeginUpdate()
        {
            Updating = true;
        }

        /// <summary>
        /// The flag is cleared before UpdateGrid is called, since UpdateGrid returns at once while
        /// it is set; the batch is then laid out in one rebuild.
        /// </summary>
        private void EndUpdate()
        {
            Updating = false;
            UpdateGrid();
        }

        private bool Updating = false;
        /// <summary>
        /// Width to restore when the display pane is shown again; saved on collapse.
        /// </summary>
        private double ExpandedSize;

        #region Non-trivial logic
        /// <summary>
        /// Builds a fresh snapshot for the new elements, using each element's ideal height as its
        /// size and its current Visibility as its visibility.
        /// </summary>
        private void InitializeState()
        {
            List<double> el_Sizes = new List<double>();
            List<bool> el_Visibilities = new List<bool>();

            for (int i = 0; i < Elements.Count; i++)
            {
                el_Sizes.Add(Elements[i].IdealSize.Height);
                el_Visibilities.Add(Elements[i].Visibility == Visibility.Visible);
            }

            _State = new PaneManagerSettings(ActualWidth, Height,
                                             el_Sizes,
                                             el_Visibilities,
                                             DisplayPaneVisibility
                                                    == Visibility.Visible,
                                             ExpandedSize);
        }
        public void SetElements(Element element)
        {
            SetElements(new List<Element> { element });
        }

        /// <summary>
        /// The finally block still initialises state, rebuilds rows and toggles, and closes the
        /// batch even if enumerating elements throws, so Updating is not left set.
        /// </summary>
        public void SetElements(IEnumerable<Element> elements)
        {
            try
            {
                BeginUpdate();
                Elements.Clear();

                foreach (Element e in elements)
                {
                    Elements.Add(e);
                }
            }
            finally
            {
                InitializeState();
                InitializeElements();
                EndUpdate();
            }
        }

        /// <summary>
        /// Rebuilds the rows from scratch. Old row definitions and splitters are removed, and each
        /// visible element in order gets its own row. Before every visible element except the
        /// first, an Auto row holding a new splitter is inserted. For example, with elements 0 and
        /// 2 visible: row 0 holds element 0, row 1 a splitter, row 2 element 2. The minimum height
        /// sums the element minimums and splitter heights; the minimum width is the widest element
        /// minimum.
        /// </summary>
        private void UpdateGrid()
        {
            if (Updating) { return; }

            // The element count has changed since the rows were built, so rows and toggles are
            // recreated first.
            if (Elements.Count != Definitions.Count)
            {
                InitializeElements();
            }

            DisplayPane.RowDefinitions.Clear();

            // Iterating backwards keeps RemoveAt from shifting children not yet checked.
            for (int i = DisplayPane.Children.Count -1; i >= 0; i--)
            {
                if (DisplayPane.Children[i] is GridSplitter)
                {
                    DisplayPane.Children.RemoveAt(i);
                }
            }

            int rowOffset = 0;


            double maxMinWidth = 0;
            double sumMinHeight = 0;

            for (int i = 0; i < Elements.Count; i++)
            {
                if (Elements[i].Visibility == Visibility.Visible)
                {
                    sumMinHeight += Elements[i].MinSize.Height;
                    maxMinWidth = Math.Max(maxMinWidth, Elements[i].MinSize.Width);

                    if (rowOffset > 0)
                    {
                        GridSplitter gsSplit = new GridSplitter();
                        gsSplit.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
                        gsSplit.HorizontalAlignment = HorizontalAlignment.Stretch;
                        gsSplit.VerticalAlignment = VerticalAlignment.Stretch;
                        DisplayPane.Children.Add(gsSplit);
                        gsSplit.ResizeDirection = GridResizeDirection.Rows;

                        gsSplit.Height = GridSplitterSize;
                        sumMinHeight += gsSplit.Height;

                        RowDefinition rdSplit = new RowDefinition();
                        rdSplit.Height = new GridLength(0, GridUnitType.Auto);
                        DisplayPane.RowDefinitions.Add(rdSplit);

                        Grid.SetColumn(gsSplit, 0);
                        Grid.SetRow(gsSplit, rowOffset);
                        rowOffset++;
                    }

                    DisplayPane.RowDefinitions.Add(Definitions[i]);

                    Grid.SetRow(Elements[i], rowOffset);
                    Grid.SetColumn(Elements[i], 0);
                    rowOffset++;
                }
            }

            DisplayPane.MinWidth = maxMinWidth;
            DisplayPane.MinHeight = sumMinHeight;

            Sidebar.MinWidth = Sidebar.DesiredSize.Height;

            // When the pane is collapsed, only the sidebar limits the height. When it is shown,
            // the limit is the larger of the sidebar and the stacked element minimums.
            MinHeight = DisplayPaneVisibility == Visibility.Visible
                            ? Math.Max(DisplayPane.MinHeight, Sidebar.MinWidth)
                            : Sidebar.MinWidth;

            UpdateSidebar();

            UpdateMinsAndMaxes();
        }

        /// <summary>
        /// Removes every element child and every sidebar child after the first. For each element it
        /// then creates a star row, adds the element to DisplayPane and adds a toggle whose text
        /// follows the element's Header. The show/hide button's -90 rotation cancels the sidebar's
        /// 90, so the sidebar stacks vertically while that button keeps its normal orientation.
        /// </summary>
        private void InitializeElements()
        {
            Definitions.Clear();
            DisplayPane.Children.Clear();
            Sidebar.Children.RemoveRange(1, Sidebar.Children.Count - 1);

            Sidebar.LayoutTransform = new RotateTransform(90);
            ShowHideButton.LayoutTransform = new RotateTransform(-90);

            foreach (Element e in Elements)
            {
                double size = _State.GetElementSize(Elements.IndexOf(e));
                // A stored size of NaN or 0 falls back to the ideal height, and one below the
                // minimum is raised to it. For example, a stored 20 with MinSize.Height 50 gives
                // 50.
                double setSize = (Double.IsNaN(size) || size == 0) ?
                    e.IdealSize.Height :
                    (size < e.MinSize.Height) ? e.MinSize.Height : size;

                RowDefinition elementRowDef = new RowDefinition();
                elementRowDef.Height = new GridLength(setSize, GridUnitType.Star);
                elementRowDef.MinHeight = e.MinSize.Height;
                Definitions.Add(elementRowDef);

                DisplayPane.Children.Add(e);

                // Removing before adding keeps a single subscription per element when SetElements
                // is called again with the same elements.
                e.HideButtonClicked -= Element_HideButtonClicked;
                e.HideButtonClicked += Element_HideButtonClicked;
                e.SizesChanged -= Element_SizesChanged;
                e.SizesChanged += Element_SizesChanged;

                ToggleButton newButton = new ToggleButton();
                newButton.Padding = new Thickness(0);
                newButton.Margin = new Thickness(3);
                newButton.IsChecked = _State.GetElementVisibility(Elements.IndexOf(e));

                newButton.Click += ToggleButton_Click;

                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.NoWrap;
                tb.TextTrimming = TextTrimming.CharacterEllipsis;
                Binding bind = new Binding("Header");
                bind.Source = e;
                bind.Mode = BindingMode.OneWay;
                tb.SetBinding(TextBlock.TextProperty, bind);
                newButton.Content = tb;

                Sidebar.Children.Add(newButton);
            }
        }

        /// <summary>
        /// The element's sizes may have changed, so rows and limits are recomputed.
        /// </summary>
        private void Element_SizesChanged(object sender, EventArgs e)
        {
            UpdateGrid();
        }

        /// <summary>
        /// State is refreshed before the swap so current row heights are captured; the swap then
        /// updates the visibility entry in that fresh snapshot.
        /// </summary>
        private void Element_HideButtonClicked(object sender, EventArgs e)
        {
            UpdateState();

            Element el = sender as Element;
            SwapVisibility(el);
            UpdateGrid();
        }

        /// <summary>
        /// The toggle's position among the sidebar children, minus the first child, gives the
        /// element index. If the element is already visible but the pane is collapsed, the click
        /// opens the pane instead of hiding the element, and re-checks the button the click had
        /// just unchecked.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = sender as ToggleButton;

            int element = Sidebar.Children.IndexOf(toggleButton) - 1;

            if (Elements[element].Visibility == Visibility.Visible
                && DisplayPaneVisibility != Visibility.Visible)
            {
                DisplayPaneVisibility = Visibility.Visible;
                toggleButton.IsChecked = true;
                return;
            }

            UpdateState();
            SwapVisibility(Elements[element]);
            UpdateGrid();
        }

        /// <summary>
        /// With exactly one element, a single left click on the sidebar is forwarded as a Click on
        /// the first toggle button, reaching ToggleButton_Click. Double clicks, and sidebars with
        /// any other element count, are ignored.
        /// </summary>
        private void Sidebar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 1)
            { return; }
            if (Elements.Count != 1)
            { return; }
            foreach (var item in Sidebar.Children)
            {
                if (item is ToggleButton)
                {
                    (item as UIElement).RaiseEvent(
                        new RoutedEventArgs(ToggleButton.ClickEvent, item));
                    break;
                }
            }


        }
        /// <summary>
        /// Showing an element first opens a collapsed pane; hiding the last visible element
        /// collapses the pane. The sidebar toggle is then synced to the new visibility stored in
        /// _State.
        /// </summary>
        private void SwapVisibility(Element element)
        {
            if (element.Visibility != Visibility.Visible && DisplayPaneVisibility != Visibility.Visible)
            {
                DisplayPaneVisibility = Visibility.Visible;
            }

            int i = Elements.IndexOf(element);

            if (element.Visibility == Visibility.Visible)
            {
                _State.SetElementVisibility(i, false);
                element.Visibility = Visibility.Collapsed;
                if (!Elements.Any(E => E.Visibility == Visibility.Visible)
                    && DisplayPaneVisibility != Visibility.Collapsed)
                {
                    DisplayPaneVisibility = Visibility.Collapsed;
                }


            }
            else
            {
                element.Visibility = Visibility.Visible;
                _State.SetElementVisibility(i, true);
            }

            ToggleButton tb = Sidebar.Children[i + 1] as ToggleButton;
            tb.IsChecked = _State.GetElementVisibility(i);
        }

        #endregion

        /// <summary>
        /// The show/hide button is enabled only while at least one element is visible. In Always
        /// mode, both the sidebar and the button are shown. In Auto mode, the button is hidden and
        /// the sidebar appears only while some element is hidden. Any other value throws.
        /// </summary>
        private void UpdateSidebar()
        {
            int visElements = Elements.Where(E => E.Visibility == Visibility.Visible).Count();

            if (visElements > 0)
            { ShowHideButton.IsEnabled = true; }
            else
            { ShowHideButton.IsEnabled = false; }

            switch (SidebarVisibility)
            {
                case SidebarVisibility.Always:
                    ShowHideButton.Visibility = Visibility.Visible;
                    Sidebar.Visibility = Visibility.Visible;
                    break;
                case SidebarVisibility.Auto:
                    ShowHideButton.Visibility = Visibility.Collapsed;
                    if (visElements == Elements.Count)
                    {
                        Sidebar.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Sidebar.Visibility = Visibility.Visible;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The property callback handles saving and restoring the width.
        /// </summary>
        private void ShowHideButton_Click(object sender, RoutedEventArgs e)
        {
            DisplayPaneVisibility = DisplayPaneVisibility == Visibility.Visible ?
                                    Visibility.Collapsed :
                                    Visibility.Visible;
        }

        /// <summary>
        /// ActualHeight is zero before layout, so limits and state are recomputed once the control
        /// has loaded.
        /// </summary>
        private void PMMain_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMinsAndMaxes();
            UpdateState();
        }

        private void Sidebar_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMinsAndMaxes();
            UpdateState();
        }

        /// <summary>
        /// When the rows grow taller than DockPanelMain, star heights are reset so the visible rows
        /// fit. If the largest visible row minimum times the visible count fits, the rows share the
        /// height evenly. For example, height 300 with 3 visible rows and a largest minimum of 80
        /// gives 240 ≤ 300, so each row gets weight 100. Otherwise each row's weight is its own
        /// minimum height. The snapshot is refreshed afterwards.
        /// </summary>
        private void DisplayPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DisplayPane.ActualHeight > DockPanelMain.ActualHeight)
            {
                double DPMHeight = DockPanelMain.ActualHeight;

                double minSize = 0;

                for (int i = 0; i < Elements.Count; i++)
                {
                    if (Elements[i].Visibility == Visibility.Visible)
                    {
                        minSize = Math.Max(minSize, Definitions[i].MinHeight);
                    }
                }

                int count = Elements.Where(E => E.Visibility == Visibility.Visible).Count();

                if (minSize * count <= DPMHeight)
                {
                    for (int i = Elements.Count - 1; i >= 0; i--)
                    {
                        if (Elements[i].Visibility == Visibility.Visible)
                        {
                            Definitions[i].Height = new GridLength(DPMHeight / count,
                                                                   GridUnitType.Star);
                        }
                    }
                }
                else
                {
                    for (int i = Elements.Count - 1; i >= 0; i--)
                    {
                        if (Elements[i].Visibility == Visibility.Visible)
                        {
                            Definitions[i].Height = new GridLength(Definitions[i].MinHeight,
                                                                  GridUnitType.Star);
                        }
                    }
                }
                UpdateState();
            }
        }
    }
}
