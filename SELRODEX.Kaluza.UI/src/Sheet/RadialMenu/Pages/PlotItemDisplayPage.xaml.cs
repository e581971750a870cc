/*
 * Passes each selection on to its custom-title and axis-options blocks, with false as the axis
 * block's second argument.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for PlotItemDisplayPage.xaml
    /// </summary>
    public partial class PlotItemDisplayPage
    {
        public PlotItemDisplayPage()
        {
            InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            _CustomTitleBlock.Update(state);
            _AxisOptionsBlock.Update(state, false);
        }
    }
}
