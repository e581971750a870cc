/*
 * Changes the logarithmic scale settings (origin, max and decades) of named measurements on the
 * data sets reached by a sheet item or overlay layer selection, as one undoable step. The
 * constructors copy the names into a set and store each setting as a nullable value, where null
 * means that setting is left alone. Execute casts the model to an analysis, then takes one of two
 * paths. For sheet items it converts gates, visits every selected item so the matching Visit
 * overload passes its data sets to UpdateCoefficients, and updates gate ranges. For overlay layers
 * it updates each layer's data set directly.
 */
using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLogTransformOptionsAction : BaseAction, ISheetItemVisitor
    {
        #region Constructors

        /// <summary>
        /// This overload changes only decades; origin and max stay null and are left untouched.
        /// </summary>
        public SetLogTransformOptionsAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double decades, bool newInteraction )
            : base( selection )
        {
            foreach (var name in measurementNames)
            {
                _MeasurementNames.Add( name ); 
            }
            _Decades = decades;
            _NewInteraction = newInteraction;
        }

        /// <summary>
        /// Sets the display range only; the decades already on each measurement are kept.
        /// </summary>
        public SetLogTransformOptionsAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? origin, double? maxvalue, bool newInteraction )
            : base( selection )
        {
            foreach (var name in measurementNames)
            {
                _MeasurementNames.Add( name );
            }

            // A log scale cannot start at zero or below, so such an origin is replaced by the
            // minimum log value; a null origin stays null.
            if (origin <= 0 && origin != null)
            {
                // Example: an origin of 0 or -5 is stored as Constants.MinimumLogValue, while 2.5
                // is kept as is.
                _DisplayOrigin = Constants.MinimumLogValue;
            }
            else
            {
                _DisplayOrigin = origin;
            }
           
            // The max is stored without clamping or any check against the origin.
            _DisplayMax = maxvalue;
            _NewInteraction = newInteraction;
        }

        /// <summary>
        /// Combines the decades and range overloads, with the same origin clamping.
        /// </summary>
        public SetLogTransformOptionsAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double decades, double? origin, double? maxvalue, bool newInteraction )
            : base( selection )
        {
            foreach (var name in measurementNames)
            {
                _MeasurementNames.Add(name);
            }
            _Decades = decades;

            // Clamping here matches the range overload, so both paths store the same origin for
            // the same input.
            if (origin <= 0 && origin != null)
            {
                _DisplayOrigin = Constants.MinimumLogValue;
            }
            else
            {
                _DisplayOrigin = origin;
            }

            _DisplayMax = maxvalue;
            _NewInteraction = newInteraction;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The string is formatted with the current culture, so a decades value of 4.5 prints with
        /// a comma separator in cultures that use one.
        /// </summary>
        public override string Description
        {
            // The description embeds the decades; for range-only actions it is null and formats as
            // empty text.
            get { return String.Format( System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Sheet_SetLogTransformOptionsActionDescription, _Decades ); }
        }

        /// <summary>
        /// At most one of these two casts is non-null; when the selection is neither type, Execute
        /// changes nothing after the model check.
        /// </summary>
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
            // Any model other than an analysis model throws before anything is changed.
            var analysis = model as AnalysisModel;
            if (analysis == null)
            {
                throw new InvalidOperationException();
            }

            // Gate types are converted before the coefficients change and gate ranges are updated
            // after, so gates fit the new scale.
            if (SheetItemSelection != null)
            {
                SheetItemFactory.ConvertGateType( SheetItemSelection.GetProtocol( analysis ), _MeasurementNames );

                // Accept dispatches to the Visit overload for the item's concrete type, which
                // decides which data sets get new coefficients.
                foreach (var item in SheetItemSelection.GetSheetItems( analysis ))
                {
                    item.Accept( this );
                }

                SheetItemFactory.UpdateGateRange( SheetItemSelection.GetProtocol( analysis ), _MeasurementNames );
            }
            else if (OverlayLayerSelection != null)
            {
                // This branch passes the model itself, not the cast analysis, to GetLayers, and
                // skips gate conversion and range updates.
                foreach (var layer in OverlayLayerSelection.GetLayers( model ))
                {
                    UpdateCoefficients( layer.DataSetRef );
                }
            }
        }

        /// <summary>
        /// A null data set reference is ignored, and measurements missing from the protocol are
        /// skipped.
        /// </summary>
        private void UpdateCoefficients( DataSetRef dsRef )
        {
            if (dsRef == null)
            {
                return;
            }

            foreach (var name in _MeasurementNames)
            {
                var measurement = dsRef.Protocol.Measurements[name];
                if (measurement != null)
                {
                    // Only the logarithmic coefficients of the measurement are edited;
                    // coefficients for other scales keep their values.
                    var cfs = measurement.ScaleCoefficients[ Scale.Logarithmic ] as LogarithmicScaleCoefficients;
                    // Each setting applies independently: a decades-only action with 4 sets
                    // Decades to 4 and keeps the existing Min and Max.
                    if (_DisplayOrigin != null)
                    {
                        cfs.Min = _DisplayOrigin.Value;
                    }

                    if (_DisplayMax != null)
                    {
                        cfs.Max = _DisplayMax.Value;
                    }

                    if (_Decades != null)
                    {
                        cfs.Decades = _Decades.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Merges only continuing edits on the same selection with the same set of measurement
        /// names.
        /// </summary>
        public override bool Coalesce( IAction action )
        {
            // An action of any other type fails the cast, so it never merges here.
            var typedAction = action as SetLogTransformOptionsAction;
            // The flag checked is the incoming action's, so a later action that starts a new
            // interaction opens its own undo step. Example: names FL1, FL2 merge with FL2, FL1 but
            // not with FL1 alone, which fails the count check before SetEquals runs.
            return typedAction != null && !typedAction._NewInteraction && Selection.IsSameSelection( typedAction.Selection )
                    && _MeasurementNames.Count == typedAction._MeasurementNames.Count && _MeasurementNames.SetEquals( typedAction._MeasurementNames );
        }

        public void Visit( OverlaySheetItem item )
        {
            foreach( var layer in item.OverlayLayers )
            {
                UpdateCoefficients( layer.DataSetRef );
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

        /// <summary>
        /// Every data set of the correlation item's protocol is updated, not only one.
        /// </summary>
        public void Visit( CorrelationSheetItem item )
        {
            foreach (var dsRef in item.Protocol.DataSetRefs )
            {
                UpdateCoefficients( dsRef );
            }
        }

        /// <summary>
        /// This and the remaining empty overloads satisfy the visitor interface; visiting these
        /// item types changes nothing.
        /// </summary>
        public void Visit( DateTimeSheetItem item )
        {
        }

        public void Visit( ImageSheetItem item )
        {
        }

        public void Visit( QCSheetItem item )
        {
        }

        public void Visit( InformationSheetItem item )
        {
        }

        public void Visit( InformationExSheetItem item )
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
        /// Read only by Coalesce on the later action; true stops that action from merging into an
        /// earlier one.
        /// </summary>
        protected bool _NewInteraction;
        protected HashSet<String> _MeasurementNames = new HashSet<String>();
        /// <summary>
        /// Null in any of these three fields means that setting is left unchanged on each
        /// measurement.
        /// </summary>
        private Double? _DisplayOrigin;
        private Double? _Decades;
        private Double? _DisplayMax;
    }
}
