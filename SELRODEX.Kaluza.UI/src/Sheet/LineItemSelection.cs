using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Represents a selection that contains LineItems
    /// </summary>
    [Serializable]
    public class LineItemSelection : BaseSelection, IProtocolSelection
    {
        /// <summary>
        /// Lines are stored as indexes into their owner plus a node ID and worklist index rather
        /// than as objects, so the serializable selection can be resolved again against a model
        /// later.
        /// </summary>
        private List<int> _LineIndexes;
        private int _NodeIdentifier;
 
        public int WorklistIndex { get; private set; }

        /// <summary>
        /// Initializes an instance of the LineItemSelection class
        /// </summary>
        /// <param name="worklistIndex">The worklist index of the owners protocol</param>
        /// <param name="node">The SheetItemNode owner</param>
        /// <param name="presenter">The IPresenter to use for selection</param>
        /// <param name="lineItems">The LineItems in this selection.</param>
        private LineItemSelection(int worklistIndex, SheetItemNode node, IPresenter presenter, IList<LineItem> lineItems) : base(presenter)
        {
            // Each index is the line's position in its own owner at creation time; if lines are
            // inserted or removed afterwards the stored indexes point at different lines.
            this._LineIndexes = lineItems.ConvertAll(a => a.Owner.IndexOf(a));

            this._NodeIdentifier = node.ID;
            this.WorklistIndex = worklistIndex;
        }

        /// <summary>
        /// Creates a LineItemSelection with the specified LineItem
        /// </summary>
        /// <param name="lineItem">The LineItem in this selection</param>
        /// <param name="presenter">The presenter that will use this selection</param>
        /// <returns></returns>
        public static LineItemSelection CreateLineItemSelection(LineItem lineItem, IPresenter presenter)
        {
            if (lineItem == null)
            {
                throw new ArgumentNullException("LineItem");
            }

            return CreateLineItemSelection(new List<LineItem>() { lineItem }, presenter);
        }

        /// <summary>
        /// Creates a LineItemSelection with the specified LineItems
        /// </summary>
        /// <param name="lineItems">the LineItems in this selection</param>
        /// <param name="presenter">Thepresenter that will use this selection</param>
        /// <returns>The LineItem selection</returns>
        public static LineItemSelection CreateLineItemSelection(IList<LineItem> lineItems, IPresenter presenter)
        {
            if (lineItems == null)
            {
                throw new ArgumentNullException("LineItems");
            }

            if (lineItems.Count == 0)
            {
                throw new InvalidOperationException(Resources.Sheet_Exception_EmptySelection);
            }

            SheetItem item = (SheetItem)lineItems[0].Owner.Owner;

            if (!lineItems.All(a => (SheetItem)a.Owner.Owner == item)) 
            {
                throw new InvalidOperationException(Resources.Sheet_Exception_InvalidSelection);
            }

            // The worklist index locates the protocol again in GetLines; a protocol not in the
            // worklist gives an index that will not resolve.
            int worklistIndex = item.Protocol.Analysis.Worklist.IndexOf(item.Protocol.Owner);
            return new LineItemSelection(worklistIndex, item.Owner, presenter, lineItems);
        }

        /// <summary>
        /// Gets teh number of lineItems in this selection
        /// </summary>
        public int Count
        {
            get { return this._LineIndexes.Count; }
        }

        /// <summary>
        /// gets a list of lines contained in the selection
        /// </summary>
        /// <param name="model">The model where the line items reside</param>
        /// <returns>the lines contained in the selction</returns>
        public IList<LineItem> GetLines(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            AnalysisModel analysis = model as AnalysisModel;

            if (analysis == null)
            {
                throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);
            }

            // Resolves through worklist, protocol sheets and node ID; a lookup that finds no node
            // leaves the item null for the check below.
            IDefinesLines item = analysis.Worklist[this.WorklistIndex].Protocol.Sheets.FindNode(this._NodeIdentifier)?.Item as IDefinesLines;

            if (item == null)
            {
                throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);
            }

            // Indexes are resolved in stored order, so the returned list matches the order the
            // lines were given at creation.
            return this._LineIndexes.ConvertAll(a => item.Lines[a]);
        }

        public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            AnalysisModel analysis = model as AnalysisModel;

            if (analysis == null)
            {
                throw new InvalidOperationException("invalid model");
            }

            return new List<Protocol>() { analysis.Worklist[this.WorklistIndex].Protocol };
        }

        /// <summary>
        /// Highlights the current selection
        /// </summary>
        public override void Highlight()
        {
        }

        /// <summary>
        /// Returns a value indicating whether the specified selection is the same selection
        /// </summary>
        /// <param name="otherSelection">The selection to check</param>
        /// <returns>A value indicating whether the specified selection is the same selection</returns>
        public override bool IsSameSelection(ISelection otherSelection)
        {
            LineItemSelection other = otherSelection as LineItemSelection;
            if (other == null)
            {
                return false;
            }

            if (this.WorklistIndex != other.WorklistIndex || this._NodeIdentifier != other._NodeIdentifier || this._LineIndexes.Count != other._LineIndexes.Count)
            {
                return false;
            }

            for (int i = 0; i < this._LineIndexes.Count; i++)
            {
                if (this._LineIndexes[i] != other._LineIndexes[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
