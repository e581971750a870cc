/*
 * Lists the corner points of a single selected polygon gate as formatted text rows on a radial
 * menu page. Update is the entry point: it records the selection, passes it to the linked-gates
 * component, then rebuilds the point list from scratch. Button clicks inside the page are marked
 * handled so they stay within it.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    using Kaluza.UI.Sheet;
    using Model = SELRODEX.Kaluza.Model;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PolygonGateDataPage.xaml
    /// </summary>
    public partial class PolygonGateDataPage : BaseGateDataRadialPage
    {
        #region Public Methods

        public PolygonGateDataPage()
        {
            this.InitializeComponent();
            // Button clicks bubble up as routed events, so this one handler catches clicks from
            // every button inside the page.
            this.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(this.ButtonClicked)); // handle buttons
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;       // stop button clicks propagating up the visual tree.
        }

        //-----------------------------------------------------------------------------------------------

        public override void Update(SelectionState state)
        {
            this.currentState = state;
            this._LinkedGatesComponent.Update(state);

            // The list is cleared before the early return, so a null or multi-gate selection
            // leaves it empty instead of showing old points.
            this._PointList.Items.Clear();
            if (state == null || state.Gates.Count > 1) { return; }

            Model.Gate gate = state.Gates[0];
            // Only the two polygon gate kinds are accepted; any other gate type throws here.
            if (!(gate is Model.PolygonalGate || gate is Model.RadarPolygonalGate)) { throw new InvalidOperationException(); }

            // ToArray gives a new local array, so the converted points are written there and not
            // back into the gate's Points.
            Model.PointM[] points = gate.Points.ToArray();
            // Only PolygonalGate points go through WorldToDisplay; RadarPolygonalGate points are
            // listed as stored.
            if (this.currentState.Gates[0] is Model.PolygonalGate)
            {
                for (int i = 0; i < points.Length; ++i)
                {
                    points[i] = this.WorldToDisplay(points[i]);
                }
            }

            foreach (Model.PointM point in points)
            {
                // Each point becomes one list row, with X and Y as format arguments 0 and 1,
                // formatted in the current culture.
                this._PointList.Items.Add(String.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_PointFormat, point.X, point.Y));
            }
        }

        #endregion
    }
}
