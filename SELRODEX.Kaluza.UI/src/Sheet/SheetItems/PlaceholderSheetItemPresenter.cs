/*
 * Presents a placeholder sheet item that carries a data set index, shows a
 * PlaceholderSheetItemView and offers no selection adorner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class PlaceholderSheetItemPresenter : BaseSheetItemPresenter
    {
        public int DataSetIndex { get; set; }

        public PlaceholderSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
            // Without a node, DataSetIndex keeps its default of 0.
            if(node != null)
                DataSetIndex = node.Item.GetDataSetIndex();
        }

        /// <summary>
        /// Takes the index as given instead of reading it from the node.
        /// </summary>
        public PlaceholderSheetItemPresenter(ISheetItemHost host, SheetItemNode node, int dsIndex)
            : base(host, node)
        {
            DataSetIndex = dsIndex;
        }

        protected internal override BaseSheetItemView CreateView()
        {
            return new PlaceholderSheetItemView();
        }

        public override Adorner CreateSelectionAdorner(BaseSheetItemView itemView)
        {
            // Returns null instead of an adorner.
            return null;
        }
    }
}
