namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Properties;
    using System;
    using System.Globalization;

    /// <summary>
    /// Represents a change to the order in which sheets are drawn within a worklist entry's protocol.
    /// </summary>
    [Serializable]
    public class MoveSheetAction : BaseAction
    {
        /// <summary>
        /// The new position of the sheet.
        /// </summary>
        private int _NewPosition;

        /// <summary>
        /// The old position of the sheet.
        /// </summary>
        private int _OldPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveSheetAction"/> class.
        /// </summary>
        /// <param name="selection">The sheet to move.</param>
        public MoveSheetAction(WorklistModelSelection selection, int oldPosition, int newPosition)
            : base(selection)
        {
            this._NewPosition = newPosition;
            this._OldPosition = oldPosition;
        }

        /// <summary>
        /// Gets a description of the edit that can be displayed in a user interface.
        /// </summary>
        /// <value>A description of the edit that can be displayed in a user interface.</value>
        public override string Description
        {
            get { return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_MoveSheetActionDescription); }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public WorklistModelSelection Selection
        {
            get
            {
                return (WorklistModelSelection)base.Selection;
            }
        }

        /// <summary>
        /// Performs the specified action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            WorklistEntry entry = this.Selection.Entry;
            int newIndex = _NewPosition;
            // newPosition is an insertion point counted before the sheet is removed, so a move
            // towards the end is reduced by one. From 1 to insertion point 4, the sheet lands at
            // index 3.
            if (newIndex > _OldPosition)
            {
                newIndex--;
            }
            // The sheet is looked up by its old index, and that must be done before the Move
            // shifts the list.
            entry.Protocol.Sheets.Move(newIndex, entry.Protocol.Sheets[_OldPosition]);
        }
    }
}
