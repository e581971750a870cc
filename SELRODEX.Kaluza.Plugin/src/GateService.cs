/*
 * Lets plug-ins create gates and annotations on a sheet plot and read one parameter's event values
 * inside a gate. Each gate is created by executing an AddNewPlotItemAction on the host model and
 * is then wrapped in a GateSelection that carries the position of the host's current worklist
 * entry. Polygon and freehand gates get their remaining vertices through further actions on that
 * selection. Reading data finds the data set's compute engine analysis, collects gated rows
 * through an export callback, waits for the engine, then trims the buffer to the rows received.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Protocol;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.Plugin
{
	/// <summary>
	/// Interface for work with gates.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Keep visible while testing.")]
	public class GateService : BasePluginService
	{
		internal GateService(PluginServiceManager host)
			: base(host)
		{
		}

		#region Add Gate
		/// <summary>
		/// Checks the flat coordinate count per gate type before building it: four for ellipse and
		/// rectangle corners, three for a vertical linear gate (x0, x1, y), two for hinged and
		/// staggered centres, and six (three x,y pairs) for polygon and freehand. Any other type
		/// throws NotSupportedException.
		/// </summary>
		internal GateSelection AddGate(SheetItemSelection plot, PlotItemType gateType, params double[] coords)
		{
			switch (gateType)
			{
				case PlotItemType.EllipseGate:
					if (coords.Length < 4)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddEllipticalGate(plot, coords[0], coords[1], coords[2], coords[3]);
				case PlotItemType.Freehand:
					if (coords.Length < 6)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddFreehandGate(plot, this.ToPoints(coords));
				case PlotItemType.HingedGate:
					if (coords.Length < 2)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddHingedGate(plot, coords[0], coords[1]);
				case PlotItemType.VerticalLinearGate:
					if (coords.Length < 3)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddLinearGate(plot, coords[0], coords[1], coords[2]);
				case PlotItemType.PolygonGate:
					if (coords.Length < 6)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddPolygonalGate(plot, this.ToPoints(coords));
				case PlotItemType.StaggeredGate:
					if (coords.Length < 2)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddQuadGate(plot, coords[0], coords[1]);
				case PlotItemType.RectangleGate:
					if (coords.Length < 4)
					{
						throw new ArgumentException("Not enough gate coordinates");
					}

					return this.AddRectangularGate(plot, coords[0], coords[1], coords[2], coords[3]);
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The text step targets the annotation that the first action produced, so it relies on
		/// ResultAnnotation being set once Execute returns; a fresh selection on that annotation is
		/// returned.
		/// </summary>
		internal AnnotationSelection AddAnnotation(SheetItemSelection plot, string text, double x0, double y0, double x1, double y1)
		{
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.Annotation, x0, y0, x1, y1);
			this.Host.Model.Execute(action);
			SetTextAction text_action = new SetTextAction(AnnotationSelection.CreateAnnotationSelection(action.ResultAnnotation, plot.Presenter), text);
			this.Host.Model.Execute(text_action);
			return AnnotationSelection.CreateAnnotationSelection(action.ResultAnnotation, plot.Presenter);
		}

		private Point[] ToPoints(params double[] coords)
		{
			if (coords.Length < 2)
			{
				throw new ArgumentException();
			}

			// Pairs consecutive values as x,y; integer division drops a trailing odd value, e.g. 7
			// numbers give 3 points and the last is ignored.
			Point[] points = new Point[coords.Length / 2];
			for (int i = 0; i < points.Length; i++)
			{
				points[i].X = coords[i * 2];
				points[i].Y = coords[i * 2 + 1];
			}

			return points;
		}

		private GateSelection AddEllipticalGate(SheetItemSelection plot, double x0, double y0, double x1, double y1)
		{
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.EllipseGate, x0, y0, x1, y1);
			this.Host.Model.Execute(action);

			// Ties the selection to the current entry's position in the model worklist, looked up
			// after the gate is added.
			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			return new GateSelection(plot.Presenter, worklist_index, action.ResultGate);
		}

		private GateSelection AddLinearGate(SheetItemSelection plot, double x0, double x1, double y)
		{
			// Both endpoints share the single y, giving (x0, y) and (x1, y).
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.VerticalLinearGate, x0, y, x1, y);
			this.Host.Model.Execute(action);

			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			return new GateSelection(plot.Presenter, worklist_index, action.ResultGate);
		}

		private GateSelection AddFreehandGate(SheetItemSelection plot, params Point[] points)
		{
			if (points.Length < 3)
			{
				throw new InvalidOperationException("Not enough points to specify a valid polygon gate.");
			}

			Point start = points[0];
			// Only the first point goes into the creation action; the rest are appended one by
			// one, in input order, to the new gate's selection.
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.Freehand, start.X, start.Y);
			this.Host.Model.Execute(action);

			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			GateSelection selection = new GateSelection(plot.Presenter, worklist_index, action.ResultGate);

			for (int i = 1; i < points.Length; i++)
			{
				this.Host.Model.Execute(new AppendPolygonVertexAction(selection, points[i].X, points[i].Y));
			}

			return selection;
		}

		private GateSelection AddPolygonalGate(SheetItemSelection plot, params Point[] points)
		{
			if (points.Length < 3)
			{
				throw new InvalidOperationException("Not enough points to specify a valid polygon gate.");
			}

			Point start = points[0];
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.PolygonGate, start.X, start.Y);
			this.Host.Model.Execute(action);

			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			GateSelection selection = new GateSelection(plot.Presenter, worklist_index, action.ResultGate);

			for (int i = 1; i < points.Length; i++)
			{
				// Unlike the freehand path, each later point is set by modifying vertex i, with
				// both X and Y tracked.
				this.Host.Model.Execute(new ModifyPolygonGateVertexAction(
					selection,
					false,
					i,
					points[i].X,
					points[i].Y,
					TrackingPointOptions.XAndY));
			}

			return selection;
		}

		private GateSelection AddHingedGate(SheetItemSelection plot, double centerX, double centerY)
		{
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.HingedGate, centerX, centerY);
			this.Host.Model.Execute(action);

			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			return new GateSelection(plot.Presenter, worklist_index, action.ResultGate);
		}

		private GateSelection AddQuadGate(SheetItemSelection plot, double centerX, double centerY)
		{
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.StaggeredGate, centerX, centerY);
			this.Host.Model.Execute(action);

			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			return new GateSelection(plot.Presenter, worklist_index, action.ResultGate);
		}

		private GateSelection AddRectangularGate(SheetItemSelection plot, double x0, double y0, double x1, double y1)
		{
			AddNewPlotItemAction action = new AddNewPlotItemAction(plot, PlotItemType.RectangleGate, x0, y0, x1, y1);
			this.Host.Model.Execute(action);

			int worklist_index = this.Host.Model.Worklist.IndexOf(this.Host.CurrentWorkListEntry);
			return new GateSelection(plot.Presenter, worklist_index, action.ResultGate);
		}

		#endregion

		#region get Gate list
		/// <summary>
		/// Returns one named parameter's values for the events in a gate, or an empty array when
		/// the data set has no analysis in the compute engine.
		/// </summary>
		public double[] GetGateParameterData(
			int worklistEntryIndex,
			int dataSetIndex,
			int gateId,
			string parameterName,
			bool compensated)
		{
			WorklistEntry currentWorklistEntry = null;
			// When the current entry's owner has no owner, worklistEntryIndex is ignored and the
			// current entry is used; otherwise the index picks an entry from the collection two
			// levels up.
			if (this.Host.CurrentWorkListEntry.Owner.Owner == null)
			{
				currentWorklistEntry = this.Host.CurrentWorkListEntry;
			}
			else
			{
				currentWorklistEntry = this.Host.CurrentWorkListEntry.Owner.Owner.Owner[worklistEntryIndex];
			}

			DataSet set = currentWorklistEntry.FindDataSet(dataSetIndex);
			// Column of the parameter in the exported rows, found by exact, case-sensitive name
			// match.
			int parameterIndex = set.Owner.Protocol.Measurements.FirstIndex(i => { return i.Name.Equals(parameterName); });
			if (!KaluzaComputeEngine.Current.Analyses.Contains(set.EngineID.Value))
			{
				return new double[0];
			}

			IComputeEngineAnalysis eanalysis = KaluzaComputeEngine.Current.Analyses[set.EngineID.Value];
			int eventCount = eanalysis.DataSet.EventCount;
			int parametercount = eanalysis.DataSet.ParameterCount;
			// Sized to the data set's full event count; chunks are written starting at
			// actualCount, so they land back to back.
			double[] eventValue = new double[eventCount];

			int actualCount = 0;
			eanalysis.ExportDataAsync(
				gateId,
				compensated,
				(eventRows) =>
				{
					// Each chunk is a rows-by-parameters matrix and only the parameterIndex column
					// is kept, e.g. chunks of 100 then 40 rows fill slots 0-99 then 100-139.
					int rowNum = eventRows.GetLength(0);
					int colNum = eventRows.GetLength(1);
					for (int i = 0; i < rowNum; i++)
					{
						eventValue[actualCount + i] = eventRows[i, parameterIndex];
					}

					actualCount += rowNum;
					return true;
				},
				null);
			// Waits for the engine so that actualCount is final before the copy.
			eanalysis.Engine.Wait(DispatcherPriority.Loaded);
			double[] outputOnly = new double[actualCount];
			System.Array.ConstrainedCopy(eventValue, 0, outputOnly, 0, actualCount);
			return outputOnly;
		}
		#endregion
	}
}
