/*
 * Radial menu page whose toggle shows and sets whether the selected sheet items use black
 * backgrounds. Update stores the selection and sets the toggle from the items' shared value, and a
 * click sends that value for the stored selection through the host model.
 */
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	public partial class BackgroundColorComponent : BaseColorRadialPage
	{
        private SelectionState _CurrentState;

        public BackgroundColorComponent()
		{
			InitializeComponent();
		}

        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            if (_CurrentState == null)
                return;

            _UseBlackBackgrounds.IsChecked = DetermineBlackBackgroundState(_CurrentState);
        }

        private void UseBlackBackgroundsClick(object sender, RoutedEventArgs e)
        {
            // Before any Update, or after Update with null, clicks do nothing.
            if (_CurrentState == null)
                return;
            _CurrentState.Host.Model.Execute(new SetIsUsingBlackBackgroundAction(_CurrentState.SheetItemSelection, _UseBlackBackgrounds.IsChecked.Value));
        }

        /// <summary>
        /// Gives the value shared by all items that report one, ignoring null reports: [true, null,
        /// true] gives true, while [true, false] or no reports at all give null.
        /// </summary>
        private static bool? DetermineBlackBackgroundState(SelectionState state)
        {
            var allStates = state.SheetItems.ConvertAll(a => GetIsUsingBlackBackground(a.Item));
            var i = allStates.FirstIndex(a => a.HasValue);

            if (i == -1)
                return null;

            var loc = allStates[i].Value;
            foreach (var s in allStates)
                if (s.HasValue && s.Value != loc)
                    return null;
            return loc;
        }

        private static bool? GetIsUsingBlackBackground(SheetItem item)
        {
            var ps = item as PlotSheetItem;
            if (ps != null)
                return ps.IsHighContrast;

            var os = item as OverlaySheetItem;
            if(os != null)
                return os.IsHighContrast;

            var cs = item as CorrelationSheetItem;
            if(cs != null)
                return cs.IsHighContrast;

            // Other item types report no value, so they never make the result mixed.
            return null;
        }
	}
}
