using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using DevComponents.WpfRibbon;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Properties;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The base class for all the parts of the Mainframe Panel
    /// area</summary>
    public class BaseActivityView : BaseView
    {
        #region Constructor
        /// <summary>
        ///  Default constructor</summary>
        public BaseActivityView()
        {
            // Throws if the MaxPaneWidth resource is missing or is not a double, since the
            // unboxing cast must match exactly.
            _MaxAttrWidth = (double)FindResource("MaxPaneWidth");

            // For keyboard handling.
            Focusable = true;

            // Define the columns.
            ColumnLeft.Width = new GridLength(1.0, GridUnitType.Auto); //Left pane
            // Binding the column minimum to the pane minimum keeps the grid column from shrinking
            // below what the pane itself allows.
            ColumnLeft.SetBinding(ColumnDefinition.MinWidthProperty, new Binding("PaneLeft.MinWidth") { Source = this });
            ColumnAttr.Width = new GridLength(1.0, GridUnitType.Auto); //Attribute pane
            ColumnAttr.SetBinding(ColumnDefinition.MinWidthProperty, new Binding("PaneAttr.MinWidth") { Source = this });
            // The output column takes all remaining space but never less than 375, which
            // PaneSizeChanged subtracts before sizing the other panes.
            ColumnRight.Width = new GridLength(1.0, GridUnitType.Star);// Output data pane
            ColumnRight.MinWidth = 375;

            Grid.ColumnDefinitions.Add(ColumnLeft);
            Grid.ColumnDefinitions.Add(ColumnAttr);
            Grid.ColumnDefinitions.Add(ColumnRight);

            // Configure the pane managers.
            PaneLeft.Margin = new Thickness(0);
            // Only one sidebar element may be expanded at a time in the left pane.
            PaneLeft.SidebarVisibility = SidebarVisibility.SingleExpandedElement;
            PaneLeft.SizeChanged += PaneSizeChanged;
            Grid.SetColumn(PaneLeft, 0);
            Grid.Children.Add(PaneLeft);


            PaneAttr.Margin = new Thickness(0);
            PaneAttr.SizeChanged += PaneSizeChanged;
            Grid.SetColumn(PaneAttr, 1);
            Grid.Children.Add(PaneAttr);

            // Configure the sheet manager.
            SheetManagerView.HorizontalAlignment = HorizontalAlignment.Stretch;
            SheetManagerView.VerticalAlignment = VerticalAlignment.Stretch;
            // Column indices 0, 1 and 2 follow the order the column definitions were added above;
            // reordering those adds changes which pane lands where.
            Grid.SetColumn(SheetManagerView, 2);
            Grid.Children.Add(SheetManagerView);

            // Give each element of the grid a meaningful name.
            Grid.Name = "MainGrid";
            PaneLeft.Name = "PaneManagerWorklist";
            PaneAttr.Name = "PaneManagerAttributes";

            SheetManagerView.Name = "_SheetManagerView";


            // Populate the lower left pane.
            PaneLeft.DisplayPaneVisibility = Visibility.Visible;

            // Each element gets two sizes for its view; the parameter entry leaves extra room so
            // its OK button stays inside the window when expanded.
            var elements = new List<Element>();

            //Note - You need to give abit of room for the user editing the parameters. otherwise when you exapnd the window
            //the user will be unable to hit OK because it's outside the borders of the window.
            elements.Add(new Element(Properties.Resources.Main_ParametersHeader, new Size(235, 190), new Size(235, 200), ParameterView));
            elements.Add(new Element(UI.Properties.Resources.Main_CompensationHeader, new Size(235, 140), new Size(235, 200), CompensationView));
            elements.Add(new Element(UI.Properties.Resources.Main_ColorPrecedenceHeader, new Size(235, 265), new Size(235, 300), ColorPrecedenceView));
            elements.Add(new Element(UI.Properties.Resources.Main_ProtocolOptionsHeader, new Size(235, 150), new Size(235, 200), ProtocolOptionView));

            // just need to use the .SetElements()
            PaneAttr.SetElements(elements);
            // Set the grid as the main content to the current UI element.
            Content = Grid;
            // Hooked last so the handler never runs before the grid and panes are in place.
            SizeChanged += BaseActivityViewSizeChanged;
        }
        #endregion //Constructor

        #region Properties

        public new AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }
        public BaseActivityPresenter Presenter
        {
            get
            {
                return (BaseActivityPresenter)base.Presenter;
            }
        }


        /// <summary>
        /// Gets the top-level grid  for this instance. </summary>
        /// <value>
        /// The HostedControl grid in this instance.</value>
        public Grid Grid
        {
            get
            {
                return _Grid;
            }
        }

        public ColumnDefinition ColumnLeft
        {
            get
            {
                return _ColumnLeft;
            }
        }

        public ColumnDefinition ColumnAttr
        {
            get
            {
                return _ColumnAttr;
            }
        }

        public ColumnDefinition ColumnRight
        {
            get
            {
                return _ColumnRight;
            }
        }

        /// <summary>
        /// Gets the max width of the attribute pane.</summary>
        public Double MaxAttrWidth
        {
            get
            {
                return _MaxAttrWidth;
            }
        }

        public ParameterView ParameterView
        {
            get
            {
                return _ParameterView;
            }
        }

        public CompensationView CompensationView
        {
            get
            {
                return _CompensationView;
            }
        }

        public ColorPrecedenceView ColorPrecedenceView
        {
            get
            {
                return _ColorPrecedenceView;
            }
        }

        public ProtocolOptionView ProtocolOptionView
        {
            get
            {
                return _ProtocolOptionView;
            }
        }

        public AnalysisSheetManagerView SheetManagerView
        {
            get
            {
                return _SheetManagerView;
            }
        }

        /// <summary>
        /// Gets the left pane grid.</summary>
        /// <value>
        /// This property gets the left pane grid for this instance.</value>
        public PaneManager PaneLeft
        {
            get
            {
                return _PaneLeft;
            }
        }
        /// <summary>
        /// Gets the attribute pane grid.</summary>
        /// <value>
        /// This property gets the attribute pane grid for this instance.</value>
        public PaneManager PaneAttr
        {
            get
            {
                return _PaneAttr;
            }
        }
        #endregion //Properties

        #region Methods

        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            // Sizes depend on the model's worklist, so they can only be set once the model is
            // linked.
            UpdateVisibilitiesAndSizes();
        }

        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            base.ModelChanged(e);

            UpdateVisibilitiesAndSizes();
        }

        // IDisposable implementation
        #region IDisposable Members

        /// <summary>
        /// Disposes of resources held by this object. 
        /// Call this when the object is no longer needed.</summary>
        /// 
        /// <param name="disposing">
        /// Whether the object is being disposed of (rather than garbage-collected).</param>
        protected override void Dispose(bool disposing)
        {
            // Child views are disposed and references dropped only on explicit disposal;
            // finalization passes straight to the base.
            if (disposing)
            {
                // Unhooked first so no resize can reach PaneSizeChanged while the panes and
                // columns below are being cleared.
                SizeChanged -= BaseActivityViewSizeChanged;

                if (_SheetManagerView != null)
                {
                    _SheetManagerView.Dispose();
                    _SheetManagerView = null;
                }
                if (_ParameterView != null)
                {
                    _ParameterView.Dispose();
                    _ParameterView = null;
                }
                if (_CompensationView != null)
                {
                    _CompensationView.Dispose();
                    _CompensationView = null;
                }
                if (_ColorPrecedenceView != null)
                {
                    _ColorPrecedenceView.Dispose();
                    _ColorPrecedenceView = null;
                }
                if (_ProtocolOptionView != null)
                {
                    _ProtocolOptionView.Dispose();
                    _ProtocolOptionView = null;
                }

                // The pane managers are only detached, not disposed, because they expose no
                // Dispose here.
                if (_PaneLeft != null)
                {
                    _PaneLeft.SizeChanged -= PaneSizeChanged;
                    _PaneLeft = null;
                }

                if (_PaneAttr != null)
                {
                    _PaneAttr.SizeChanged -= PaneSizeChanged;
                    _PaneAttr = null;
                }

                _Grid = null;
                _ColumnLeft = null;
                _ColumnAttr = null;
                _ColumnRight = null;
            }

            base.Dispose(disposing);
        }

        #endregion //IDisposable Members

        /// <summary>
        /// Places a view in the output column beside the sheet manager, collapsed until
        /// <see cref="ShowInOutputColumn"/> picks it.</summary>
        protected void AddToOutputColumn(UIElement view)
        {
            view.Visibility = Visibility.Collapsed;
            Grid.SetColumn(view, 2);
            Grid.Children.Add(view);
        }

        /// <summary>
        /// Shows one element of the output column and collapses the others.</summary>
        protected void ShowInOutputColumn(UIElement shown)
        {
            foreach (UIElement child in Grid.Children)
            {
                if (Grid.GetColumn(child) == 2)
                {
                    child.Visibility = ReferenceEquals(child, shown) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Creates an item of the application menu; the command parameter and the sub-items are
        /// optional.</summary>
        protected static ButtonDropDown CreateMenuItem(string header, ICommand command, object commandParameter, params ButtonDropDown[] items)
        {
            var menuItem = new ButtonDropDown { Header = header, Command = command, CommandParameter = commandParameter };
            foreach (var item in items)
            {
                menuItem.Items.Add(item);
            }
            return menuItem;
        }
        #endregion //Methods

        #region Event handlers
        private void BaseActivityViewSizeChanged(object sender,
                                                 SizeChangedEventArgs e)
        {
            // Pins the grid to the view's current size so the forced layout below measures against
            // it.
            Grid.Width = ActualWidth;
            Grid.Height = ActualHeight;

            InvalidateMeasure();
            InvalidateArrange(); // make sure this forces the update
            // Forcing layout now makes the panes' ActualWidth current before PaneSizeChanged reads
            // it; without it the limits would be computed from the previous size.
            UpdateLayout(); // that's the trick, that guarantees that I get an up-to-date ActualWidth of the pane on my event
            
            // Called with null arguments; PaneSizeChanged never reads its sender or event args.
            PaneSizeChanged(null, null);
        }

        /// <summary>
        ///  Fires whenever either one of the pane manager are resized.</summary>
        internal void PaneSizeChanged(object sender,
                                      SizeChangedEventArgs e)
        {
            // Enforce the max width of each pane automatically, to
            // account for the possibility that the enclosing Window
            // might get resized or the sidebar might expand/collapse.
            // 
            // We run this code after the window first loads, upon
            // resizes, and upon expansion/collapsing of the sidebars.

            Double mainSize = ActualWidth;

            // Width left for the two side panes once the output column keeps its minimum, e.g.
            // 1200 - 375 = 825.
            mainSize -= ColumnRight.MinWidth;

            Double otherMinWidth = ((PaneAttr.Visibility == Visibility.Visible)
                                    ? PaneAttr.MinWidth
                                    : 0);

            // The left pane may fill what remains after the attribute pane's minimum, but never
            // less than its own minimum; e.g. 825 - 235 = 590, or its minimum if that is larger.
            Double max = Math.Max(PaneLeft.MinWidth, (mainSize - otherMinWidth));

            // MaxWidth is written only when it really changes, which avoids repeated layout passes
            // and SizeChanged events feeding back into this handler.
            if (!DoubleUtilities.AreClose(max, PaneLeft.MaxWidth))
            {
                PaneLeft.MaxWidth = max;
            }

            // Takes off the width the left pane actually uses, capped at its new maximum, e.g. 825
            // - 300 = 525 left for the attribute pane.
            mainSize -= Math.Min(PaneLeft.MaxWidth,
                                 PaneLeft.ActualWidth);

            // The attribute pane is held between its minimum and the MaxPaneWidth resource, and is
            // limited further by the width left over.
            max = Math.Max(PaneAttr.MinWidth, Math.Min(MaxAttrWidth, mainSize));

            if (!DoubleUtilities.AreClose(max, PaneAttr.MaxWidth))
            {
                PaneAttr.MaxWidth = max;
            }

            // Take care of the case where a pane's width exceeds its new maximum width.

            if (PaneLeft.ActualWidth > PaneLeft.MaxWidth)
            {
                PaneLeft.Width = PaneLeft.MaxWidth;
            }

            if (PaneAttr.ActualWidth > PaneAttr.MaxWidth)
            {
                PaneAttr.Width = PaneAttr.MaxWidth;
            }
        }


        protected virtual void UpdateVisibilitiesAndSizes()
        {
            // The attribute pane is shown only when exactly one worklist entry is selected; none
            // or several collapse it.
            if (this.Model.Worklist.SelectedEntryCount != 1)
            {
                if (PaneAttr.Visibility == Visibility.Visible)
                {
                    // The binding must go before the minimum is set to 0, otherwise the bound pane
                    // minimum would keep the collapsed column open.
                    System.Windows.Data.BindingOperations.ClearBinding(ColumnAttr, ColumnDefinition.MinWidthProperty);
                    ColumnAttr.MinWidth = 0;
                    PaneAttr.Visibility = Visibility.Collapsed;
                    // Limits are recomputed because a collapsed attribute pane no longer takes its
                    // minimum from the left pane's space.
                    PaneSizeChanged(null, null);
                }
            }
            else
            {
                if (PaneAttr.Visibility != Visibility.Visible)
                {
                    // The value is set first and then bound again, so the column is right even
                    // before the binding first updates.
                    ColumnAttr.MinWidth = PaneAttr.MinWidth;
                    ColumnAttr.SetBinding(ColumnDefinition.MinWidthProperty, new Binding("PaneAttr.MinWidth") { Source = this });
                    PaneAttr.Visibility = Visibility.Visible;
                    PaneSizeChanged(null, null);
                }
            }
        }

        #endregion Event handlers


        private Grid _Grid = new Grid();
        private ColumnDefinition _ColumnLeft = new ColumnDefinition();
        private ColumnDefinition _ColumnAttr = new ColumnDefinition();
        private ColumnDefinition _ColumnRight = new ColumnDefinition();
        private PaneManager _PaneLeft = new PaneManager();
        private PaneManager _PaneAttr = new PaneManager();
        private AnalysisSheetManagerView _SheetManagerView = new AnalysisSheetManagerView();
        private ParameterView _ParameterView = new ParameterView();
        private CompensationView _CompensationView = new CompensationView();
        private ColorPrecedenceView _ColorPrecedenceView = new ColorPrecedenceView();
        private ProtocolOptionView _ProtocolOptionView = new ProtocolOptionView();
        private readonly Double _MaxAttrWidth;
    }
}
