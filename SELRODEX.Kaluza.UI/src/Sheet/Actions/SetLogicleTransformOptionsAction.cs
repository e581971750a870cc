/*
 * Changes the logicle scale settings (min, max, width and decades) of named measurements on the
 * data sets reached by a sheet item or overlay layer selection, as one undoable step. Each setting
 * is nullable, and null leaves it unchanged. Execute converts gates, visits each selected item so
 * its Visit overload passes data sets to UpdateCoefficients, then updates gate ranges; overlay
 * layers are updated directly. UpdateCoefficients also recomputes min when only the width changes,
 * and rolls that back if it would leave no range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLogicleTransformOptionsAction : BaseAction, ISheetItemVisitor
    {
        #region Constructors

        /// <summary>
        /// Parameters arrive as min, max, decades, width; a null one leaves that coefficient as it
        /// is.
        /// </summary>
        public SetLogicleTransformOptionsAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? min, double? max, double? decades, double? width, bool newInteraction )
            : base( selection )
        {
            foreach (var name in measurementNames)
            {
                _MeasurementNames.Add( name );
            }

            _Min = min;
            _Max = max;
            _Width = width;
            _Decades = decades;
            _NewInteraction = newInteraction;
        }

        /// <summary>
        /// This overload leaves min and max null, so only decades and width can change.
        /// </summary>
        public SetLogicleTransformOptionsAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? decades, double? width, bool newInteraction )
            : base( selection )
        {
            // Names go into a set, so duplicates collapse and Coalesce can compare them as sets.
            foreach (var name in measurementNames)
            {
                _MeasurementNames.Add( name ); 
            }

            _Decades = decades;
            _Width = width;
            _NewInteraction = newInteraction;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the log action, this description embeds no setting values.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.Sheet_SetLogicleTransformOptionsActionDescription; }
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
            var analysis = model as AnalysisModel;
            // Any model other than an analysis model throws before anything changes.
            if (analysis == null)
            {
                throw new InvalidOperationException();
            }

            if (SheetItemSelection != null)
            {
                // Gate types are converted before the coefficients change, so gates are reworked
                // against the new scale.
                SheetItemFactory.ConvertGateType( SheetItemSelection.GetProtocol( analysis ), _MeasurementNames );
                

                foreach (var item in SheetItemSelection.GetSheetItems( analysis ))
                {
                    // Accept picks the Visit overload for the item's concrete type.
                    item.Accept( this );
                }

                // The gate range update uses the protocol of the first selected item, so an empty
                // item selection throws here.
                SheetItemFactory.UpdateGateRange( SheetItemSelection.GetSheetItems( analysis ).First().Protocol, _MeasurementNames );
            }
            else if (OverlayLayerSelection != null)
            {
                // Overlay layer selections skip gate conversion and the range update; only layer
                // coefficients change.
                foreach (var layer in OverlayLayerSelection.GetLayers( model ))
                {
                    UpdateCoefficients( layer.DataSetRef );
                }
            }
        }

        /// <summary>
        /// Merges only continuing edits on the same selection with the same set of measurement
        /// names.
        /// </summary>
        public override bool Coalesce( IAction action )
        {
            var typedAction = action as SetLogicleTransformOptionsAction;
            // Merges a later action only when that action is not a new interaction, targets the
            // same selection and names the same set in any order; any other action type fails the
            // cast.
            return typedAction != null && !typedAction._NewInteraction && Selection.IsSameSelection( typedAction.Selection )
                    && _MeasurementNames.Count == typedAction._MeasurementNames.Count && _MeasurementNames.SetEquals( typedAction._MeasurementNames );
        }

        /// <summary>
        /// Applies each non-null setting to every named measurement, tracking whether min moved
        /// past a rounding step and whether width changed; a width change without such a min shift
        /// then triggers a min recompute.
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
                // The flags are reset for each measurement so one measurement's change does not
                // steer another's.
                var isScaleShift = false;
                var isScaleContraction = false;
                if (measurement != null)
                {
                    // Only the logicle coefficients are edited; other scales' coefficients keep
                    // their values.
                    var cfs = measurement.ScaleCoefficients[ Scale.Logicle ] as LogicleScaleCoefficients;
                    // The width before any change is kept so it can be restored below if the
                    // recomputed min is unusable.
                    var originalWidth = cfs.Width;
                    if (_Min != null)
                    {
                        // Min counts as shifted only when its rounded value changes; 10.2 to 10.4
                        // is not a shift, 10.4 to 10.6 is.
                        if(Math.Round( cfs.Min ) != Math.Round( _Min.Value ))
                        {
                            isScaleShift = true;
                        }

                        cfs.Min = _Min.Value;
                    }

                    if (_Max != null)
                    {
                        // Max is set before the recompute, so the check against Min below uses the
                        // new max.
                        cfs.Max = _Max.Value;
                    }

                    if (_Width != null)
                    {
                        // The comparison uses the requested value before clamping: with a current
                        // width of 0.01, a request of 0 counts as a change though the stored width
                        // stays 0.01.
                        if( _Width.Value != cfs.Width)
                        {
                            isScaleContraction = true;
                        }

                        // Width is clamped to at least 0.01; a requested 0 becomes 0.01.
                        cfs.Width = Math.Max(0.01, _Width.Value); //to avoid 0 scale change
                    }
                    // Decades are applied before the recompute so InverseLogicle sees them.
                    if (_Decades != null)
                    {
                        cfs.Decades = _Decades.Value;
                    }

                    // When only width changed, min is recomputed as the value that maps to display
                    // 0 for the new width and decades.
                    if(isScaleContraction && !isScaleShift)
                    {
                        // Holds Min as it is now, which may already be a new min within the same
                        // rounded value, such as 10.4 replacing 10.2.
                        var originalMedian = cfs.Min;
                        // The measurement's range is passed along with the width already clamped
                        // above.
                        cfs.Min = KaluzaMath.InverseLogicle( 0d, measurement.Range, cfs.Width, cfs.Decades );
                        // If the recomputed min reaches max, both min and the width are restored,
                        // leaving a usable range.
                        if (cfs.Min >= cfs.Max)
                        {
                            // Example: if the recomputed Min is 500 and Max is 400, Min and Width
                            // return to their prior values while Max and Decades keep the new
                            // ones.
                            cfs.Min = originalMedian;
                            cfs.Width = originalWidth;
                        }
                    }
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
        /// Every data set of the correlation item's protocol is updated, not only one.
        /// </summary>
        public void Visit( CorrelationSheetItem item )
        {
            foreach( var dsRef in item.Protocol.DataSetRefs )
            {
                UpdateCoefficients( dsRef );
            }
        }

        /// <summary>
        /// This and the remaining empty overloads satisfy the visitor interface; these item types
        /// are left unchanged.
        /// </summary>
        public void Visit( DateTimeSheetItem item )
        {
        }

        public void Visit( QCSheetItem item )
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
        /// Read by Coalesce on the later action; true keeps that action from merging into an
        /// earlier one.
        /// </summary>
        protected bool _NewInteraction;
        protected HashSet<String> _MeasurementNames = new HashSet<String>();
        /// <summary>
        /// Null in any of these four fields leaves that setting unchanged on each measurement.
        /// </summary>
        private Double? _Min;
        private Double? _Max;
        private Double? _Width;
        private Double? _Decades;
    }
    
}
