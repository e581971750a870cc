/*
 * Collects the names of the measurements that a protocol's gates and sheet items refer to, so that
 * callers can ask whether a given measurement name is in use. The constructor chooses a protocol
 * and a target dataset reference. It then has every gate in that dataset, and every sheet item on
 * every sheet, accept this visitor. Each Visit overload adds the names from its axes, series,
 * layers or cell text to one shared set. All collection happens during construction, so
 * MeasurementIsUsed only queries the finished set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// A class that implements both gate and sheet item visitor behaviours to determine whether or not measurements
	/// are in use. This is used to determine which enabled measurements are necessary for acquisition, and those that
	/// may be safely ignored.
	/// </summary>
	internal class UsedMeasurementVisitor : IGateVisitor, ISheetItemVisitor
	{
		public UsedMeasurementVisitor(Protocol source)
		{
			Protocol protocol;
			// source.Owner.Owner is the worklist that holds the source entry. When that worklist
			// has an owner, the gates and sheets are read from the owning entry's protocol, and
			// the dataset reference is chosen by the source entry's position in the list. For
			// example, an entry at index 2 uses DataSetRefs.Find(2).
			var worklist = source.Owner.Owner;
			if (worklist.Owner != null)
			{
				protocol = worklist.Owner.Protocol;
				int index = worklist.IndexOf(source.Owner);
				TargetDataSet = protocol.DataSetRefs.Find(index);
			}
			else
			{
				protocol = source;
				TargetDataSet = source.DataSetRefs.Default;
			}

			// Gates are filtered to the target dataset here. Sheet items have no such filter, so
			// each Visit overload decides for itself whether its dataset matters.
			foreach (Gate gate in protocol.Gates.GetGatesIn(TargetDataSet))
			{
				gate.Accept(this);
			}
			foreach (SheetItem sheetItem in protocol.Sheets.AllNodes.Select(n => n.Item))
			{
				sheetItem.Accept(this);
			}
		}

		/// <summary>
		/// Uses Measurement.NameComparer, so lookups follow the same name rule as measurements, and
		/// a name referenced many times is stored once.
		/// </summary>
		HashSet<string> ReferencedNames = new HashSet<string>(Measurement.NameComparer);

		DataSetRef TargetDataSet;

		void AddReference(Measurement measurement)
		{
			// An axis or layer with no measurement is skipped, so it adds nothing to the set.
			if (measurement == null)
				return;
			ReferencedNames.Add(measurement.Name);
		}

		void AddReference(String name)
		{
			if (name == null)
				return;
			ReferencedNames.Add(name);
		}

		public bool MeasurementIsUsed(String name)
		{
			return ReferencedNames.Contains(name);
		}

		#region IGateVisitor implementation

		// BooleanGate counted elsewhere.
		public void Visit(BooleanGate gate)
		{
		}

		public void Visit(EllipticalGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		public void Visit(LinearGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		public void Visit(PolygonalGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		public void Visit(RadarEllipticalGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		public void Visit(RadarPolygonalGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		public void Visit(RadarRectangularGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		public void Visit(RectangularGate gate)
		{
			foreach (var axis in gate.Axes)
			{
				AddReference(axis.Measurement);
			}
		}

		#endregion

		#region ISheetItemVisitor implementation

		/// <summary>
		/// Correlation series are added without a dataset check, unlike the plot items below.
		/// </summary>
		public void Visit(CorrelationSheetItem item)
		{
			foreach (var series in item.CorrelationSeries)
			{
				AddReference(series.Measurement);
			}
		}
		public void Visit(DateTimeSheetItem item)
		{
		}

		public void Visit(HistogramPlotSheetItem item)
		{
			if (item.DataSetRef == TargetDataSet)
			{
				AddReference(item.Axis.Measurement);
			}
		}

		public void Visit(CellCyclePlotSheetItem item)
		{
			if (item.DataSetRef == TargetDataSet)
			{
				AddReference(item.Axis.Measurement);
			}
		}

		public void Visit(ImageSheetItem item)
		{
		}

		public void Visit(QCSheetItem item)
		{
		}

		public void Visit(InformationSheetItem item)
		{
			// Every cell of every row, over columns 0 to ColumnCount-1, is passed to the
			// interpreter. The interpreter returns the measurement names that the cell's text
			// refers to within the target dataset.
			var InformationItemMeasurementNames = item.SelectMany(a => Enumerable.Range(0, item.ColumnCount).Select(col => a[col]))
				.SelectMany(a => item.InterpreterContext.GetAllMeasurementNames(a, TargetDataSet));
			foreach (var measurementRef in InformationItemMeasurementNames)
			{
				AddReference(measurementRef);
			}
		}

		public void Visit(InformationExSheetItem item)
		{
			for (Int32 row = 0; row < item.RowCount; row++)
			{
				for (Int32 col = 0; col < item.ColumnCount; col++)
				{
					string content = item.GetCellValue(row, col);
					var measurementNames = item.InterpreterContext.GetAllMeasurementNames(content, TargetDataSet);
					foreach (string measurementName in measurementNames)
					{
						AddReference(measurementName);
					}
				}
			}
		}

		public void Visit(OverlaySheetItem item)
		{
			// Only layers bound to the target dataset count. Both the X and Y measurements are
			// added, and a missing Y measurement is ignored by AddReference.
			foreach (OverlayLayer layer in item.OverlayLayers.Where(l => l.DataSetRef == TargetDataSet))
			{
				AddReference(layer.Measurement);
				AddReference(layer.MeasurementY);
			}
		}

		public void Visit(PageNumberSheetItem item)
		{
		}

		public void Visit(RadarPlotSheetItem item)
		{
			if (item.DataSetRef == TargetDataSet)
			{
				foreach (var axis in item.Axes)
				{
					AddReference(axis.Measurement);
				}
			}
		}

		public void Visit(ScatterPlotSheetItem item)
		{
			if (item.DataSetRef == TargetDataSet)
			{
				AddReference(item.XAxis.Measurement);
				AddReference(item.YAxis.Measurement);
			}
		}

		public void Visit(StatisticsSheetItem item)
		{
		}

		public void Visit(TextSheetItem item)
		{
		}

		public void Visit(TreePlotSheetItem item)
		{
		}

		public void Visit(CytoSettingsSheetItem item)
		{
		}

		#endregion
	}
}
