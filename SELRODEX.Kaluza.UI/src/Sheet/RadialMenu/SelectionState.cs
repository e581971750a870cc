/*
 * Takes a snapshot of what is selected on a sheet host, classifies it as a combination of
 * SelectionType flags, and gathers the lists the selection objects are built from. The public
 * constructor reads the sheet's selected items and ORs one flag per item type through a visitor.
 * If exactly one item is selected and it has selected annotations, markers, lines or gates, flags
 * for those replace the item flags. A second visitor also fills Gates and GateConstraints.
 * SheetItemSelection, GateSelection, GetQuadSelection, GetVerticalSelection and
 * AnnotationSelection then build selection objects; most of them expect their source list to be
 * non-empty. The internal constructor takes precomputed values and leaves GateConstraints,
 * Annotations, Markers and Lines null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
	public class SelectionState
	{
		public SelectionType SelectionType { get; private set; }

		// Optional
		public IList<SheetItemNode> SheetItems { get; private set; }

		// Optional
		public IList<Model.Annotation> Annotations { get; private set; }

		// Optional
		public IList<OverlayMarker> Markers { get; private set; }

		// Optional
		public IList<LineItem> Lines { get; private set; }

		// Optional
		public IList<Gate> Gates { get; private set; }

		// Optional
		public IList<GateConstraint> GateConstraints { get; private set; }

		// Required
		public ISheetItemHost Host { get; private set; }

		// Required
		public HashSet<DataSetRef> AffectedDataSets { get; private set; }

		/// <summary>
		/// Read once at construction; later mouse movement does not change it.
		/// </summary>
		public MousePosition MousePosition { get; private set; }

		public bool SelectedGatesAreInMultiplePlots { get; private set; }

		public bool MultipleInformationExPlotsSelected { get; private set; }

		public SelectionState(ISheetItemHost host)
		{
			MousePosition = MousePosition.GetMousePosition();

			SelectionType = SelectionType.None;

			Host = host;

			AffectedDataSets = new HashSet<DataSetRef>();

			// Lists start empty so that the early returns below leave empty lists rather than
			// null.
			Gates = new List<Gate>();
			GateConstraints = new List<GateConstraint>();
			Annotations = new List<Model.Annotation>();
			Markers = new List<OverlayMarker>();
			Lines = new List<LineItem>();

			SheetItems = Host.Sheet.GetSelectedItems();

			if(SheetItems.Count == 0) {

				// With nothing selected, a plot sheet counts as a non-gate item click and any
				// other sheet counts as the sheet itself.
				SelectionType = (Host.Sheet is PlotSheet)? SelectionType.NonGateItem: SelectionType.Sheet;

				return;
			}

			SheetItemSelectionTypeAccumulator sheetItemTypeAccumulator = new SheetItemSelectionTypeAccumulator();

			foreach(SheetItemNode sheetItem in SheetItems) {

				// Accept dispatches to the matching Visit overload, which ORs in a flag. Selecting
				// a scatter plot and a histogram, for example, gives Scatter | Histogram.
				sheetItem.Item.Accept(sheetItemTypeAccumulator);

				// Entries equal under DataSetRef's equality collapse into one in the set.
				AffectedDataSets.Add(sheetItem.Item.GetDataSetRef());
			}

			SelectionType = sheetItemTypeAccumulator.Result;

			// Set only when every selected item is an InformationEx item, because the type must
			// equal that single flag exactly, and there is more than one of them.
			MultipleInformationExPlotsSelected = SheetItems.Count > 1 && SelectionType == SelectionType.InformationEx;

			// Counts sheet items holding selected gates, which can differ from the number of
			// selected sheet items.
			SelectedGatesAreInMultiplePlots = (Host.Sheet.GetSheetItemCountForSelectedGates() > 1)? true: false;

			// Selections inside an item, such as gates or annotations, are only examined when
			// exactly one sheet item is selected.
			if(SheetItems.Count != 1)
				return;

			Annotations = SheetItems[0].Item.GetSelectedAnnotations();
			Markers = SheetItems[0].Item.GetSelectedOverlayMarkers();
			Lines = SheetItems[0].Item.GetSelectedLines();
			IList<Gate> selectedGates = SheetItems[0].Item.GetSelectedGates();

			// If nothing inside the item is selected, the item-type flags computed above stay as
			// the result.
			if(selectedGates.Count == 0 && Annotations.Count == 0 && Markers.Count == 0 && Lines.Count == 0)
				return;

			// Item-type flags are discarded here; the result describes only what is selected
			// inside the item.
			SelectionType = SelectionType.None;

			if(Annotations.Count != 0)
				SelectionType |= SelectionType.Annotation;
			if(Markers.Count != 0)
				SelectionType |= SelectionType.Marker;
			if(Lines.Count != 0)
				SelectionType |= SelectionType.Line;

			// The accumulator writes straight into this instance's Gates and GateConstraints
			// lists.
			GateSelectionTypeAccumulator gateTypeAccumulator = new GateSelectionTypeAccumulator(Gates, GateConstraints);

			foreach(Gate gate in selectedGates)
				gate.Accept(gateTypeAccumulator);

			SelectionType |= gateTypeAccumulator.Result;
		}

		internal SelectionState(ISheetItemHost host, SelectionType type, IList<SheetItemNode> sheetItems, IList<Gate> gates, HashSet<DataSetRef> affectedDataSets)
		{
			if(host == null)
				throw new ArgumentNullException("host");

			if(sheetItems == null)
				throw new ArgumentNullException("sheetItems");

			if(gates == null)
				throw new ArgumentNullException("gates");

			if(affectedDataSets == null)
				throw new ArgumentNullException("affectedDataSets");

			Host = host;

			SelectionType = type;

			SheetItems = sheetItems;

			Gates = gates;

			GateConstraints = null;

			// Copied, so the Clear in RecalculateAffectedDataSets does not empty the caller's set.
			AffectedDataSets = new HashSet<DataSetRef>(affectedDataSets);
			Annotations = null;
			Markers = null;
		}

		/// <summary>
		/// Rebuilds the set from the current SheetItems, for use after their data set references
		/// have changed.
		/// </summary>
		public void RecalculateAffectedDataSets()
		{
			AffectedDataSets.Clear();
			foreach(SheetItemNode node in SheetItems) {

				AffectedDataSets.Add(node.Item.GetDataSetRef());
			}
		}

		// classes

		private class SheetItemSelectionTypeAccumulator: ISheetItemVisitor
		{
			private SelectionType _Result;

			public SelectionType Result { get { return _Result; } }

			public void Visit(CorrelationSheetItem item)
			{
				_Result |= SelectionType.Comparison;
			}

			public void Visit(DateTimeSheetItem item)
			{
				_Result |= SelectionType.Date;
			}

			public void Visit(CytoSettingsSheetItem item)
			{
				_Result |= SelectionType.CytoSettings;
			}

			public void Visit(HistogramPlotSheetItem item)
			{
				_Result |= SelectionType.Histogram;
			}

			public void Visit(CellCyclePlotSheetItem item)
			{
				_Result |= SelectionType.CellCycle;
			}

			public void Visit(ImageSheetItem item)
			{
				_Result |= SelectionType.Image;
			}

			public void Visit(InformationSheetItem item)
			{
				_Result |= SelectionType.Information;
			}

			public void Visit(InformationExSheetItem item)
			{
				_Result |= SelectionType.InformationEx;
			}

			/// <summary>
			/// Overlay graphic types other than the three handled add no flag.
			/// </summary>
			public void Visit(OverlaySheetItem item)
			{
				switch(item.OverlayGraphicType) {

					case OverlayGraphicType.Histogram:
						_Result |= SelectionType.Overlay;
						break;

					case OverlayGraphicType.Dot:
						_Result |= SelectionType.Overlay_Dot;
						break;

					case OverlayGraphicType.Density:
						_Result |= SelectionType.Overlay_Density;
						break;

					default:
						break;
				}
			}

			public void Visit(PageNumberSheetItem item)
			{
				_Result |= SelectionType.PageNumber;
			}

			public void Visit(QCSheetItem item)
			{
				_Result |= SelectionType.LeveyJennings;
			}

			public void Visit(RadarPlotSheetItem item)
			{
				_Result |= SelectionType.Radar;
			}

			public void Visit(ScatterPlotSheetItem item)
			{
				_Result |= SelectionType.Scatter;
			}

			public void Visit(StatisticsSheetItem item)
			{
				_Result |= SelectionType.Statistics;
			}

			public void Visit(TextSheetItem item)
			{
				_Result |= SelectionType.Text;
			}
			
			public void Visit(TreePlotSheetItem item)
			{
				_Result |= SelectionType.Tree;
			}
		}

		private class GateSelectionTypeAccumulator: IGateVisitor
		{
			private IList<GateConstraint> Constraints;
			private IList<Gate> Gates;
			private SelectionType _Result;

			public GateSelectionTypeAccumulator(IList<Gate> gates, IList<GateConstraint> constraints)
			{
				Gates = gates;
				Constraints = constraints;
			}
			public SelectionType Result { get { return _Result; } }

			public void Visit(BooleanGate gate)
			{
				// Any boolean gate in the selection makes the public constructor throw.
				throw new InvalidOperationException();
			}

			public void Visit(EllipticalGate gate)
			{
				_Result |= SelectionType.Ellipse;
				Gates.Add(gate);
			}

			public void Visit(LinearGate gate)
			{
				// Constrained gates are recorded through their constraint, added once, and not
				// through the gate itself. Two gates sharing one vertical constraint therefore
				// give one constraint entry and no Gates entry.
				if(gate.VerticalConstraint != null) {
					_Result |= SelectionType.Vertical;

					if(!Constraints.Contains(gate.VerticalConstraint)) {
						Constraints.Add(gate.VerticalConstraint);
					}
				} else {
					_Result |= SelectionType.Linear;
					Gates.Add(gate);
				}
			}

			public void Visit(PolygonalGate gate)
			{
				// The hinged constraint is checked before the staggered one, so a gate carrying
				// both is classed as Hinged.
				if(gate.HingedGateConstraint != null) {
					_Result |= SelectionType.Hinged;

					if(!Constraints.Contains(gate.HingedGateConstraint)) {
						Constraints.Add(gate.HingedGateConstraint);
					}
				} else if(gate.StaggeredGateConstraint != null) {
					_Result |= SelectionType.Staggered;

					if(!Constraints.Contains(gate.StaggeredGateConstraint)) {
						Constraints.Add(gate.StaggeredGateConstraint);
					}
				} else {
					_Result |= SelectionType.Polygon;
					Gates.Add(gate);
				}
			}

			public void Visit(RadarEllipticalGate gate)
			{
				_Result |= SelectionType.Ellipse;
				Gates.Add(gate);
			}

			public void Visit(RadarPolygonalGate gate)
			{
				_Result |= SelectionType.Polygon;
				Gates.Add(gate);
			}

			public void Visit(RadarRectangularGate gate)
			{
				_Result |= SelectionType.Rectangle;
				Gates.Add(gate);
			}

			public void Visit(RectangularGate gate)
			{
				// Quadrant members are collected as their shared constraint, in the same way as
				// vertical ones.
				if(gate.QuadrantGateConstraint != null) {
					_Result |= SelectionType.Quadrant;

					if(!Constraints.Contains(gate.QuadrantGateConstraint)) {
						Constraints.Add(gate.QuadrantGateConstraint);
					}
				} else {
					_Result |= SelectionType.Rectangle;
					Gates.Add(gate);
				}
			}
		}

		// methods

		public SheetItemSelection SheetItemSelection {
			get {
				// A new selection object is built on every read.
				return new SheetItemSelection(Host.WorklistEntryIndex, Host.Sheet);
			}
		}

		public GateSelection GateSelection {
			get {
				// Requires at least one gate, because Gates[0] is read first. Every gate must have
				// the same data set index: gates in data sets 2 and 2 pass, but 2 and 5 throw
				// KaluzaException.
				int dataSetIndex = Gates[0].DataSetRef.Index;

				if(!Gates.All(g => g.DataSetRef.Index == dataSetIndex))
					throw new KaluzaException(CommonMessages.GateSelectionHasMultipleDataSetsError);

				// The host is cast to IPresenter, so a host that does not implement it throws
				// here.
				return new GateSelection((IPresenter)Host, Host.WorklistEntryIndex, dataSetIndex, Gates.ConvertAll(a => a.Name));
			}
		}


		public GateSelection GetQuadSelection(Func<GateConstraint, Gate> convert)
		{
			// The first gate of the first constraint sets the index, and every gate of every
			// constraint must match it.
			int dataSetIndex = GateConstraints[0].Gates.First().DataSetRef.Index;

			if(!GateConstraints.All(constraint => constraint.Gates.All(g => g.DataSetRef.Index == dataSetIndex)))
				throw new KaluzaException(CommonMessages.GateSelectionHasMultipleDataSetsError);

			// The caller's convert function maps each constraint to one gate, and that gate's name
			// goes into the selection.
			return new GateSelection((IPresenter)Host, Host.WorklistEntryIndex, dataSetIndex, GateConstraints.ConvertAll(a => convert(a)).ConvertAll(a => a.Name));
		}

		public GateSelection GetVerticalSelection(Func<GateConstraint, Gate> convert)
		{
			int dataSetIndex = GateConstraints[0].Gates.First().DataSetRef.Index;

			if(!GateConstraints.All(constraint => constraint.Gates.All(g => g.DataSetRef.Index == dataSetIndex)))
				throw new KaluzaException(CommonMessages.GateSelectionHasMultipleDataSetsError);

			return new GateSelection((IPresenter)Host, Host.WorklistEntryIndex, dataSetIndex, GateConstraints.ConvertAll(a => convert(a)).ConvertAll(a => a.Name));
		}

		public AnnotationSelection AnnotationSelection {
			get {
				// Uses "as" rather than a cast, so a host that is not a presenter passes null here
				// instead of throwing.
				return Sheet.AnnotationSelection.CreateAnnotationSelection(Annotations, Host as IPresenter);
			}
		}
	}
}
