/*
 * Walks gates and sheet items and, for each measurement name an axis, overlay layer or correlation
 * series refers to, adds a measurement with that name to the relevant protocol if that protocol
 * does not already contain one. Gates go through CheckMeasurementReferences, which takes the
 * protocol from the gate's data set reference. Sheet items go through CheckMeasurementReference
 * once per referenced name. Null or empty names are skipped. Visit methods for item kinds that
 * carry no measurement name have empty bodies.
 */
#region using

using System;
using System.Linq;

#endregion

namespace SELRODEX.Kaluza.Model
{
    public class InstantiateMissingMeasurementsVisitor : IGateVisitor, ISheetItemVisitor
    {
        /// <summary>
        /// Resolves the protocol once through the gate's DataSetRef. Every axis with a non-empty
        /// measurement name that the protocol's Measurements lacks gets a new measurement via
        /// AddMeasurement.
        /// </summary>
        private static void CheckMeasurementReferences(Gate gate)
        {
            Protocol protocol = gate.DataSetRef.Protocol;

            foreach ( GateAxis axis in gate.Axes )
            {
                if ( string.IsNullOrEmpty( axis.MeasurementName ) == false )
                {
                    if ( protocol.Measurements.Contains( axis.MeasurementName ) == false )
                    {
                        protocol.AddMeasurement( axis.MeasurementName );
                    }
                }
            }
        }

        #region IGateVisitor Members

        /// <summary>
        /// Boolean gates are not checked here, so any measurement references they hold are left
        /// alone.
        /// </summary>
        public void Visit( BooleanGate gate )
        {
        }

        public void Visit( EllipticalGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        public void Visit( LinearGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        public void Visit( PolygonalGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        public void Visit( RadarEllipticalGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        public void Visit( RadarPolygonalGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        public void Visit( RadarRectangularGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        public void Visit( RectangularGate gate )
        {
            CheckMeasurementReferences( gate );
        }

        #endregion

        #region ISheetItemVisitor Members

        /// <summary>
        /// Applies the same rule as the gate helper, but for a single name. The protocol comes from
        /// the given data set reference, so different references within one item can add
        /// measurements to different protocols.
        /// </summary>
        private static void CheckMeasurementReference( DataSetRef target, string measurementName )
        {
            if ( string.IsNullOrEmpty( measurementName ) == true )
            {
                return;
            }

            if ( target.Protocol.Measurements.Contains( measurementName ) == false )
            {
                target.Protocol.AddMeasurement( measurementName );
            }
        }

        /// <summary>
        /// Runs only when the third-level owner is null and the owning container is Composite. Each
        /// series' measurement is then checked against every data set reference of the item's
        /// protocol. For example, 2 series and 3 references give 6 checks.
        /// </summary>
        public void Visit( CorrelationSheetItem item )
        {
            // The correlation plot is only defined over experiment-based protocols.
            if (item.Protocol.Owner.Owner.Owner == null && item.Protocol.Owner.ContainerType == ContainerType.Composite)
            {
                foreach (var series in item.CorrelationSeries)
                {
                    foreach (var datasetRef in item.Protocol.DataSetRefs)
                    {
                        CheckMeasurementReference(datasetRef, series.Measurement);
                    }
                }
            }
        }

        public void Visit( DateTimeSheetItem item )
        {
        }

        public void Visit( QCSheetItem item )
        {
        }

        public void Visit( HistogramPlotSheetItem item )
        {
            // A single-axis item checks its one axis name against its own data set reference.
            CheckMeasurementReference( item.DataSetRef, item.Axis.MeasurementName );
        }

        public void Visit( ImageSheetItem item )
        {
        }

        public void Visit(InformationSheetItem item)
        {
        }

        public void Visit(InformationExSheetItem item)
        {
        }

        public void Visit( OverlaySheetItem item )
        {
            // Each layer uses its own DataSetRef, so one overlay can add measurements to several
            // protocols.
            foreach ( OverlayLayer layer in item.OverlayLayers )
            {
                CheckMeasurementReference( layer.DataSetRef, layer.MeasurementName );
            }
        }

        public void Visit( PageNumberSheetItem item )
        {
        }

        public void Visit( CytoSettingsSheetItem item )
        {
        }

        public void Visit( RadarPlotSheetItem item )
        {
            // All radar axes are checked against the item's single data set reference.
            foreach ( RadarPlotAxis axis in item.Axes )
            {
                CheckMeasurementReference( item.DataSetRef, axis.MeasurementName );
            }
        }

        public void Visit( ScatterPlotSheetItem item )
        {
            // The X axis name is checked before the Y axis name.
            CheckMeasurementReference( item.DataSetRef, item.XAxis.MeasurementName );
            CheckMeasurementReference( item.DataSetRef, item.YAxis.MeasurementName );
        }

        public void Visit( StatisticsSheetItem item )
        {
        }

        public void Visit( TextSheetItem item )
        {
        }

        public void Visit( TreePlotSheetItem item )
        {
        }

        public void Visit( CellCyclePlotSheetItem item )
        {
            CheckMeasurementReference( item.DataSetRef, item.Axis.MeasurementName );
        }

        #endregion
    }
}
