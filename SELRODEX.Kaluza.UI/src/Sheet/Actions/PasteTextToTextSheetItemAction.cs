namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Properties;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This action adds a new text sheet item that contains text copied from the clipboard.
    /// </summary>
    [Serializable]
    public class PasteTextToTextSheetItemAction : BaseAction
    {
        private string _PasteText;

        /// <summary>
        /// Gets a description of the edit that can be displayed in a user interface.
        /// </summary>
        /// <value>A description of the edit that can be displayed in a user interface.</value>
        public override string Description
        {
            get { return Resources.Sheet_PasteTextAsTextPlotActionDescription; }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        public SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PasteTextToTextSheetItemAction"/> class.
        /// </summary>
        /// <param name="selection">The sheet to add the item to.</param>
        /// <param name="pasteText">The text to paste into the new item.</param>
        public PasteTextToTextSheetItemAction(SheetSelection selection, string pasteText)
            : base(selection)
        {
            _PasteText = pasteText;
        }

        /// <summary>
        /// Performs the specified action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            Sheet sheet = this.Selection.GetSheet(model);

            TextSheetItem textItem = new TextSheetItem();
            string pasteText = _PasteText;
            // Text longer than the item allows is cut to MaximumTextLength characters; a null text
            // would throw on Length.
            if (pasteText.Length > TextSheetItem.MaximumTextLength)
            {
                pasteText = pasteText.Substring(0, TextSheetItem.MaximumTextLength);
            }
            textItem.Text = pasteText;
            // The item is appended first so that it has a node, which the shared preparation step
            // then works on.
            SheetItemNode node = sheet.Append(textItem);

            List<SheetItemNode> results = new List<SheetItemNode>();
            results.Add(node);
            AddNewSheetItemAction.PrepareSheetItems(sheet, results, null, false, model);
            // The preparation step may take nodes out of the list, so selection changes only if a
            // node remains.
            if (results.Count > 0)
            {
                sheet.ReplaceSheetItemSelection(results[0], null);
            }
        }
    }
}
