/*
 * An undoable action that adds one new item to the single plot in a sheet selection: a gate,
 * annotation, overlay marker, zoom marker, line shape, auto gate or a cell-cycle peak choice. The
 * constructors record the item type and two corner points. Execute first lets
 * TranslateDataForModel turn those points into world coordinates for gate types on non-radar
 * plots, then dispatches on the item type to one private helper. Each helper stores its result in
 * a result field and sets the description. When a gate results, Execute adds it to the protocol's
 * gate history, lets the sheet item take it through a visitor and points ResultSelection at it,
 * and Coalesce decides which later actions merge into this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Describes an action that creates a new gating plot item.
    /// </summary>
    [Serializable]
    public class AddNewPlotItemAction : BaseAction
    {
        #region Constructors

        /// <summary>
        /// Creates an atction using a given sheet tool
        /// </summary>
        public static AddNewPlotItemAction CreateActionForTool(SheetTool tool, SheetItemSelection selection, double x, double y)
        {
            // Only the tools listed in ToolMapping are accepted; any other tool throws.
            // PlotItemType.QuadGate has no mapping, so it can only arrive through the public
            // constructors.
            if (!ToolMapping.ContainsKey(tool))
            {
                throw new NotSupportedException();
            }

            // Create the sheet item based on the tool mapping.
            AddNewPlotItemAction action = new AddNewPlotItemAction(selection, ToolMapping[tool], x, y);

            return action;
        }

        /// <summary>
        /// Single-point form for click-placed items: both corners are set to the same point, so X0
        /// == X1 and Y0 == Y1 until TranslateDataForModel rewrites them.
        /// </summary>
        public AddNewPlotItemAction(SheetItemSelection selection, PlotItemType itemType, double x, double y)
            : this(selection, itemType, x, y, x, y)
        {
        }

        /// <summary>
        /// Corners are kept as given, in the plot's logical coordinates; which corner is which is
        /// not checked. The base constructor has already received the selection before the count
        /// check runs.
        /// </summary>
        public AddNewPlotItemAction(SheetItemSelection selection, PlotItemType itemType, double x0, double y0, double x1, double y1)
            : base(selection)
        {
            // Exactly one selected sheet item is required, because Execute and
            // TranslateDataForModel both act on the first sheet item of the selection only; zero
            // or several items throw here instead of there.
            if (selection.Count != 1)
            {
                throw new InvalidOperationException("Items can only be added on a single plot.");
            }

            Selection = selection;
            ItemType = itemType;
            X0 = x0;
            X1 = x1;
            Y0 = y0;
            Y1 = y1;
        }

        /// <summary>
        /// Stays None unless a G1 or G2 peak selection ran; it is NonSerialized, so a deserialized
        /// action reports None again.
        /// </summary>
        public CellCyclePeakEnum CellCyclePeak { get { return this._CellCyclePeak; } }

        #endregion

        #region Public members
        /// <summary>
        /// Gets a message that describes the action.
        /// </summary>
        public override string Description
        {
            // Null until Execute has run one of the type-specific helpers, each of which assigns
            // it.
            get { return this._Description; }
        }

        /// <summary>
        /// Gets the annotation that was created by this action.
        /// </summary>
        public Annotation ResultAnnotation
        {
            get
            {
                return this._ResultAnnotation;
            }
        }

        /// <summary>
        /// Gets the line item that was created by this action
        /// </summary>
        public LineItem ResultLineItem
        {
            get
            {
                return this._ResultLineItem;
            }
        }


        /// <summary>
        /// Gets the gate that was created by this action.
        /// </summary>
        public Gate ResultGate
        {
            // Reset to null at the start of every Execute and set only by the gate branches. For
            // quadrant, vertical, hinged and staggered gates it holds just one of the created
            // gates.
            get { return this._ResultGate; }
        }


        public OverlayMarker ResultMarker
        {
            get
            {
                return this._ResultMarker;
            }
        }
        public ZoomInMarker ResultZoomMarker
        {
            get
            {
                return this._ResultZoomMarker;
            }
        }

        public SheetItem ResultZoomOutItem
        {
            get
            {
                return this._ResultZoomOutItem;
            }
        }

        /// <summary>
        /// Set only by CreateAutoGate, to the sheet item the auto gate was created on.
        /// </summary>
        public SheetItem SelectModelItem
        {
            get
            {
                return this._SelectModelItem;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Translate data to model coordinate system.
        /// </summary>
        private void TranslateDataForModel(AnalysisModel dataModel)
        {
            // Get the plot model associated with this sheet item.
            Selection.GetProtocol(dataModel);

            // Because only one sheet item is allowed to be selected during an 'add plot item', it works to grab the first one.
            SheetItem item = Selection.GetSheetItems(dataModel).First();

            // Radar plots are checked first because they bypass the conversion entirely; their
            // radar helpers take the raw logical corners.
            bool isRadarPlotItem = (item is RadarPlotSheetItem);

            // Items that live in the plot's own coordinates, meaning annotations, markers, zoom
            // items, line shapes and peak selections, keep the values given. AutoGate is in
            // neither this list nor the switch below, so it keeps them as well.
            if (isRadarPlotItem ||
                (this.ItemType == PlotItemType.Annotation) ||
                (this.ItemType == PlotItemType.OverlayMarker) ||
                (this.ItemType == PlotItemType.ZoomInPlot) ||
                (this.ItemType == PlotItemType.ZoomOutPlot) ||
                (this.ItemType == PlotItemType.BasicLine) ||
                (this.ItemType == PlotItemType.ArrowLine) ||
                (this.ItemType == PlotItemType.RectangleFrame) ||
                (this.ItemType == PlotItemType.G1PeakSelect) ||
                (this.ItemType == PlotItemType.G2PeakSelect))
            {
                return;
            }

            // The gate cases below call this object without a null check, so they need the
            // selected item to be a TransformationPlotSheetItem.
            TransformationPlotSheetItem transItem = item as TransformationPlotSheetItem;

            switch (this.ItemType)
            {
                case PlotItemType.EllipticalGate:
                    {
                        // Only the centre is converted to world coordinates; the radii stay half
                        // the logical width and height. Example: corners (10,20) and (30,60) give
                        // centre (20,40) and radii 10 and 20.
                        double center_x = (X0 + X1) / 2;
                        double center_y = (Y0 + Y1) / 2;
                        double radius_x = Math.Abs(X1 - X0) / 2;
                        double radius_y = Math.Abs(Y1 - Y0) / 2;
                        PointM center_m = transItem.LogicalToWorld(new PointM(center_x, center_y));

                        // From here on X0/Y0 hold the world centre and X1/Y1 the radii, which is
                        // the layout AddEllipticalGate passes on for non-radar plots.
                        this.X0 = center_m.X;
                        this.Y0 = center_m.Y;

                        this.X1 = radius_x;
                        this.Y1 = radius_y;
                        break;
                    }
                // Each corner is converted on its own. The fields are overwritten in place, so
                // after this runs they hold world values rather than the values passed to the
                // constructor.
                case PlotItemType.HingedQuadGate:
                case PlotItemType.LinearGate:
                case PlotItemType.VerticalGate:
                case PlotItemType.PolygonGate:
                case PlotItemType.FreehandGate:
                case PlotItemType.QuadGate:
                case PlotItemType.RectangularGate:
                case PlotItemType.StaggeredQuadGate:
                    {
                        // Convert pixel values to model values.
                        PointM transformedZero = transItem.LogicalToWorld(new PointM(this.X0, this.Y0));
                        PointM transformedOne = transItem.LogicalToWorld(new PointM(this.X1, this.Y1));

                        this.X0 = transformedZero.X;
                        this.Y0 = transformedZero.Y;
                        this.X1 = transformedOne.X;
                        this.Y1 = transformedOne.Y;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Executes the action by updating the model.
        /// </summary>
        protected override void Execute(IModel model)
        {
            // The model is expected to be an AnalysisModel; the selection lookups below are given
            // whatever this cast yields.
            AnalysisModel dataModel = model as AnalysisModel;

            // Reset gate result.
            this._ResultGate = null;

            // Get the plot model associated with this sheet item.
            Protocol protocol = Selection.GetProtocol(dataModel);

            // Because only one sheet item is allowed to be selected during an 'add plot item', it works to grab the first one.
            SheetItem item = Selection.GetSheetItems(dataModel).First();

            // Determine if this is a radar plot.
            bool useRadarGates = (item is RadarPlotSheetItem);   

            //Find the dataset to which the sheet item + gates refer.
            IDisplaysEvents eventContainer = item as IDisplaysEvents;
            // The data set the new gate belongs to; it is null when the sheet item does not
            // implement IDisplaysEvents, and that null is passed on to the gate helpers.
            DataSetRef sheetDataRef = (eventContainer != null) ? eventContainer.DataSetRef : null;

            //The change to the pixels to be added into Threshold axes(only for events axis)
            //By using this pixel value, we can get the threshold axis value.
            TranslateDataForModel(dataModel);

            // Each branch fills in exactly one kind of result field; any type not listed throws
            // NotSupportedException.
            switch (this.ItemType)
            {
                case PlotItemType.Annotation:
                    AddAnnotation(item);
                    break;
                case PlotItemType.OverlayMarker:
                    AddOverlayMarker(item);
                    break;
                case PlotItemType.EllipticalGate:
                    AddEllipticalGate(protocol, sheetDataRef, useRadarGates);
                    break;
                case PlotItemType.HingedQuadGate:
                    {
                        // Hinged and staggered gates read the scatter plot's axis ranges, so the
                        // cast must succeed for these types.
                        ScatterPlotSheetItem scatterItem = item as ScatterPlotSheetItem;
                        AddHingedGate(protocol, sheetDataRef, useRadarGates, scatterItem);
                        break;
                    }
                case PlotItemType.LinearGate:
                    {
                        // Convert model values to absolute values and then create the thresholds
                        AddLinearGate(protocol, sheetDataRef, useRadarGates);

                        break;
                    }
                case PlotItemType.VerticalGate:
                    {
                        // Convert model values to absolute values and then create the thresholds
                        double histogramXMin = (item as HistogramPlotSheetItem).Axis.Minimum;
                        double histogramXMax = (item as HistogramPlotSheetItem).Axis.Maximum;
                        // The histogram axis minimum and maximum are passed as the outer bounds of
                        // the vertical gate pair, with X0/Y0 as the split point.
                        AddVerticalGate(protocol, sheetDataRef, useRadarGates, histogramXMin, histogramXMax);

                        break;
                    }
                case PlotItemType.PolygonGate:
                    {
                        
                        // Convert model values to absolute values and then create the thresholds
                        AddPolygonGate(protocol, sheetDataRef, useRadarGates);
                        break;
                    }
                case PlotItemType.FreehandGate:
                    {
                        AddFreehandGate(protocol, sheetDataRef, useRadarGates);
                        break;
                    }
                case PlotItemType.QuadGate:
                    {
                        // Convert model values to absolute values and then create the thresholds
                        AddQuadrantGate(protocol, sheetDataRef, useRadarGates);
                        break;
                    }
                case PlotItemType.StaggeredQuadGate:
                    {
                        ScatterPlotSheetItem scatterItem = item as ScatterPlotSheetItem;
                        AddStaggeredGate(protocol, sheetDataRef, useRadarGates, scatterItem);
                        break;
                    }

                case PlotItemType.RectangularGate:
                    {
                        AddRectangularGate(protocol, sheetDataRef, useRadarGates);

                        break;
                    }

                case PlotItemType.ZoomInPlot:

                    AddZoomInMarker(item);

                    break;

                case PlotItemType.ZoomOutPlot:

                    ExecuteZoomOut(item);

                    break;

                case PlotItemType.AutoGate:

                    // Auto gates receive the logical click point untranslated, since
                    // TranslateDataForModel has no case for them.
                    CreateAutoGate(protocol, sheetDataRef, item);

                    break;
                // All three shapes share one helper, which picks the line type and description
                // from ItemType.
                case PlotItemType.BasicLine:
                case PlotItemType.ArrowLine:
                case PlotItemType.RectangleFrame:
                    AddLineItem(item);
                    break;

                case PlotItemType.G1PeakSelect:
                    SelectG1Peak(item);
                    break;

                case PlotItemType.G2PeakSelect:
                    SelectG2Peak(item);
                    break;

                default:
                    throw new NotSupportedException();
            }

            // Runs only when a gate branch produced a gate. Annotations, markers and shapes set
            // their own ResultSelection inside their helpers instead.
            if (this._ResultGate != null)
            {
                // Visit the sheet item to add the gate to any referenced gates.
                AddGateToSheetItemVisitor addVisitor = new AddGateToSheetItemVisitor(this._ResultGate);

                //Add the gate to the parent protocol.
                Selection.GetProtocol(dataModel).GateHistory.Add(this._ResultGate);
                item.Accept(addVisitor);

                // Update the selection to use the gate.
                this.ResultSelection = new GateSelection(Selection.Presenter,
                                                            Selection.WorklistEntryIndex,
                                                            this._ResultGate.DataSetRef.Index,
                                                            this._ResultGate.Name);
            }
        }

        private void CreateAutoGate(Protocol protocol, DataSetRef targetDataSet, SheetItem item)
        {
            // A scatter plot gets a polygon gate seeded at the click point, and a histogram gets a
            // linear gate from X0 to X0 at height Y0. Both are marked as auto gates and not
            // defining; any other plot type leaves ResultGate null, so Execute adds nothing.
            this._Description = Resources.Sheet_AutoGateToolTitle;

            // Update the selection so that we can focus on the applying gate action.
            this._SelectModelItem = item;

            if (item is ScatterPlotSheetItem)
            {
                this._ResultGate = AddNewPlotItemHelper.CreatePolygonGate(protocol, targetDataSet, true, X0, Y0);
                this._ResultGate.IsDefining = false;
                this._ResultGate.IsAutoGate = true;
            }
            else if (item is HistogramPlotSheetItem)
            {
                this._ResultGate = AddNewPlotItemHelper.CreateLinearGate(protocol, targetDataSet, true, X0, X0, Y0);
                this._ResultGate.IsDefining = false;
                this._ResultGate.IsAutoGate = true;
            }
        }

        /// <summary>
        /// Zoom-out makes no model change here; it only records the item so callers can read it
        /// from ResultZoomOutItem.
        /// </summary>
        private void ExecuteZoomOut(SheetItem item)
        {
            this._ResultZoomOutItem = item;
            this._Description = Resources.Sheet_Action_AddNewZoomOutMarker;
        }

        private void SelectG1Peak(SheetItem item)
        {
            // The peak is chosen from the horizontal span X0 to X1 at height Y0, all still in
            // logical coordinates.
            this._CellCyclePeak = AddNewPlotItemHelper.SelectG1Peak(item, this.X0, this.X1, this.Y0);
            this._Description = Resources.Sheet_Action_AddNewPlotSheetItem_SelectG1Peak;
        }

        private void SelectG2Peak(SheetItem item)
        {
            this._CellCyclePeak = AddNewPlotItemHelper.SelectG2Peak(item, this.X0, this.X1, this.Y0);
            this._Description = Resources.Sheet_Action_AddNewPlotSheetItem_SelectG2Peak;
        }

        private void AddZoomInMarker(SheetItem item)
        {
            this._ResultZoomMarker = AddNewPlotItemHelper.CreateZoomInMarker(item, this.X0, this.X1, this.Y0, this.Y1);
            this._Description = Resources.Sheet_Action_AddNewZoomInMarker;
            // The new marker becomes the selection, so a following modification of it can merge
            // through Coalesce.
            this.ResultSelection = ZoomMarkerSelection.CreateMarkerSelection(Selection.Presenter, this._ResultZoomMarker);
        }

        /// <summary>
        /// The radar branch receives logical corners and the normal branch receives world corners,
        /// because of the earlier translation step.
        /// </summary>
        private void AddRectangularGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates)
        {
            if (useRadarGates)
            {
                this._ResultGate = AddNewPlotItemHelper.CreateRadarRectangularGate(protocol, targetDataSet, true, this.X0, this.Y0, this.X1, this.Y1);
            }
            else
            {
                this._ResultGate = AddNewPlotItemHelper.CreateRectangularGate(protocol, targetDataSet, true, this.X0, this.Y0, this.X1, this.Y1);
            }

            this._Description = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddNewRectangularGateActionDescription, this._ResultGate.Name);
        }

        /// <summary>
        /// Quadrant gates throw on radar plots. The helper returns a set of gates, and only its
        /// UpperLeft member becomes ResultGate and goes through Execute's history and selection
        /// steps.
        /// </summary>
        private void AddQuadrantGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates)
        {
            if (useRadarGates)
            {
                throw new InvalidOperationException("Quadrant gates are not supported on radar plots.");
            }

            var result = AddNewPlotItemHelper.CreateQuadrantGates(protocol, targetDataSet, X0, Y0);
            this._Description = Resources.Sheet_Action_AddNewQuadrantGates;
            this._ResultGate = result.UpperLeft;
        }

        /// <summary>
        /// Throws on radar plots. X0/Y0 is the split point, xMin/xMax are the histogram axis
        /// limits, and only the Left gate of the pair is kept as ResultGate.
        /// </summary>
        private void AddVerticalGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates, double xMin, double xMax)
        {
            if (useRadarGates)
            {
                throw new InvalidOperationException("Vertical gates are not supported on radar plots.");
            }
            
            var result = AddNewPlotItemHelper.CreateVerticalGates(protocol, targetDataSet, this.X0, this.Y0, xMin, xMax);
            this._Description = Resources.Sheet_Action_AddNewVerticalGates;
            this._ResultGate = result.Left;
        }

        /// <summary>
        /// Freehand gates start at the single click point and are flagged IsDefining, unlike auto
        /// gates, which are created with IsDefining false.
        /// </summary>
        private void AddFreehandGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates)
        {
            if (useRadarGates)
            {
                this._ResultGate = AddNewPlotItemHelper.CreateRadarFreehandGate(protocol, targetDataSet, true, this.X0, Y0);
            }
            else
            {
                this._ResultGate = AddNewPlotItemHelper.CreateFreehandGate(protocol, targetDataSet, true, X0, Y0);
            }

            // Indicate this gate is in a defining state.
            this._ResultGate.IsDefining = true;
            this._Description = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_AddNewFreehandGate, this._ResultGate.Name);
 
        }
        /// <summary>
        /// Same pattern as the freehand gate: seeded at the click point, radar or normal by plot
        /// type, and flagged IsDefining.
        /// </summary>
        private void AddPolygonGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates)
        {
            if (useRadarGates)
            {
                this._ResultGate = AddNewPlotItemHelper.CreateRadarPolygonGate(protocol, targetDataSet, true, this.X0, this.Y0);
            }
            else
            {
                this._ResultGate = AddNewPlotItemHelper.CreatePolygonGate(protocol, targetDataSet, true, this.X0, this.Y0);
            }

            // Indicate this gate is in a defining state.
            this._ResultGate.IsDefining = true;
            this._Description = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_AddNewPolygonGate, this._ResultGate.Name);
 
        }

        /// <summary>
        /// Throws on radar plots. The gate spans X0 to X1 at height Y0; a single click gives X0 ==
        /// X1.
        /// </summary>
        private void AddLinearGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates)
        {
            if (useRadarGates)
            {
                throw new InvalidOperationException("Linear gates are not supported on radar plots.");
            }

            // Create a threshold with the X values from the item.
            this._ResultGate = AddNewPlotItemHelper.CreateLinearGate(protocol, targetDataSet, true, this.X0, this.X1, this.Y0);

            // Get a description.
            this._Description = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_AddNewLinearGateActionDescription, this._ResultGate.Name);
        }

        /// <summary>
        /// Throws on radar plots. The click point is first constrained to the scatter plot's axis
        /// ranges by HingedGateHelper, and the constrained point, not X0/Y0, becomes the hinge.
        /// </summary>
        private void AddHingedGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates, ScatterPlotSheetItem item)
        {
            if (useRadarGates)
            {
                throw new InvalidOperationException("Hinged gates are not supported on radar plots.");
            }

            // Constrain gates.

            PointM constrainedCenter = HingedGateHelper.ConstraintCenter(
                new PointM(this.X0, this.Y0),
                item.XAxis.Minimum,
                item.XAxis.Maximum,
                item.YAxis.Minimum,
                item.YAxis.Maximum);

            // Create thresholds with the X and Y value from the item.
            var result = AddNewPlotItemHelper.CreateHingedGates(protocol, targetDataSet, constrainedCenter.X, constrainedCenter.Y, item.XAxis.Minimum, item.XAxis.Maximum, item.YAxis.Minimum, item.YAxis.Maximum);

            // Get a description.
            this._Description = Resources.Sheet_Action_AddNewHingedGates;

            // The constraints all share names so they now return the same name in the 
            // way that thier results are returned.
            this._ResultGate = result.UpperLeft;
        }

        

        /// <summary>
        /// Like the hinged gate but the click point is used unconstrained, and the hinged
        /// description and radar error message are reused.
        /// </summary>
        private void AddStaggeredGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates, ScatterPlotSheetItem item)
        {
            if (useRadarGates)
            {
                throw new InvalidOperationException("Hinged gates are not supported on radar plots.");
            }


            // Create thresholds with the X and Y value from the item.
            var result = AddNewPlotItemHelper.CreateStaggeredGates(protocol, targetDataSet, this.X0, this.Y0, item.XAxis.Minimum, item.XAxis.Maximum, item.YAxis.Minimum, item.YAxis.Maximum);

            // Get a description.
            this._Description = Resources.Sheet_Action_AddNewHingedGates;

            // The constraints all share names so they now return the same name in the 
            // way that thier results are returned.
            this._ResultGate = result.UpperLeft;
        }


        /// <summary>
        /// Radar plots skipped translation, so the centre and radii are computed here from the raw
        /// corners. Example: corners (0,0) and (4,2) give centre (2,1) and radii 2 and 1.
        /// </summary>
        private void AddEllipticalGate(Protocol protocol, DataSetRef targetDataSet, bool useRadarGates)
        {
            if (useRadarGates)
            {
                // Convert the x/y positions into angle/magnitude.
                double center_x = (X0 + X1) / 2;
                double center_y = (Y0 + Y1) / 2;
                double radius_x = Math.Abs(X1 - X0) / 2;
                double radius_y = Math.Abs(Y1 - Y0) / 2;

                // Create the border
                this._ResultGate = AddNewPlotItemHelper.CreateRadarEllipticalGate(
                    protocol,
                    targetDataSet,
                    true,
                    center_x,
                    center_y,
                    radius_x,
                    radius_y);
            }
            else
            {
                // For non-radar plots X0/Y0 already hold the world centre and X1/Y1 the logical
                // radii, as set by TranslateDataForModel.
                this._ResultGate = AddNewPlotItemHelper.CreateEllipticalGate(
                    protocol,
                    targetDataSet,
                    true,
                    X0,
                    Y0,
                    X1,
                    Y1);
            }

            // Get a description.
            this._Description = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_AddEllipseGate, this._ResultGate.Name);
        }


        /// <summary>
        /// The marker spans X0 to X1 at height Y0 on the overlay plot and becomes the new
        /// selection.
        /// </summary>
        private void AddOverlayMarker(SheetItem item)
        {
            this._ResultMarker = AddNewPlotItemHelper.CreateOverlayMarker(item as OverlaySheetItem, X0, X1, Y0);
            this._Description = String.Format(CultureInfo.CurrentCulture,Resources.Sheet_Action_AddOverlayMarker, this._ResultMarker.Name);
            this.ResultSelection = OverlayMarkerSelection.CreateOverlayMarkerSelection(Selection.Presenter, this._ResultMarker);
        }

        /// <summary>
        /// The sheet item must implement IDefinesLines, otherwise this throws. The line type
        /// defaults to Straight, which is what BasicLine uses.
        /// </summary>
        private void AddLineItem(SheetItem item)
        {
            IDefinesLines lineSheetItem = item as IDefinesLines;
            if (null == lineSheetItem)
            {
                throw new InvalidOperationException();
            }

            LineItemType type = LineItemType.Straight;

            switch (this.ItemType)
            {
                case PlotItemType.BasicLine:
                    this._Description = Resources.Sheet_AddLineShapeDescription;
                    break;
                case PlotItemType.RectangleFrame:
                    type = LineItemType.Rectangle;
                    this._Description = Resources.Sheet_AddRectangleShapeDescription;
                    break;
                case PlotItemType.ArrowLine:
                    type = LineItemType.Arrow;
                    this._Description = Resources.Sheet_AddArrowShapeDescription;
                    break;
            }


            // The line is added to the plot's line collection first and then given both logical
            // corners.
            this._ResultLineItem = lineSheetItem.Lines.Add(type);
            this._ResultLineItem.X0 = X0;
            this._ResultLineItem.X1 = X1;
            this._ResultLineItem.Y0 = Y0;
            this._ResultLineItem.Y1 = Y1;
            this.ResultSelection = LineItemSelection.CreateLineItemSelection(this._ResultLineItem, Selection.Presenter);
        }

        /// <summary>
        /// The sheet item must implement IDefinesAnnotations, otherwise this throws.
        /// </summary>
        private void AddAnnotation(SheetItem item)
        {
            IDefinesAnnotations annotationSheetItem = item as IDefinesAnnotations;
            if (null == annotationSheetItem)
            {
                throw new InvalidOperationException();
            }

            this._ResultAnnotation = annotationSheetItem.Annotations.Add();
            this._ResultAnnotation.X0 = X0;
            this._ResultAnnotation.X1 = X1;
            
            this._ResultAnnotation.Y0 = Y0;
            this._ResultAnnotation.Y1 = Y1;

            // The annotation inherits the plot's text format, and then background, italic and
            // underline are reset to the shared annotation defaults.
            item.TextFormat.CopyTo(this._ResultAnnotation.TextFormat);
            this._ResultAnnotation.TextFormat.BackgroundColor = AnnotationFormatUtilities.DefaultBackground;
            this._ResultAnnotation.TextFormat.Italic = AnnotationFormatUtilities.DefaultItalicSetting;
            this._ResultAnnotation.TextFormat.Underline = AnnotationFormatUtilities.DefaultUnderlineSetting;
            
            this._Description = Resources.Sheet_Action_AddAnnotation;
            this.ResultSelection = AnnotationSelection.CreateAnnotationSelection(this._ResultAnnotation, Selection.Presenter);
        }


        #endregion

        #region IAction Members

        /// <summary>
        /// Determines if the new action can be combined with a previous action.
        /// </summary>
        /// <param name="action">The new action.</param>
        /// <returns>"True" if the new action can be combined into the old action, 
        /// "False" otherwise</returns>
        public override bool Coalesce(IAction action)
        {
          // Log, linear and logicle zooms, auto-gate point edits and cell-cycle peak edits always
          // merge into this action, whatever they target.
          bool coalesceIntoPrevious = false;

          SetLogZoomAction logZoomAction = action as SetLogZoomAction;
          SetLinearZoomAction linearZoomAction = action as SetLinearZoomAction;
          SetLogicleZoomAction logicleZoomAction = action as SetLogicleZoomAction;
          SetAutoGatePointsAction autoGatePointsAction = action as SetAutoGatePointsAction;
          ModifyCellCyclePeakAction modifyCellCyclePeakAction = action as ModifyCellCyclePeakAction;

          if ((logZoomAction != null) || (linearZoomAction != null) || (logicleZoomAction != null) ||
              (autoGatePointsAction != null) || (modifyCellCyclePeakAction != null))
          {
            coalesceIntoPrevious = true;
          }
          else
          {
            // Any other action merges only if it is a plot item modification.
            IPlotItemModificationAction plotItemModifyAction = action as IPlotItemModificationAction;
            if (plotItemModifyAction == null)
            {
              coalesceIntoPrevious = false;
            }
            else
            {
              // Check if the result selection and item being modified are in the 
              if (this.ResultSelection == null) 
              {
                coalesceIntoPrevious = false;
              }
              else
              {
                // A modification merges only if it continues the current interaction and targets
                // the item this action selected. Example: a follow-up edit of the annotation just
                // placed merges, while one that starts a new interaction does not.
                coalesceIntoPrevious = !plotItemModifyAction.StartsNewInteraction && this.ResultSelection.IsSameSelection(plotItemModifyAction.Selection);
              }
            }
          }

          return coalesceIntoPrevious;
        }
        #endregion

        #region Variables
        /// <summary>
        /// Maps each sheet tool to the item type it creates; note that the Quadrant tool produces a
        /// staggered quadrant gate.
        /// </summary>
        private static readonly IDictionary<SheetTool, PlotItemType> ToolMapping = new Dictionary<SheetTool, PlotItemType>()
        {
            { SheetTool.Annotation, PlotItemType.Annotation},
            { SheetTool.Marker, PlotItemType.OverlayMarker},
            { SheetTool.Ellipse, PlotItemType.EllipticalGate},
            { SheetTool.Hinged, PlotItemType.HingedQuadGate},
            { SheetTool.Linear, PlotItemType.LinearGate},
            { SheetTool.Vertical, PlotItemType.VerticalGate},
            { SheetTool.Polygon, PlotItemType.PolygonGate},
            { SheetTool.Freehand, PlotItemType.FreehandGate},
            { SheetTool.Quadrant, PlotItemType.StaggeredQuadGate},
            { SheetTool.Rectangle, PlotItemType.RectangularGate},
            { SheetTool.ZoomIn, PlotItemType.ZoomInPlot},
            { SheetTool.ZoomOut, PlotItemType.ZoomOutPlot},
            { SheetTool.AutoGate, PlotItemType.AutoGate},
            { SheetTool.BasicLine, PlotItemType.BasicLine},
            { SheetTool.ArrowLine, PlotItemType.ArrowLine},
            { SheetTool.RectangleFrame, PlotItemType.RectangleFrame},
            { SheetTool.CellCycleG1Peak, PlotItemType.G1PeakSelect},
            { SheetTool.CellCycleG2Peak, PlotItemType.G2PeakSelect},
        };

        /// <summary>
        /// Chooses the Execute branch and, for shapes, the line type; it is serialized with the
        /// action.
        /// </summary>
        public PlotItemType ItemType;
        SheetItemSelection Selection;
        /// <summary>
        /// Corner coordinates, logical when constructed. For gate types on non-radar plots,
        /// TranslateDataForModel replaces them with world values, or with centre and radii for
        /// ellipses.
        /// </summary>
        double X0;
        double X1;
        double Y0;
        double Y1;

        /// <summary>
        /// Result fields marked NonSerialized are dropped when the action is serialized and stay
        /// empty until Execute runs again.
        /// </summary>
        [NonSerialized]
        private CellCyclePeakEnum _CellCyclePeak = CellCyclePeakEnum.None;

        /// <summary>
        /// Description and ResultSelection carry no NonSerialized mark, so they are kept with the
        /// action when it is serialized.
        /// </summary>
        string _Description;
        [NonSerialized]
        private Annotation _ResultAnnotation;
        [NonSerialized]
        private Gate _ResultGate;
        [NonSerialized]
        private OverlayMarker _ResultMarker;
        [NonSerialized]
        private ZoomInMarker _ResultZoomMarker;
        [NonSerialized]
        private SheetItem _ResultZoomOutItem;
        [NonSerialized]
        private LineItem _ResultLineItem;
        ISelection ResultSelection;
        [NonSerialized]
        private SheetItem _SelectModelItem;
        #endregion
    }
}
