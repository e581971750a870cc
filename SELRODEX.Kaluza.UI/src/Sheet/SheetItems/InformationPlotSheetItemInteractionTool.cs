/*
 * Handles interaction on information plots: clicks on bottom X-axis labels open the keywords or
 * statistics menu at the mouse, and title hits are marked handled without calling the base gate
 * menu. The static Add methods build and show these menus for any parent element and selection,
 * passing whether the host's worklist entry has children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class InformationPlotSheetItemInteractionTool : PlotInteractionTool
    {
        public InformationPlotSheetItemInteractionTool(PlotSheetItemView view)
            : base(view)
        {
        }

        public static void AddKeywords(object parent, PlacementMode desiredPlacement, SelectionState currentState, bool isMoveable)
        {
            // The menu is placed against parent only when parent is a FrameworkElement; otherwise
            // Display receives null.
            var keywordsMenu = new InformationKeywordsMenu(currentState, isMoveable, currentState.Host.WorklistEntry.Children.Count > 0);
            keywordsMenu.Display(parent as FrameworkElement, desiredPlacement);
        }

        public static void AddStatistics(object parent, PlacementMode desiredPlacement, SelectionState currentState, bool isMoveable)
        {
            var statisticsMenu = new InformationStatisticsMenu(currentState, isMoveable, currentState.Host.WorklistEntry.Children.Count > 0);
            statisticsMenu.Display(parent as FrameworkElement, desiredPlacement);
        }

        public static void AddQCCustomStatistics(object parent, PlacementMode desiredPlacement,
            SelectionState currentState, bool isMoveable)
        {
            var statisticsMenu = new InformationStatisticsMenu(currentState, isMoveable,
                currentState.Host.WorklistEntry.Children.Count > 0);
            // Same menu as AddStatistics, with DisableCombo called before it is shown.
            statisticsMenu.DisableCombo();
            statisticsMenu.Display(parent as FrameworkElement, desiredPlacement);
        }

        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            // Only the labels of the bottom X axis, where the table shows its links, are handled
            // here; any other axis hit keeps the base behaviour.
            if (e.Axis != PlotAxis.X1 || e.Location != HitAxisLocation.Label)
            {
                base.OnPlotAxisHit(e);
                return;
            }

            // Label index 0 opens keywords and 1 opens statistics, each with a new SelectionState
            // built from the host; any other index throws NotSupportedException.
            switch (e.Index)
            {
                case 0:
                    AddKeywords(e.OriginalSource, PlacementMode.MousePoint, new SelectionState(Host), true);
                    break;
                case 1:
                    AddStatistics(e.OriginalSource, PlacementMode.MousePoint, new SelectionState(Host), true);
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            // Marked handled only once a menu has been opened.
            e.Handled = true;
        }

        public override void OnPlotTitleHit(HitTitleRoutedEventArgs e)
        {
            // Suppresses single gate selection.
            e.Handled = true;
        }
    }
}
