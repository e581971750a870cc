using System.Windows;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for PlotResolutionDisplayPage.xaml
    /// </summary>
    public partial class PlotResolutionDisplayPage
    {
        public PlotResolutionDisplayPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates the child blocks first, even when the state is null. Then it merges the image
        /// size over all selected items.
        /// </summary>
        public override void Update(SelectionState state)
        {
            CurrentState = state;
            MaximizeBlock.Update(state);
            CustomTitleBlock.Update(state);
            AxesOptionsBlock.Update(state, false);

            if (CurrentState == null)
            {
                return;
            }

            MergeSelectedImageSizeVisitor visitor = new MergeSelectedImageSizeVisitor();
            foreach (var sheetItem in CurrentState.SheetItems)
            {
                // Any item that is not a radar or scatter plot makes the merged size null.
                sheetItem.Item.Accept(visitor);
            }

            try
            {
                Updating = true;
                // No single size is merged when there are no items or a non-plot item is selected,
                // such as an overlay of an older protocol, which adds no selection flag; the slider
                // then keeps its value.
                if (visitor.SelectedImageSize.HasValue)
                    ResolutionSlider.PlotResolution = visitor.SelectedImageSize.Value;
            }
            finally
            {
                Updating = false;
            }
        }

        private void PlotResolutionChanged(object sender, PlotResolutionChangedEventArgs e)
        {
            // The guard keeps the programmatic set in Update from being echoed back to the model
            // as a user change.
            if (CurrentState == null || Updating)
            {
                return;
            }

            CurrentState.Host.Model.Execute(new SetPlotResolutionAction(
                CurrentState.SheetItemSelection, e.NewResolution));
        }

        private SelectionState CurrentState;
        private bool Updating;
    }
}
