/*
 * Builds a movable popup menu for editing one comparison-plot series. The menu's extra content
 * holds a color picker, a delete button and an input-gate combo box. For parameter statistics, the
 * menu items list each measurement with its scale choices. The constructor builds the controls and
 * then fills them from the model's series; while it does, the Updating flag keeps the change
 * handlers from executing actions. Afterwards every user change becomes a model action carrying
 * the series selection and StartsNewInteraction. Display opens the menu, and closing it detaches
 * the menu from its target and raises Closed.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Selections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ColorMode = SELRODEX.Kaluza.UI.Common.ColorMode;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using Menu = SELRODEX.Kaluza.UI.Common.Controls.EnhancedContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using ResourceDictionary = System.Windows.ResourceDictionary;
using CorrelationSeries = SELRODEX.Kaluza.Model.CorrelationSeries;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
  {
  internal class ComparisonPlotSeriesConfigurationDisplay
    {
    private Button DeleteSeriesButton;
    private TwoTemplateComboBox InputGateComboBox;
    /// <summary>
    /// The scale item currently shown as checked. CheckMenuItem unchecks it before checking
    /// another, so at most one scale item carries a check mark.
    /// </summary>
    private MenuItem LastCheckedItem;
    private Menu Menu;
    private IModel Model;
    private ComparisonPlotSeriesSelection Series;
    private ColorPicker SeriesColor;
    /// <summary>
    /// Passed unchanged into every set action this display executes.
    /// </summary>
    private Boolean StartsNewInteraction;
    /// <summary>
    /// True only while Initialize copies series values into the controls, so the color and gate
    /// handlers do not turn those programmatic changes into model actions.
    /// </summary>
    private Boolean Updating;

    public ComparisonPlotSeriesConfigurationDisplay(IModel model, ComparisonPlotSeriesSelection series, Boolean startNewInteraction)
      {
      this.Model = model;
      this.Series = series;
      this.StartsNewInteraction = startNewInteraction;

      this.Menu = new Menu();
      this.Menu.AdditionalContentTitle = Resources.Sheet_SeriesConfiguration;
      this.Menu.AdditionalContent = this.CreateAdditionalContent();
      this.Menu.IsMovable = true;
      // Registered on the menu so that clicks on any item added later by AddParameterItems,
      // including nested scale items, reach one handler as they bubble up.
      this.Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.MenuItemClicked));

      // This must run after CreateAdditionalContent, since Initialize writes into SeriesColor and
      // InputGateComboBox.
      CorrelationSeries correlationSeries = series.GetComparisonPlotSeries(model);
      Initialize(correlationSeries);
      }

    public event EventHandler Closed;

    private FrameworkElement CreateAdditionalContent()
      {
      Grid grid = new Grid();
      // Merge resources to get SelesectedGateTemplate that is used in this display
      Uri uri = new Uri("pack://application:,,,/Kaluza.UI;component/Sheet/SheetItems/SheetItemTemplates.xaml");
      // The FindResource calls for the combo box templates below look the templates up through
      // this grid, so the merge must happen before them.
      grid.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 150, MaxWidth = 250 });
      grid.RowDefinitions.Add(new RowDefinition());
      grid.RowDefinitions.Add(new RowDefinition());
      // The grid's handlers run after the controls' own handlers as the events bubble. They mark
      // clicks and selection changes handled so these go no further than the grid.
      grid.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.ClickHandler));
      grid.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(this.ClickHandler));

      TextBlock colorLabel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Left, Text = Resources.Sheet_SeriesColor };
      Grid.SetRow(colorLabel, 0);
      Grid.SetColumn(colorLabel, 0);
      grid.Children.Add(colorLabel);

      // With LastChildFill off, the color picker stays docked at the left edge and the delete
      // button at the right edge.
      DockPanel panel = new DockPanel { LastChildFill = false };
      Grid.SetRow(panel, 0);
      Grid.SetColumn(panel, 1);
      grid.Children.Add(panel);

      this.SeriesColor = new ColorPicker
        {
        Height = 20,
        IsToggleButtonFocusable = false,
        Margin = new Thickness(3, 2, 3, 2),
        Mode = ColorMode.Colors,
        Width = 20
        };
      this.SeriesColor.SelectionChanged += this.SeriesColorChanged;
      DockPanel.SetDock(this.SeriesColor, Dock.Left);
      panel.Children.Add(this.SeriesColor);

      this.DeleteSeriesButton = new Button { Content = new Image { Source = AllStyles.FindGlobalResource<ImageSource>("imgTrash"), Style = AllStyles.FindGlobalResource<Style>("imgSmallStyle") }, Style = AllStyles.FindGlobalResource<Style>("btnTransparentStyle"), ToolTip = Resources.Sheet_DeleteSeriesToolTip };
      this.DeleteSeriesButton.Click += this.DeleteSeriesClicked;
      DockPanel.SetDock(this.DeleteSeriesButton, Dock.Right);
      panel.Children.Add(this.DeleteSeriesButton);

      TextBlock gateLabel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Left, Text = Resources.Sheet_InputGate };
      Grid.SetRow(gateLabel, 1);
      Grid.SetColumn(gateLabel, 0);
      grid.Children.Add(gateLabel);

      // Because SelectedValuePath is ActualName, SelectedValue reads and writes a gate name
      // string, which matches how Initialize sets it and how InputGateSelectionChanged passes it
      // on.
      this.InputGateComboBox = new TwoTemplateComboBox
      {
        ItemTemplate = AllStyles.FindResource<DataTemplate>(grid, "GateTemplate"),
        SelectedItemTemplate = AllStyles.FindResource<DataTemplate>(grid, "SelectedGateTemplate"),
        SelectedValuePath = "ActualName"
      };
      this.InputGateComboBox.SelectionChanged += this.InputGateSelectionChanged;
      Grid.SetRow(this.InputGateComboBox, 1);
      Grid.SetColumn(this.InputGateComboBox, 1);
      grid.Children.Add(this.InputGateComboBox);

      return grid;
      }

    public void Display(FrameworkElement placementTarget, PlacementMode placement)
      {
      // The menu is not attached and opened inside this call; the work is queued on the menu's
      // dispatcher at Input priority.
      this.Menu.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
        {
        placementTarget.ContextMenu = this.Menu;
        // The target is kept in Tag so that MenuClosed can undo the ContextMenu assignment.
        this.Menu.Tag = placementTarget;
        // MenuClosed removes this subscription again, so each open-and-close cycle adds and
        // removes one handler.
        this.Menu.Closed += this.MenuClosed;
        this.Menu.Placement = placement;
        this.Menu.PlacementTarget = placementTarget;
        this.Menu.IsOpen = true;
        }));
      }

    /// <summary>
    /// Adds one parent item for each protocol measurement. Under it go linear, logarithmic and
    /// logicle items, unless the measurement is a time or sort-index measurement in any data set. A
    /// child item starts checked only when both its measurement name and its scale match the
    /// selection.
    /// </summary>
    private void AddParameterItems(Protocol parent, String selectedMeasurement, Scale selectedScale)
      {
      IEnumerable<CompositeAxisSettings> measurements = from M in parent.GetAllMeasurementNames() select new CompositeAxisSettings(parent, M, Scale.Unknown);  // Scale.Unknown is irrelevant here,  We only check the measurement portion
      foreach (CompositeAxisSettings axis in measurements)
        {
        // The parent's Tag holds the measurement at its default scale, which MenuItemClicked uses
        // when the parent itself is clicked.
        CompositeAxisSettings actualAxis = new CompositeAxisSettings(parent, axis.Measurement, axis.DefaultScale);

        ClickableParentMenuItem measurementParent = new ClickableParentMenuItem
          {
          Header = axis.Header,
          StaysOpenOnClick = true,
          Tag = actualAxis
          };
        this.Menu.Items.Add(measurementParent);
        if (!actualAxis.IsTimeMeasurementAnyDataSet && !actualAxis.IsSortIndexMeasurementAnyDataSet)
          {
          List<Scale> scaleTypes = new List<Scale>();
          scaleTypes.Add(Scale.Linear);
          scaleTypes.Add(Scale.Logarithmic);
          scaleTypes.Add(Scale.Logicle);
          foreach (Scale scale in scaleTypes)
            {
            CompositeAxisSettings scaleAxis = new CompositeAxisSettings(parent, axis.Measurement, scale);

            // For example, with the selected measurement at Logicle, only the Logicle child under
            // that measurement starts checked.
            MenuItem item = new MenuItem
              {
              Header = LabelUtilities.GenerateLabel(scaleAxis, true, false, true),
              IsChecked = Measurement.NameComparer.Equals(scaleAxis.Measurement, selectedMeasurement) && scaleAxis.Scale == selectedScale,
              StaysOpenOnClick = true,
              Tag = scaleAxis
              };
            if (item.IsChecked)
              this.LastCheckedItem = item;
            measurementParent.Items.Add(item);
            }
          }
        }
      }

    /// <summary>
    /// Keeps a single check mark: the previous item is unchecked unless it is the same item, and
    /// then the new item becomes LastCheckedItem.
    /// </summary>
    private void CheckMenuItem(MenuItem item)
      {
      if (this.LastCheckedItem != null && item != this.LastCheckedItem)
        {
        this.LastCheckedItem.IsChecked = false;
        }
      item.IsChecked = true;
      this.LastCheckedItem = item;
      }

    private void ClickHandler(Object sender, RoutedEventArgs e)
      {
      e.Handled = true;
      }

    /// <summary>
    /// Closing the menu here leads to MenuClosed, which raises Closed.
    /// </summary>
    private void DeleteSeriesClicked(Object sender, RoutedEventArgs e)
      {
      DeleteComparisonPlotSeriesAction action = new DeleteComparisonPlotSeriesAction(this.Series);
      this.Model.Execute(action);
      this.Menu.IsOpen = false;
      }

    private void Initialize(CorrelationSeries series)
      {
      this.Updating = true;
      try
        {
        this.SeriesColor.SelectedItem = series.LineColor;
        // The used colors come from every series in the same owner, including this one.
        this.SeriesColor.UsedColors = series.Owner.Select(s => s.LineColor);
        // The gate list is filled only when it is empty, so rerunning Initialize does not add
        // duplicate entries.
        if (this.InputGateComboBox.Items.Count == 0)
          {
          // A leading entry built from null, listed before the named gates.
          this.InputGateComboBox.Items.Add(new GateDisplayInformation(null));
          // Gates sharing a name across data sets collapse into one entry, and the entries are
          // sorted by name.
          IOrderedEnumerable<IGrouping<String, Gate>> groupedGates = series.Protocol.Gates.AllGates.GroupBy(g => g.Name).OrderBy(group => group.Key);
          foreach (IGrouping<String, Gate> group in groupedGates)
            {
            // An entry is highlighted when its name occurs a different number of times than the
            // protocol has data sets. For example, with 3 data set refs and a gate name found
            // twice, Highlight is true.
            GateDisplayInformation info = new GateDisplayInformation(group.First())
              {
              Highlight = group.Count() != series.Protocol.DataSetRefs.Count
              };
            // The color information of every same-named gate is merged into the single entry.
            foreach (Gate gate in group)
              info.MergeColorInfo(gate);
            this.InputGateComboBox.Items.Add(info);
            }
          }
        // A null input gate is turned into the empty string before it is used as the selected
        // value.
        this.InputGateComboBox.SelectedValue = String.IsNullOrEmpty(series.InputGate) ? "" : series.InputGate;

        // Parameter items are shown only when the owning item's correlation statistic is a
        // parameter statistic; otherwise the title and all items are removed.
        if (series.Owner.Owner.CorrelationStatistic.IsParameterStatistic())
          {
          this.Menu.MenuTitle = Resources.Sheet_Parameters;
          AddParameterItems(series.Protocol, series.Measurement, series.Scale);
          }
        else
          {
          this.Menu.MenuTitle = null;
          this.Menu.Items.Clear();
          }
        }
      finally
        {
        // The finally block resets the flag even if filling the controls throws, so later user
        // changes still execute actions.
        this.Updating = false;
        }
      }

    private void InputGateSelectionChanged(Object sender, SelectionChangedEventArgs e)
      {
      if (!this.Updating)
        {
        SetComparisonPlotSeriesInputGateAction action = new SetComparisonPlotSeriesInputGateAction(this.Series, this.StartsNewInteraction, (String)this.InputGateComboBox.SelectedValue);
        this.Model.Execute(action);
        }
      }

    private void MenuClosed(Object sender, RoutedEventArgs e)
      {
      // Clearing this keeps the next CheckMenuItem from unchecking an item from a menu session
      // that has ended.
      this.LastCheckedItem = null;

      FrameworkElement target = this.Menu.Tag as FrameworkElement;
      // This undoes the assignments made in Display, using the target stored in Tag.
      target.ContextMenu = null;
      this.Menu.PlacementTarget = null;
      this.Menu.Tag = null;
      this.Menu.Closed -= this.MenuClosed;
      if (this.Closed != null)
        this.Closed(this, new EventArgs());
      }

    private void MenuItemClicked(Object sender, RoutedEventArgs e)
      {
      // parent is set only when a measurement header was clicked. The axis is read from the Tag of
      // the clicked source in either case.
      ClickableParentMenuItem parent = e.Source as ClickableParentMenuItem;
      MenuItem item = e.Source as MenuItem;
      CompositeAxisSettings axis = item.Tag as CompositeAxisSettings;

      // Only check the measurement header not the header with scale because the measurement is saved in the model and not the scale
      if (parent != null)
        {
        // A clicked parent carries its default scale, so the loop checks the child with the same
        // measurement and that scale. A time or sort-index parent has no children, so nothing is
        // checked.
        foreach (MenuItem existingItem in parent.Items)
          {
          CompositeAxisSettings existingAxis = existingItem.Tag as CompositeAxisSettings;
          if (Measurement.NameComparer.Equals(existingAxis.Measurement, axis.Measurement) && existingAxis.Scale == axis.Scale)
            {
            this.CheckMenuItem(existingItem);
            break;
            }
          }
        }
      else
        this.CheckMenuItem(item);

      // In the case of logical gate series, there might be scale changes without anything else so that must also be executed in Set Count Measurements
      // We are using it instead to maintain the history, thus selecting the same parameter will stil be saved in the history and the undo will undo to it
      SetComparisonPlotSeriesParameterAction action = new SetComparisonPlotSeriesParameterAction(this.Series, this.StartsNewInteraction, axis.Measurement, axis.Scale);
      this.Model.Execute(action);

      // Marked handled so the click is not processed further up the tree.
      e.Handled = true;
      }

    private void SeriesColorChanged(Object sender, SelectionChangedEventArgs e)
      {
      if (!this.Updating)
        {
        SetComparisonPlotSeriesColorAction action = new SetComparisonPlotSeriesColorAction(this.Series, this.StartsNewInteraction, (ColorPattern)this.SeriesColor.SelectedItem);
        this.Model.Execute(action);
        }
      // The event is marked handled even while Updating suppresses the action.
      e.Handled = true;
      }
    }
  }
