using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Delete overlay layer action
    /// </summary>
    [Serializable]
    public class DeleteOverlayLayerAction : BaseAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteOverlayLayerAction"/> class.
        /// </summary>
        /// <param name="selection">The selection</param>
        public DeleteOverlayLayerAction(OverlayLayerSelection selection)
            : base(selection)
        {
        }

        /// <inheritdoc />
        public override string Description
        {
            get { return Properties.Resources.Sheet_DeleteOverlayLayerActionDescription; }
        }

        /// <summary>
        /// Gets the overlay layer selection
        /// </summary>
        public OverlayLayerSelection Selection
        {
            get { return (OverlayLayerSelection)base.Selection; }
        }

        /// <inheritdoc />
        protected override void Execute(IModel model)
        {
            foreach (OverlayLayer layer in this.Selection.GetLayers(model))
            {
                OverlayLayerCollection layerCollection = layer.Owner;
                // The layer is located by reference in its owner collection and removed by that
                // index. Index and removal are read from the same owner.
                int i = layerCollection.FirstIndex(a => a == layer);
                layer.Owner.RemoveAt(i);
            }
        }
    }
}
