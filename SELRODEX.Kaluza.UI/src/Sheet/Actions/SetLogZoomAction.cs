/*
 * A log-scale zoom built on SetLogTransformOptionsAction, which receives origin and maxvalue
 * unchanged. This class adds only the zoom description and its own merge rule, leaving execution
 * to the base.
 */
using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLogZoomAction : SetLogTransformOptionsAction
    {
        #region Overriden Properties

        public override string Description
        {
            get { return Properties.Resources.ZoomInPlotActionDescription; }
        }

        #endregion

        #region Constructors

        public SetLogZoomAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? origin, double? maxvalue, bool newInteraction )
            : base( selection, measurementNames, origin, maxvalue, newInteraction )
        {
        }

        #endregion

        #region Overriden Methods

        public override bool Coalesce( IAction action )
        {
            // Zoom-marker modifications merge unconditionally, whether rectangular or linear. The
            // linear-marker type is accepted here even though this zoom is logarithmic.
            BaseAction typedAction = action as ModifyRectZoomInMarkerAction;
            if (typedAction != null)
            {
                return true;
            }

            typedAction = action as ModifyLinearZoomInMarkerAction;
            if( typedAction != null )
            {
                return true;
            }

            var typedActionSetLogZoomAction = action as SetLogZoomAction;
            // Any other action merges only if it is a log zoom on the same selection, names an
            // identical measurement set, and has a false interaction flag. The name set and flag
            // used here are inherited from the base.
            return typedActionSetLogZoomAction != null && !typedActionSetLogZoomAction._NewInteraction && Selection.IsSameSelection( typedActionSetLogZoomAction.Selection ) && _MeasurementNames.Count == typedActionSetLogZoomAction._MeasurementNames.Count && _MeasurementNames.SetEquals( typedActionSetLogZoomAction._MeasurementNames );
        }

        #endregion
    }
}
