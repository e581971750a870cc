/*
 * A logicle-scale zoom over SetLogicleTransformOptionsAction. The constructor forwards min, max,
 * decades and width to the base; only the description and the merge rule differ here.
 */
using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;


namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetLogicleZoomAction : SetLogicleTransformOptionsAction
    {
        #region Overriden Properties

        public override string Description
        {
            get { return Properties.Resources.ZoomInPlotActionDescription; }
        }

        #endregion

        #region Constructors

        public SetLogicleZoomAction( IDisplaysGatedEventsSelection selection, IEnumerable<string> measurementNames, double? min, double? max, double? decades, double? width, bool newInteraction )
            : base( selection, measurementNames, min, max, decades, width, newInteraction )
        {
        }

        #endregion

        #region Overriden Methods

        public override bool Coalesce( IAction action )
        {
            // A zoom-marker modification of either kind merges regardless of selection or
            // measurements. Because this check runs first, marker actions never reach the
            // selection comparison below.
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

            var typedActionSetLogicleZoomAction = action as SetLogicleZoomAction;
            // Another logicle zoom merges when it continues the interaction, targets the same
            // selection and names the same measurements. Min, max, decades and width are not
            // compared, so differing values alone never block a merge.
            return typedActionSetLogicleZoomAction != null && !typedActionSetLogicleZoomAction._NewInteraction && Selection.IsSameSelection( typedActionSetLogicleZoomAction.Selection ) && _MeasurementNames.Count == typedActionSetLogicleZoomAction._MeasurementNames.Count && _MeasurementNames.SetEquals( typedActionSetLogicleZoomAction._MeasurementNames );
        }

        #endregion
    }
}
