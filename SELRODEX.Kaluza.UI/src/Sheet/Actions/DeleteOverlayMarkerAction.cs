/*
 * Deletes the overlay markers named by the stored selection. The base action keeps the selection,
 * the Selection property casts it back, and Execute resolves it against the model it is given and
 * removes each marker it finds.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System;

    [Serializable]
    public class DeleteOverlayMarkerAction : BaseAction
    {
        public DeleteOverlayMarkerAction(OverlayMarkerSelection selection)
            : base(selection)
        {
        }

        public override string Description
        {
            get
            {
                return Resources.Sheet_DeleteMarkerActionDescription;
            }
        }

        public OverlayMarkerSelection Selection
        {
            get
            {
                return (OverlayMarkerSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            foreach (OverlayMarker marker in Selection.GetMarkers(model))
            {
                // Markers are removed from their owner by name, unlike zoom-in markers, which are
                // removed by object.
                marker.Owner.Remove(marker.Name);
            }
        }
    }
}
