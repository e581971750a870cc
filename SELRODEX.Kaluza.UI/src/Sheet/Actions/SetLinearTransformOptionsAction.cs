/*
 * Sets the linear-scale display range for named measurements, reached through either a sheet-item
 * selection or an overlay-layer selection. For sheet items, Execute converts gate types, visits
 * each item so the Visit overloads reach its data sets, then updates gate ranges. Overlay layers
 * are updated directly. Both paths end in UpdateCoefficients, which writes Min and Max into each
 * measurement's linear coefficients.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLinearTransformOptionsAction : BaseAction, ISheetItemVisitor
    {
        #region Constructors

        /// <summary>
        /// Names are copied into a HashSet, so duplicates collapse and order is lost. This lets
        /// Coalesce compare the names as sets.
        /// </summary>
        public SetLinearTransformOptionsAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? displayOrigin, double? displayMax, bool newInteraction )
            : base( selection )
        {
            foreach (var name in measurementNames)
            {
                _MeasurementNames.Add( name );
            }

            _DisplayOrigin = displayOrigin;
            _DisplayMax = displayMax;
            _NewInteraction = newInteraction;
        }

        #endregion

        #region Properties

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetLinearTransformOptionsActionDescription; }
        }

        public SheetItemSelection SheetItemSelection
        {
            get { return Selection as SheetItemSelection; }
        }

        public OverlayLayerSelection OverlayLayerSelection
        {
            get { return Selection as OverlayLayerSelection; }
        }

        #endregion

        #region Methods

        protected override void Execute( IModel model )
        {
            // Sheet items and protocols are reached only through an AnalysisModel, so any other
            // model type is rejected with InvalidOperationException.
            var analysis = model as AnalysisModel;
            if (analysis == null)
            {
                throw new InvalidOperationException();
            }

            if (SheetItemSelection != null)
            {
                
                // Gate conversion runs before any coefficient changes, and the gate-range update
                // runs after all of them. Both calls use the same protocol and measurement names.
                SheetItemFactory.ConvertGateType( SheetItemSelection.GetProtocol( analysis ), _MeasurementNames );

                foreach (var item in SheetItemSelection.GetSheetItems( analysis ))
                {
                    // Each item dispatches back to its matching Visit overload. Only the
                    // histogram, scatter, overlay and correlation overloads change anything.
                    item.Accept( this );
                }

                SheetItemFactory.UpdateGateRange( SheetItemSelection.GetProtocol( analysis ), _MeasurementNames );
            }
            else if (OverlayLayerSelection != null)
            {
                foreach( var layer in OverlayLayerSelection.GetLayers( model ))
                {
                    UpdateCoefficients( layer.DataSetRef );
                }
            }
        }

        public override bool Coalesce( IAction action )
        {
            var typedAction = action as SetLinearTransformOptionsAction;
            // The incoming action must be of this type, must not start a new interaction, must
            // have the same selection and must have an equal measurement set. Range values are not
            // compared. For example, {FL1, FL2} matches {FL2, FL1} but not {FL1}.
            return typedAction != null && !typedAction._NewInteraction && Selection.IsSameSelection( typedAction.Selection )
                    && _MeasurementNames.Count == typedAction._MeasurementNames.Count && _MeasurementNames.SetEquals( typedAction._MeasurementNames );
        }

        private void UpdateCoefficients( DataSetRef dsRef )
        {
            if (dsRef == null)
            {
                return ;
            }

            foreach (var name in _MeasurementNames)
            {
                // When the lookup yields null for a name, that name is skipped, so one name set
                // can span data sets with different measurements.
                var measurement = dsRef.Protocol.Measurements[name];

                if (measurement != null)
                {
                    // Only the Linear entry is changed; coefficients for other scales are left as
                    // they were.
                    var cfs = measurement.ScaleCoefficients[ Scale.Linear ] as LinearScaleCoefficients;
                    cfs.Min = _DisplayOrigin.Value;
                    cfs.Max = _DisplayMax.Value;
                }
            }
        }

        public void Visit( HistogramPlotSheetItem item )
        {
            UpdateCoefficients( item.DataSetRef );
        }

        public void Visit( ScatterPlotSheetItem item )
        {
            UpdateCoefficients( item.DataSetRef );
        }

        public void Visit( OverlaySheetItem item )
        {
            foreach (var layer in item.OverlayLayers)
            {
                UpdateCoefficients( layer.DataSetRef );
            }
        }

        /// <summary>
        /// A correlation item updates every data set in its protocol rather than a single
        /// DataSetRef.
        /// </summary>
        public void Visit( CorrelationSheetItem item )
        {
            foreach( var dsRef in item.Protocol.DataSetRefs )
            {
                UpdateCoefficients( dsRef );
            }
        }

        /// <summary>
        /// This action does nothing for the remaining item types; their empty bodies only satisfy
        /// ISheetItemVisitor.
        /// </summary>
        public void Visit( DateTimeSheetItem item )
        {
        }

        public void Visit( ImageSheetItem item )
        {
        }

        public void Visit( InformationSheetItem item )
        {
        }

        public void Visit( InformationExSheetItem item )
        {
        }

        public void Visit( QCSheetItem item )
        {
        }

        public void Visit( SELRODEX.Kaluza.Model.PageNumberSheetItem item )
        {
        }

        public void Visit( SELRODEX.Kaluza.Model.RadarPlotSheetItem item )
        {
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

        public void Visit( SELRODEX.Kaluza.Model.CytoSettingsSheetItem item )
        {
        }

        public void Visit( SELRODEX.Kaluza.Model.CellCyclePlotSheetItem item )
        {
        }

        #endregion

        /// <summary>
        /// These fields are protected so zoom subclasses can compare them in their own Coalesce.
        /// </summary>
        protected bool _NewInteraction;
        protected HashSet<String> _MeasurementNames = new HashSet<String>();
        private Double? _DisplayOrigin;
        private Double? _DisplayMax;
    }
}
