/*
 * A linear zoom inherits Execute unchanged from the linear transform action. It only replaces the
 * description and widens Coalesce.
 */
using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLinearZoomAction : SetLinearTransformOptionsAction
    {
        #region Overriden Properties

        public override string Description
        {
            get { return Properties.Resources.ZoomInPlotActionDescription; }
        }

        #endregion

        #region Constructors

        public SetLinearZoomAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? displayOrigin, double? displayMax, bool newInteraction )
            : base( selection, measurementNames, displayOrigin, displayMax, newInteraction )
        {
        }

        #endregion

        #region Overriden Methods

        public override bool Coalesce( IAction action )
        {
            // Any rectangular zoom-marker modification is accepted outright. Its selection, names
            // and interaction flag are not checked.
            BaseAction typedAction = action as ModifyRectZoomInMarkerAction;
            if (typedAction != null)
            {
                return true;
            }

             // Linear zoom-marker modifications are accepted on the same unconditional terms as
             // rectangular ones.
             typedAction = action as ModifyLinearZoomInMarkerAction;
            if( typedAction != null )
            {
                return true;
            }

            var typedActionSetLinearZoomAction = action as SetLinearZoomAction;
            // Otherwise this applies the base rule but requires a SetLinearZoomAction, so a plain
            // linear transform change never merges into a zoom. For example, a zoom on {FL1}
            // followed by a zoom on {FL1} with _NewInteraction false merges, while one on {FL1,
            // FL2} does not.
            return typedActionSetLinearZoomAction != null && !typedActionSetLinearZoomAction._NewInteraction && Selection.IsSameSelection( typedActionSetLinearZoomAction.Selection ) && _MeasurementNames.Count == typedActionSetLinearZoomAction._MeasurementNames.Count && _MeasurementNames.SetEquals( typedActionSetLinearZoomAction._MeasurementNames );
        }

        #endregion
    }
}
