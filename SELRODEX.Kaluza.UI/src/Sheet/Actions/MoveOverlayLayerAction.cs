namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a change to the order in which overlay layers are drawn within an overlay sheet item.
    /// </summary>
    [Serializable]
    public class MoveOverlayLayerAction : BaseAction
    {
        /// <summary>
        /// Gets the amount by which the layers are moved.
        /// </summary>
        private int _Amount;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveOverlayLayerAction"/> class.
        /// </summary>
        /// <param name="selection">The overlays to move.</param>
        /// <param name="amount">How much the selected layers' displays are sorted.
        /// A value of 1 causes the selected layers to be drawn one layer above their current position.
        /// A value of -1 causes the selected layers to be drawn one layer below their current position.</param>
        public MoveOverlayLayerAction(OverlayLayerSelection selection, int amount)
            : base(selection)
        {
            _Amount = amount;
        }

        /// <summary>
        /// Gets a description of the edit that can be displayed in a user interface.
        /// </summary>
        /// <value>A description of the edit that can be displayed in a user interface.</value>
        public override string Description
        {
            get { return Resources.Sheet_MoveOverlayLayerActionDescription; }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        public OverlayLayerSelection Selection
        {
            get
            {
                return (OverlayLayerSelection)base.Selection;
            }
        }

        /// <summary>
        /// Performs the specified action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            OverlaySheetItem overlay = Selection.GetOverlay(model);

            // Positive moves handle the highest positions first and negative moves the lowest
            // first, so each earlier Move does not shift the indices still to be processed.
            List<int> originalPositions = Selection.ToList();
            originalPositions.Sort();
            if (this._Amount > 0)
            {
                originalPositions.Reverse();
            }

            int overlayCount = overlay.OverlayLayers.Count;
            // limitPosition starts one past the end (or at -1) and after each move becomes the
            // slot just taken, so selected layers pile up against the edge in their original order
            // without overtaking one another. With 5 layers, positions {3,4} and amount 1: 4 goes
            // to min(5,4)=4, then 3 goes to min(4,3)=3.
            int limitPosition = _Amount > 0 ? overlayCount : -1;
            for (int i = 0; i < originalPositions.Count; i++)
            {
                limitPosition = _Amount > 0 ?
                    Math.Min(originalPositions[i] + _Amount, limitPosition - 1) :
                    Math.Max(originalPositions[i] + _Amount, limitPosition + 1);
                overlay.OverlayLayers.Move(originalPositions[i], limitPosition);
            }
        }
    }
}
