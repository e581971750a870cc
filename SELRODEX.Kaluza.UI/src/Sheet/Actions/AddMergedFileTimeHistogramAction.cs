using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
  /// <summary>
  /// Action to add time histogram for segmented file to the sheet.
  /// </summary>
  [Serializable]
  public class AddMergedFileTimeHistogramAction : BaseAction
  {
    /// <summary>
    /// Gate label heights start at 100 and step by 150, wrapping back before 1024, so the labels do
    /// not stack on one another.
    /// </summary>
    private const int StartPosition = 100;
    private const int Increment = 150;

    private int _PlacementNodeId;
    private NodePlacement _PlacementDirection;
    private NodePositionInfo _PositionInfo;
    private bool _AddToMasterPage;

    /// <summary>
    /// Initializes a new instance of the <see cref="AddMergedFileTimeHistogramAction"/> class.
    /// </summary>
    /// <param name="selection">
    /// Action selection.
    /// </param>
    /// <param name="master">
    /// Whether an item should be added to a master sheet or not.
    /// </param>
    public AddMergedFileTimeHistogramAction(SheetSelection selection, bool master)
      : base((ISelection)selection)
    {
      // -1 means there is no anchor node, so the first histogram is placed after no particular
      // node.
      this._PlacementDirection = NodePlacement.After;
      this._PlacementNodeId = -1;
      this._AddToMasterPage = master;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AddMergedFileTimeHistogramAction"/> class.
    /// </summary>
    /// <param name="selection">
    /// Action selection.
    /// </param>
    /// <param name="placementNodeId">
    /// Id of the node which defines the position of the plot.
    /// </param>
    /// <param name="placementDirection">
    /// Placement with regard to placement node.
    /// </param>
    public AddMergedFileTimeHistogramAction(SheetSelection selection, int placementNodeId, NodePlacement placementDirection)
      : base((ISelection)selection)
    {
      this._PlacementNodeId = placementNodeId;
      this._PlacementDirection = placementDirection;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AddMergedFileTimeHistogramAction"/> class.
    /// </summary>
    /// <param name="selection">
    /// Action selection.
    /// </param>
    /// <param name="positionInfo">
    /// Positional and size information to assign to the histogram, if any.
    /// </param>
    /// <param name="master">
    /// Whether an item should be added to a master sheet or not.
    /// </param>
    public AddMergedFileTimeHistogramAction(SheetSelection selection, NodePositionInfo positionInfo, bool master)
      : base((ISelection)selection)
    {
      this._PlacementDirection = NodePlacement.After;
      this._PlacementNodeId = -1;
      this._PositionInfo = positionInfo;
      this._AddToMasterPage = master;
    }

    /// <summary>
    /// Gets the action description.
    /// </summary>
    /// <value>
    /// The description to display in the Undo/Redo list on the main application toolbar.
    /// </value>
    /// <remarks>
    /// In the Resources table, the translation should be formatted with one parameter, e.g.
    /// <code>Sheet Item "{0}" added</code>.
    /// </remarks>
    public override string Description
    {
      get
      {
        return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddItemActionDescription, Resources.Common_MergedFileTimeHistogram);
      }
    }

    /// <summary>
    /// Gets the current selection.
    /// </summary>
    /// <value>
    /// The current selection.
    /// </value>
    public new SheetSelection Selection
    {
      get
      {
        return (SheetSelection)base.Selection;
      }
    }

    /// <summary>
    /// Main action body.
    /// </summary>
    /// <param name="model">
    /// Analysis model to act upon.
    /// </param>
    protected override void Execute(IModel model)
    {
      var analysisModel = (AnalysisModel)model;
      var entry = Selection.GetWorklistEntry(model);
      var sheet = Selection.GetSheet(model);

      // Holds one data set reference per histogram to create.
      List<DataSetRef> segmentRefs = new List<DataSetRef>();
      // A standalone file gets a single histogram on its default data set.
      if (entry.ContainerType == ContainerType.None)
      {
        segmentRefs.Add(entry.Protocol.DataSetRefs.Default);
      }
      else
      {
        // For a container, only children with more than one segment and a valid time measurement
        // get a histogram. The index i must match the index used by DataSetRefs.Find.
        for (int i = 0; i < entry.Children.Count; i++)
        {
          WorklistEntry child = entry.Children[i];
          
          // It has to be segmented file.
          if (child.DataSet.Segments.Count > 1)
          {
            // It has to have time.
            if (child.Protocol.Measurements.Any(M => M.IsValid && M.Detector.SourceType == SourceType.Time))
            {
              segmentRefs.Add(entry.Protocol.DataSetRefs.Find(i));
            }
          }
        }
      }
      var positionedItems = new List<SheetItemNode>();
      foreach (var dataSetRef in segmentRefs)
      {
        var histogramItem = AddNewSheetItemHelper.CreateItem(SheetItemType.Histogram, entry);
        var node = AddNewSheetItemAction.AddItem(sheet, histogramItem, _PlacementNodeId, _PlacementDirection, _AddToMasterPage);
        positionedItems.Add(node);

        ConfigureMergedFileHistogram(node, entry, dataSetRef);

        // Each new histogram becomes the anchor for the next one, so the plots keep their order:
        // each goes after the one before.
        _PlacementNodeId = node.ID;
        _PlacementDirection = NodePlacement.After;
      }

      // Without position info, startPoint stays null and PrepareSheetItems receives no start
      // point.
      Pair<Point, int> startPoint = null;
      if (_PositionInfo != null)
      {
        PointM loc = _PositionInfo.Location;
        // The position is copied into a WPF Point, taking the page from the position info.
        var newLoc = new Point(loc.X, _PositionInfo.Location.Y);
        startPoint = new Pair<Point, int>(newLoc, _PositionInfo.PageNumber);
      }

      AddNewSheetItemAction.PrepareSheetItems(sheet, positionedItems, null, _AddToMasterPage, startPoint, model);
    }

    /// <summary>
    /// Setups an added histogram assigning a proper data set and measurement, configuring a bar label
    /// text and adding gates.
    /// </summary>
    /// <param name="node">
    /// Added node.
    /// </param>
    /// <param name="entry">
    /// Entry representing a merged file.
    /// </param>
    /// <param name="dataSetRef">
    /// Cached data set to work with.
    /// </param>
    private static void ConfigureMergedFileHistogram(SheetItemNode node, WorklistEntry entry, DataSetRef dataSetRef)
    {
      // Item is assumed to be a histogram because it was created with SheetItemType.Histogram; any
      // other type would make item null.
      var item = node.Item as HistogramPlotSheetItem;
      // Takes the first valid time measurement of this data set. Execute only picks container
      // children that have one.
      var timeMeasurement = dataSetRef.Protocol.Measurements.FirstOrDefault(M => M.IsValid && M.Detector.SourceType == SourceType.Time);

      item.DataSetRef = dataSetRef;
      item.Axis.Measurement = timeMeasurement;
      // The axis must be linear before the gates are made, because the gates are built for this
      // measurement and scale.
      item.Axis.Scale = Scale.Linear;

      var gates = entry.Protocol.Gates.CreateSegmentLinearGates(dataSetRef, item.Axis.Measurement, item.Axis.Scale);
      var yPos = StartPosition;
      foreach (var gate in gates)
      {
        // Example: the gates get Y = 100, 250, 400, 550, 700, 850, 1000, and the next one wraps
        // back to 100 because 1150 >= 1024.
        gate.Y = yPos;
        yPos += Increment;
        if (yPos >= 1024)
        {
          yPos = StartPosition;
        }
        item.VisibleGates.Add(gate);
      }
    }
  }
}
