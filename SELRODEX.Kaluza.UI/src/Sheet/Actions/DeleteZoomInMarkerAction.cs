/*
 * Deletes the zoom-in markers named by a zoom marker selection. Execute resolves the markers from
 * the model and removes each one directly from its owner.
 */
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Properties;

    [Serializable]
    internal class DeleteZoomInMarkerAction : BaseAction
    {
        public DeleteZoomInMarkerAction(ZoomMarkerSelection selection) : base(selection)
        {
        }

        public override string Description
        {
            get
            {
                return Resources.Sheet_DeleteMarkerActionDescription;
            }
        }

        public ZoomMarkerSelection Selection
        {
            get
            {
                return (ZoomMarkerSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            foreach (ZoomInMarker marker in Selection.GetMarkers(model))
            {
                // Removal is by the marker object itself, so the owner must hold this same
                // instance.
                marker.Owner.Remove(marker);
            }
        }
    }
}
