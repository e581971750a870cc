using System.Globalization;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// radial menu page for line item data
    /// </summary>
    public partial class LineItemDataPage : BaseGateDataRadialPage
    {
        /// <summary>
        /// initializes a new instance of the
        /// LineItemDataPage class
        /// </summary>
        public LineItemDataPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// methods that tell the radial menu that the currently selected
        /// objects have changed
        /// </summary>
        /// <param name="state">the selection state from the radial menu</param>
        public override void Update(SelectionState state)
        {
            this.currentState = state;
            this._PointList.Items.Clear();
            // The list is cleared before the check, so a selection that is not exactly one line
            // leaves the list empty.
            if (state == null || state.Lines.Count != 1)
            {
                return;
            }
            LineItem item = state.Lines[0];
            // The end points are listed as stored, without WorldToDisplay conversion.
            var points = new[]
                {
                    new PointM(item.X0, item.Y0),
                    new PointM(item.X1, item.Y1),
                };
            foreach (PointM pt in points)
            {
                this._PointList.Items.Add(string.Format(CultureInfo.CurrentCulture,
                                                        SELRODEX.Kaluza.UI.Properties.Resources.Sheet_PointFormat,
                                                        pt.X,
                                                        pt.Y));
            }
        }
    }
}
