using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
	/// <summary>
	/// Base class for serialized data containing worklist entry information.
	/// </summary>
	[Serializable]
	public abstract class BaseSerializedData : IDisposable
	{
		/// <summary>
		/// Gets or sets a memory stream containing serialized worklist entry data.
		/// </summary>
		protected MemoryStream WorklistEntryStream { get; set; }

		/// <summary>
		/// Gets the worklist entry identifier.
		/// </summary>
		public Guid? WorklistEntryID { get; protected set; }

		/// <summary>
		/// Gets the version of this object.
		/// </summary>
		public int Version { get; protected set; }

        /// <summary>
        /// Determines if the data is loadable
        /// </summary>
        public bool IsLoadableVersion
        {
            get
            {
                // Data written with a serializer version above 201 is treated as unreadable by
                // this build.
                return this.Version <= Serializer.CurrentVersion;
            }
        }

		/// <summary>
		/// Constructs a new instance of the BaseSerializedData class.
		/// </summary>
		protected BaseSerializedData(MemoryStream worklistEntryStream, int version, Guid? entryId)
		{
			WorklistEntryStream = worklistEntryStream;
			WorklistEntryID = entryId;
			Version = version;
		}

		/// <summary>
		/// Performs the final logic.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (WorklistEntryStream != null)
			{
				WorklistEntryStream.Dispose();
				WorklistEntryStream = null;
			}
		}

		#region IDisposable Members

		~BaseSerializedData()
		{
			Dispose(false);
		}

		/// <summary>
		/// Disposes of this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Deserialization Support

		/// <summary>
		/// Deserializes the worklist entry describing the plot
		/// </summary>
		/// <returns>Worklist entry or null if deserialization was unsuccessful</returns>
		public WorklistEntry DeserializeWorklistEntry(AnalysisModel model)
		{
            // Returns null, not an exception, for disposed or unreadable streams and for newer
            // versions.
            if (WorklistEntryStream == null || !WorklistEntryStream.CanRead || !IsLoadableVersion)
			{
				return null;
			}

			// Rewinds first, because the stream can be read more than once, for example by
			// repeated pastes.
			WorklistEntryStream.Seek(0, SeekOrigin.Begin);

            Serializer serializer = Serializer.Create(model, SerializerMode.Serializing, WorklistEntryStream);

            // Each call builds a fresh Analysis; the caller must release it through
            // DisposeDeserializedWorklistEntry.
            Analysis analysis = new Analysis(model);
			serializer.Load(analysis);

			// First() throws if the loaded analysis holds no worklist entry.
			return analysis.Worklist.First();
		}

		/// <summary>
		/// Disposes a worklist entry previously deserialized
		/// </summary>
		public static void DisposeDeserializedWorklistEntry(WorklistEntry deserializedEntry)
		{
			if (deserializedEntry == null)
			{
				throw new ArgumentNullException("deserializedEntry");
			}

			// Disposes the whole owning analysis, not only the entry, since the entry came from a
			// private analysis.
			Analysis analysis = deserializedEntry.Owner.Analysis;
			analysis.Dispose();
		}

		#endregion

        public static DataObject Create(SheetBasePresenter presenter, bool allowPlotItemCopy, bool altMode)
        {
            double availableWidth = 0;

            SheetBasePresenter actualPresenter = presenter;

            // Available width comes from the page size on report sheets and from the viewport
            // converted to inches on plot sheets; it stays 0 for other presenters.
            if (presenter is ReportSheetPresenter)
            {
                SizeM size = (presenter as ReportSheetPresenter).Sheet.PageSize;
                availableWidth = size.Width;
            }
            else if (presenter is PlotSheetPresenter)
            {
                availableWidth = UnitConverter.UnitsToInches((presenter as PlotSheetPresenter).View.ItemPanel.ViewportWidth);
            }
            else if (presenter is ComparedSheetPresenter)
            {
                // A compared sheet is read through its report presenter, for both item lookup and
                // page width.
                actualPresenter = (ReportSheetPresenter)(presenter as ComparedSheetPresenter);

                availableWidth = ((ReportSheetPresenter)(presenter as ComparedSheetPresenter)).Sheet.PageSize.Width;
            }

            return Create(presenter.WorklistEntry, presenter.Model, allowPlotItemCopy,
                (node) =>
                {
                    // Resolves a node to its instance, falling back to report master items; an
                    // unknown node fails the whole copy.
                    RegularNodeWrapper result = actualPresenter.Items.FirstOrDefault(a => a.Node == node);
                    if (result != null)
                    {
                        return result.Instance;
                    }
                    else
                    {
                        ReportSheetPresenter rsp = actualPresenter as ReportSheetPresenter;
                        if (rsp != null)
                        {
                            var master = rsp.MasterItems.FirstOrDefault(a => a.Node == node);
                            if (master != null) { return master[0]; }
                        }
                        throw new KaluzaException(SheetMessages.CopyClipboardError);
                    }

                },
                altMode,
                true,
                availableWidth);
        }

        /// <summary>
        /// Initializes a DataObject with a serialized worklist entry and object.
        /// </summary>
        /// <param name="entry">Worklist entry to serialize</param>
        /// <param name="model">Analalysis model</param>
        /// <param name="allowPlotItemCopy">If true, single plot items will be serialized as plot items, not sheet items</param>
        /// <returns>DataObject representing the serialized worklist entry and one or more serialized sheet items</returns>
        public static DataObject Create(WorklistEntry entry, AnalysisModel model, bool allowPlotItemCopy)
        {
            return Create(entry, model, allowPlotItemCopy, null, false, true, ScatterPlotSheetItem.MaximumWidth);
        }

        private static DataObject Create(WorklistEntry entry, AnalysisModel model, bool allowPlotItemCopy, Func<SheetItemNode, NodeTuple> nodeToInstance, bool altMode, bool addExternalData, double maxMetafileWidth)
        {
            if (entry == null)
            {
                return null;
            }

            SELRODEX.Kaluza.Model.Sheet sheet = entry.Protocol.Sheets.SelectedSheet;
            if (sheet == null)
            {
                return null;
            }

            IList<SheetItemNode> selectedItems = sheet.GetSelectedItems();
            if (selectedItems.Count == 0)
            {
                return null;
            }

            // A single selected plot copies its selected elements if any; otherwise it falls back
            // to copying the sheet items.
            if (allowPlotItemCopy && (selectedItems.Count == 1))
            {
                DataObject result = PlotItemSerializedData.Initialize(entry, model, selectedItems[0]);
                if (result != null)
                {
                    return result;
                }
            }

            return SheetItemSerializedData.Initialize(model, entry, sheet, selectedItems, nodeToInstance, altMode, addExternalData, maxMetafileWidth);
        }
	}

	/// <summary>
	/// Serialized copied plot item data
	/// </summary>
	[Serializable]
	public class PlotItemSerializedData : BaseSerializedData
	{
		/// <summary>
		/// Collects one axes type across all visited gates; mixing univariate, bivariate or
		/// multivariate gates throws.
		/// </summary>
		private class DetermineGateAxesTypeVisitor : IGateVisitor
		{
            private GateAxesType _Result;

			public GateAxesType Result
			{
                get { return this._Result; }

				protected set
				{
                    // None means not set yet, so the first gate sets the type and every later one
                    // must match it.
                    if (this._Result != GateAxesType.None && this._Result != value)
					{
						throw new InvalidOperationException();
					}

                    this._Result = value;
				}
			}

			#region IGateVisitor Members

			public void Visit(BooleanGate gate)
			{
				// Boolean gates have no axes of their own and cannot be copied as plot elements.
				throw new InvalidOperationException();
			}

			public void Visit(EllipticalGate gate)
			{
                this.Result = GateAxesType.Bivariate;
			}

			public void Visit(LinearGate gate)
			{
                this.Result = GateAxesType.Univariate;
			}

			public void Visit(PolygonalGate gate)
			{
                this.Result = GateAxesType.Bivariate;
			}

			public void Visit(RadarEllipticalGate gate)
			{
                this.Result = GateAxesType.Multivariate;
			}

			public void Visit(RadarPolygonalGate gate)
			{
                this.Result = GateAxesType.Multivariate;
			}

			public void Visit(RadarRectangularGate gate)
			{
                this.Result = GateAxesType.Multivariate;
			}

			public void Visit(RectangularGate gate)
			{
                this.Result = GateAxesType.Bivariate;
			}

			#endregion
		}

		#region Properties

		/// <summary>
		/// Gets the names of the serialized gates.
		/// </summary>
		public IList<string> GateNames { get; private set; }

		/// <summary>
		/// Gets the type of axes used for all serialized gates.
		/// </summary>
		public GateAxesType AxesType { get; private set; }

		/// <summary>
		/// Gets the identifier of the plot item from which this data was serialized from.
		/// </summary>
		public int NodeId { get; private set; }

        /// <summary>
        /// Gets or sets the index of the dataset to which this item originally was bound to.
        /// </summary>
        public int SourceDataSetIndex { get; private set; }

        public int AnnotationCount { get; private set; }

        public int OverlayMarkerCount { get; private set; }

        public int LineCount { get; private set; }
		#endregion

		/// <summary>
		/// Constructs a new PlotItemSerializedData instance.
		/// </summary>
        public PlotItemSerializedData(MemoryStream worklistEntryStream, int version, int dataSetIndex, IList<string> names, Guid entryId, int nodeId, GateAxesType type, int annotationCount, int markerCount, int lineCount)
			: base(worklistEntryStream, version, entryId)
		{
			GateNames = names;
			AxesType = type;
			NodeId = nodeId;
		    SourceDataSetIndex = dataSetIndex;
            AnnotationCount = annotationCount;
            OverlayMarkerCount = markerCount;
            LineCount = lineCount;
		}

		/// <summary>
		/// Initializes a DataObject with a serialized plot item.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal static DataObject Initialize(WorklistEntry entry, AnalysisModel model, SheetItemNode sourceNode)
		{
            // Returns null when nothing inside the plot is selected, so the caller copies the
            // sheet item instead.
            if (!sourceNode.Item.Elements.Any(e => e.IsSelected))
            {
                return null;
            }

			IList<Gate> selectedGates = sourceNode.Item.GetSelectedGates();
            IList<Annotation> selectedAnnotations = sourceNode.Item.GetSelectedAnnotations();
            IList<OverlayMarker> selectedMarkers = sourceNode.Item.GetSelectedOverlayMarkers();
            IList<LineItem> selectedLines = sourceNode.Item.GetSelectedLines();

			// Generate data

			// Gate names
			List<string> gateNames = selectedGates.ConvertAll(a => a.Name);

			// Determine plot item type
			DetermineGateAxesTypeVisitor visitor = new DetermineGateAxesTypeVisitor();
			foreach (Gate gate in selectedGates)
			{
				gate.Accept(visitor);
			}

			// Serialized worklist entry
			MemoryStream worklistEntryStream = new MemoryStream();

            Serializer worklistEntrySerializer = Serializer.Create(model, SerializerMode.Serializing, worklistEntryStream);

            // The source dataset index is taken from the first selected gate, or 0 when only
            // annotations, markers or lines are selected.
            int dataSetIndex = selectedGates.Count > 0 ? selectedGates[0].DataSetRef.Index : 0;

            worklistEntrySerializer.Dump(selectedGates, selectedAnnotations, selectedMarkers, selectedLines);

			// Create data object, add serialized worklist entry and serialized plot item
			DataObject dataObject = new DataObject();

			// Post it
			PlotItemSerializedData result = new PlotItemSerializedData(worklistEntryStream, worklistEntrySerializer.Version, dataSetIndex, gateNames, entry.UniqueId, sourceNode.ID, visitor.Result, selectedAnnotations.Count, selectedMarkers.Count, selectedLines.Count);
			// Stored under the type's full name, so a paste must ask for exactly that format name.
			dataObject.SetData(typeof(PlotItemSerializedData).FullName, result);

			return dataObject;
		}


	}
}
