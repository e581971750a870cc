/*
 * Re-points every reference to one measurement (_From) onto another (_To) within a single data
 * set. Sheet items dispatch to it through Accept. Plot items whose DataSetRef matches rename
 * matching axes by measurement name, and histogram, radar and scatter plots also send each visible
 * gate through Change, which sets gate axes to _To itself. Information tables rewrite every cell's
 * text through the item's interpreter, overlays re-point matching layers, and the other item types
 * are left alone.
 */
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    internal class ChangeMeasurementVisitor : ISheetItemVisitor, IGateVisitor
    {
        /// <summary>
        /// Set once by the constructor and only read after that.
        /// </summary>
        private DataSetRef _DataSetRef;
        private Measurement _From;
        private Measurement _To;

        public ChangeMeasurementVisitor(DataSetRef d, Measurement from, Measurement to)
        {
            _DataSetRef = d;
            _From = from;
            _To = to;
        }

        #region ISheetItemVisitor Members

        public void Visit(CorrelationSheetItem item)
        {
        }

        public void Visit(DateTimeSheetItem item)
        {
        }

        public void Visit(HistogramPlotSheetItem item)
        {
            if (item.DataSetRef == _DataSetRef)
            {
                if (item.Axis.Measurement == _From)
                    item.Axis.MeasurementName = _To.Name;

                VisitGates(item);
            }
        }

        public void Visit(ImageSheetItem item)
        {

        }

        public void Visit(CellCyclePlotSheetItem item)
        {
            // Only the axis is renamed; unlike histogram, radar and scatter plots, this item's
            // gates are not visited.
            if (item.DataSetRef == _DataSetRef && item.Axis.Measurement == _From)
                    item.Axis.MeasurementName = _To.Name;
        }

        public void Visit(CytoSettingsSheetItem item)
        {
        }

        public void Visit(QCSheetItem item)
        {
        }

        public void Visit(InformationSheetItem item)
        {
            // No data set filter at item level: every cell is passed to RenameMeasurement with
            // _DataSetRef, and the interpreter decides what matches.
            foreach (var row in item)
            {
                for (var c = 0; c < item.ColumnCount; c++)
                {
                    row[c] = item.InterpreterContext.RenameMeasurement(row[c], _DataSetRef, _From.Name, _To.Name);
                }
            }
        }

        public void Visit(InformationExSheetItem item)
        {
            for (var r = 0; r < item.RowCount; r++)
            {
                for (var c = 0; c < item.ColumnCount; c++)
                {
                    // Every cell is read and written back by row and column index, including cells
                    // whose text comes back unchanged.
                    var currentText = item.GetCellValue(r, c);
                    var computedText = item.InterpreterContext.RenameMeasurement(currentText, _DataSetRef, _From.Name, _To.Name);
                    item.UpdateCellValue(r, c, computedText);
                }
            }
        }

        public void Visit(OverlaySheetItem item)
        {
            // Overlay layers receive the Measurement object itself, while plot axes elsewhere
            // receive _To.Name.
            foreach (var L in item.OverlayLayers.Where(a => a.DataSetRef == _DataSetRef && a.Measurement == _From))
            {
                L.Measurement = _To;
            }
        }

        public void Visit(PageNumberSheetItem item)
        {
        }

        public void Visit(RadarPlotSheetItem item)
        {
            if (item.DataSetRef == _DataSetRef)
            {
                foreach (var A in item.Axes.Where(A => A.Measurement == _From))
                    A.MeasurementName = _To.Name;

                VisitGates(item);
            }
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            if (item.DataSetRef == _DataSetRef)
            {
                if (item.XAxis.Measurement == _From)
                    item.XAxis.MeasurementName = _To.Name;

                if (item.YAxis.Measurement == _From)
                    item.YAxis.MeasurementName = _To.Name;

                VisitGates(item);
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

        #endregion ISheetItemVisitor Members

        #region IGateVisitor Members

        public void Visit(BooleanGate gate)
        {
            // Every gate type goes through the same Change, since gate axes are handled alike.
            Change(gate);
        }

        public void Visit(EllipticalGate gate)
        {
            Change(gate);
        }

        public void Visit(LinearGate gate)
        {
            Change(gate);
        }

        public void Visit(PolygonalGate gate)
        {
            Change(gate);
        }

        public void Visit(RadarEllipticalGate gate)
        {
            Change(gate);
        }

        public void Visit(RadarPolygonalGate gate)
        {
            Change(gate);
        }

        public void Visit(RadarRectangularGate gate)
        {
            Change(gate);
        }

        public void Visit(RectangularGate gate)
        {
            Change(gate);
        }

        #endregion IGateVisitor Members

        private void Change(Gate gate)
        {
            foreach (var A in gate.Axes.Where(a => a.Measurement == _From))
                A.Measurement = _To;
        }

        private void VisitGates(IDefinesGates item)
        {
            // Only the gates returned by VisibleGates are changed.
            foreach (var G in item.VisibleGates)
            {
                Change(G);
            }
        }
    }
}
