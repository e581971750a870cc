/*
 * Renames one measurement, from _From to _To, wherever a visited gate or sheet item refers to it,
 * with names matched by Measurement.NameComparer. Gates rename every matching axis without a data
 * set check. Histogram, overlay, radar, scatter and cell-cycle items rename only where their
 * DataSetRef equals the given one. Information items pass each cell through their interpreter
 * context, and the correlation item is gated by an owner check instead. Every other visit does
 * nothing.
 */
using SELRODEX.Kaluza.Database;
namespace SELRODEX.Kaluza.Model
{
	internal class RenameMeasurementSheetItemVisitor : IGateVisitor, ISheetItemVisitor
	{
		public RenameMeasurementSheetItemVisitor(DataSetRef d, string from, string to)
		{
			_DataSetRef = d;
			_From = from;
			_To = to;
		}
		/// <summary>
		/// Every axis of the gate is checked, so several axes naming _From are all renamed.
		/// </summary>
		private void UpdateMeasurementReference(Gate gate)
		{
			foreach (var item in gate.Axes)
			{
				if (Measurement.NameComparer.Equals(_From, item.MeasurementName))
				{
					item.MeasurementName = _To;
				}
			}
		}

		#region IGateVisitor

		/// <summary>
		/// Boolean gates are left unchanged.
		/// </summary>
		public void Visit(BooleanGate gate)
		{
		}

		public void Visit(EllipticalGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		public void Visit(LinearGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		public void Visit(PolygonalGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		public void Visit(RadarEllipticalGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		public void Visit(RadarPolygonalGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		public void Visit(RadarRectangularGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		public void Visit(RectangularGate gate)
		{
			UpdateMeasurementReference(gate);
		}

		#endregion IGateVisitor
		#region ISheetItemVisitor

		public void Visit(CorrelationSheetItem item)
		{
			// Series are renamed only when the Owner of the data set owner's Owner is null; the
			// item's own data set is not compared.
			var worklistEntry = _DataSetRef.DataSet.Owner;
			if (worklistEntry.Owner.Owner == null)
			{
				foreach (var series in item.CorrelationSeries)
				{
					if (Measurement.NameComparer.Equals(series.Measurement, _From))
					{
						series.Measurement = _To;
					}
				}
			}
		}

		public void Visit(DateTimeSheetItem item)
		{
		}

		public void Visit(HistogramPlotSheetItem item)
		{
			if (_DataSetRef.Equals(item.DataSetRef)
				&& Measurement.NameComparer.Equals(item.Axis.MeasurementName, _From))
			{
				item.Axis.MeasurementName = _To;
			}
		}

		public void Visit(ImageSheetItem item)
		{
		}

		public void Visit(CytoSettingsSheetItem item)
		{
		}

		public void Visit(InformationSheetItem item)
		{
			// Each cell of each row is replaced with RenameMeasurement's result, whether or not it
			// mentions the measurement.
			foreach (var row in item)
			{
				for (int i = 0; i < item.ColumnCount; i++)
				{
					row[i] = item.InterpreterContext.RenameMeasurement(row[i], _DataSetRef, _From, _To);
				}
			}
		}
		
		public void Visit(InformationExSheetItem item)
		{
			// Each cell is read, passed through RenameMeasurement and written back by row and
			// column index, even when its value is unchanged.
			for (int row = 0; row < item.RowCount; row++)
			{
				for (int col = 0; col < item.ColumnCount; col++)
				{
					string originalValue = item.GetCellValue(row, col);
					string updatedValue = item.InterpreterContext.RenameMeasurement(originalValue, _DataSetRef, _From, _To);
					item.UpdateCellValue(row, col, updatedValue);
				}
			}
		}

		public void Visit(OverlaySheetItem item)
		{
			// Each overlay layer carries its own DataSetRef, so the data set check is made layer
			// by layer.
			foreach (var layer in item.OverlayLayers)
			{
				if (_DataSetRef.Equals(layer.DataSetRef)
					&& Measurement.NameComparer.Equals(layer.MeasurementName, _From))
				{
					layer.MeasurementName = _To;
				}
			}
		}

		public void Visit(PageNumberSheetItem item)
		{
		}

		public void Visit(QCSheetItem item) { }

		public void Visit(RadarPlotSheetItem item)
		{
			if (_DataSetRef.Equals(item.DataSetRef))
			{
				foreach (var axis in item.Axes)
				{
					if (Measurement.NameComparer.Equals(axis.MeasurementName, _From))
					{
						axis.MeasurementName = _To;
					}
				}
			}
		}

		public void Visit(ScatterPlotSheetItem item)
		{
			// The X and Y axes are checked separately, so both are renamed when both name _From.
			if (_DataSetRef.Equals(item.DataSetRef))
			{
				if (Measurement.NameComparer.Equals(item.XAxis.MeasurementName, _From))
				{
					item.XAxis.MeasurementName = _To;
				}
				if (Measurement.NameComparer.Equals(item.YAxis.MeasurementName, _From))
				{
					item.YAxis.MeasurementName = _To;
				}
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

		public void Visit(CellCyclePlotSheetItem item)
		{
			if (_DataSetRef.Equals(item.DataSetRef)
				&& Measurement.NameComparer.Equals(item.Axis.MeasurementName, _From))
			{
				item.Axis.MeasurementName = _To;
			}
		}

		#endregion ISheetItemVisitor
		#region Private

		private DataSetRef _DataSetRef;
		private string _From;
		private string _To;

		#endregion Private
	}
}
