/*
 * Gives a QC plot sheet item its axis-click behaviour. A click on the Y1 axis opens a context menu
 * for choosing the index the plot evaluates, and a click on the X2 axis opens the Levey-Jennings
 * configuration display below the axis label. The menu is rebuilt on each Y1 click from two fixed
 * index lists plus the custom indices of the first worklist entry's protocol, then checked against
 * the presenter's current index. Each item's Tag carries its index, and one click handler turns
 * that into an UpdateLJPlotIndexAction on the analysis model, asking for confirmation first when
 * locked data exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Common.Utilities;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class QCSheetItemInteractionTool : PlotTrackingTool
    {
        #region Constructors

        /// <summary>
        /// Builds the menu once so it exists before the first axis hit; it depends on Model already
        /// being available from the base constructor.
        /// </summary>
        public QCSheetItemInteractionTool(PlotSheetItemView view)
            : base(view)
        {
            StatisticsMenu = new EnhancedContextMenu();
            StatisticsMenu.IsMovable = false;
            StatisticsMenu.ShowAdditionalContent = false;

            LoadStatisticsMenu();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Appends items in a fixed order: hardware indices, a separator, statistics indices, then
        /// the protocol's custom indices if there are any, and finally a separator and the settings
        /// item. Nothing is removed here, so a caller that reloads must clear the menu first.
        /// </summary>
        private void LoadStatisticsMenu()
        {
            foreach (HardwareQCIndex item in OrderedHardwareMenuContents)
            {
                var menuItem = new MenuItem();
                menuItem.Header = item.Description();
                menuItem.Tag = item;
                menuItem.Click += QCStatisticMenuItemClicked;

                StatisticsMenu.Items.Add(menuItem);
            }

            Separator separator = new Separator();
            StatisticsMenu.Items.Add(separator);
            foreach (StatisticsQCIndex item in OrderedStatMenuContents)
            {
                var menuItem = new MenuItem();
                menuItem.Header = item.Description();
                menuItem.Tag = item;
                menuItem.Click += QCStatisticMenuItemClicked;

                StatisticsMenu.Items.Add(menuItem);
            }


            // Only the first worklist entry's protocol supplies custom indices; the Count check
            // keeps an empty worklist from failing on index 0.
            if (Model.Worklist.Count > 0 && Model.Worklist[0].Protocol.CustomQCList.Count > 0)
            {
                Separator separator2 = new Separator();
                StatisticsMenu.Items.Add(separator2);
                foreach (CustomQCIndex item in Model.Worklist[0].Protocol.CustomQCList)
                {
                    var menuItem = new MenuItem();
                    menuItem.Header = item.Name;
                    menuItem.Tag = item;
                    menuItem.Click += QCStatisticMenuItemClicked;

                    StatisticsMenu.Items.Add(menuItem);
                }
            }


            Separator separator3 = new Separator();
            StatisticsMenu.Items.Add(separator3);

            // The settings item has no Tag, which is how the click handler tells it apart from the
            // index items.
            var customMenuItem = new MenuItem();
            customMenuItem.Header = QCReportResources.Custom_index_Settings;
            customMenuItem.Click += QCStatisticMenuItemClicked;
            StatisticsMenu.Items.Add(customMenuItem);

        }



        /// <summary>
        /// Shared by every menu item; the Tag of the clicked item decides which index, if any, is
        /// applied to the current worklist entry and sheet.
        /// </summary>
        private void QCStatisticMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var clickedItem = e.Source as MenuItem;

            var host = View.Presenter.Host;
            var sheetItemSelection = new SheetItemSelection(host.WorklistEntryIndex, host.Sheet);

            var analysisModel = (AnalysisModel)View.Model;

            // Compares the clicked Tag with the selection's current index, so the later steps act
            // only when the choice differs.
            var index = QCUtilities.IsQCIndexChanged(analysisModel, sheetItemSelection, clickedItem.Tag);
            // Confirmation is asked only for a real change while a locked data set exists;
            // cancelling leaves the index as it is.
            if (index == IndexChange.Changed && QCUtilities.ExistedLockedDataSet(analysisModel))
            {
                //Do not change index when cancel is clicked, otherwise change the index.
                bool isConfirmed = QCUtilities.ShowQCLJChangeHintMessageBox(Resources.QC_ChangeIndex_Hint);

                if (!isConfirmed)
                {
                    return;
                }
            }
            if (index == IndexChange.NotChanged)
            {
                return;
            }

            // The runtime type of the Tag picks the UpdateLJPlotIndexAction overload, and each
            // branch returns, so at most one action runs per click.
            if (clickedItem.Tag is StatisticsQCIndex)
            {
                analysisModel.Execute(new UpdateLJPlotIndexAction(sheetItemSelection, (StatisticsQCIndex)clickedItem.Tag));
                return;
            }
            if (clickedItem.Tag is HardwareQCIndex)
            {
                analysisModel.Execute(new UpdateLJPlotIndexAction(sheetItemSelection, (HardwareQCIndex)clickedItem.Tag));
                return;
            }
            if (clickedItem.Tag is CustomQCIndex)
            {
                analysisModel.Execute(new UpdateLJPlotIndexAction(sheetItemSelection, (CustomQCIndex)clickedItem.Tag));
                return;
            }

            // Reached by an item whose Tag is none of the three index types, i.e. the settings
            // item; the page opens modally.
            var radialMenu = new QcCustomIndexPage(new SelectionState(host));
            radialMenu.ShowDialog();
        }


        /// <summary>
        /// Handles the axis click and marks the event handled.
        /// </summary>
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            UpdateSheetItemSelection(false);

            if (e.Axis == PlotAxis.Y1)
            {
                // Rebuilding here lets the custom indices follow the current worklist protocol;
                // the Clear is needed because LoadStatisticsMenu only appends.
                StatisticsMenu.Items.Clear();
                LoadStatisticsMenu();

                // Resets every check mark so that at most one item ends up checked below.
                foreach (var menuItem in StatisticsMenu.Items)
                {
                    if (menuItem is MenuItem)
                    {
                        var item = menuItem as MenuItem;
                        item.IsChecked = false;
                    }
                }

                // set check box for standard indices

                var configuration = ((QCSheetItemPresenter)View.Presenter).EvaluateIndex;
                if (configuration.IndexType != null)
                {
                    if (configuration.IndexType.CustomQcIndex == null)
                    {
                        // A hardware index is cast to StatisticsQCIndex only so both kinds fit one
                        // variable. The loop then compares integer values and stops at the first
                        // match, scanning the hardware items before the statistics items.
                        var index = configuration.IndexType.IsHardwareIndex ? (StatisticsQCIndex)configuration.IndexType.HardwareIndex : configuration.IndexType.StatisticIndex;
                        foreach (var menuItem in StatisticsMenu.Items)
                        {
                            if (menuItem is MenuItem)
                            {
                                var item = menuItem as MenuItem;
                                item.IsChecked = (int)item.Tag == (int)index;
                                if(item.IsChecked)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // check box for custom index
                    else
                    {
                        // Custom indices are matched with Equals on the Tag. Items without a Tag,
                        // such as the settings item, keep their cleared check mark.
                        var customIndex = configuration.IndexType.CustomQcIndex;
                        foreach (var menuItem in StatisticsMenu.Items)
                        {
                            if (menuItem is MenuItem)
                            {
                                var item = menuItem as MenuItem;
                                if (item.Tag != null)
                                {
                                    item.IsChecked = item.Tag.Equals(customIndex);
                                }
                                if(item.IsChecked)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }


                // The menu is anchored to the first label of the Y1 axis.
                var axis = View.PlotDisplay.PlotSurface.YAxis1 as LabeledAxis;

                this.StatisticsMenu.Placement = PlacementMode.Left;
                // With Left placement the menu's right edge meets the rectangle's left edge.
                // Starting the rectangle at the label's width therefore lines the menu up with the
                // label's right edge and top; for a label 40 wide, the menu ends at x = 40 in
                // label coordinates.
                this.StatisticsMenu.PlacementRectangle = new Rect(axis.Labels[0].ActualWidth, 0, 0, axis.Labels[0].ActualHeight);
                this.StatisticsMenu.PlacementTarget = axis.Labels[0];
                StatisticsMenu.IsOpen = true;
            }
            else if (e.Axis == PlotAxis.X2)
            {
                // The configuration display opens below the first label of the X2 axis.
                var axis = (LabeledAxis)View.PlotDisplay.PlotSurface.XAxis2;
                var label = axis.Labels[0];
                var placementMode = PlacementMode.Bottom;

                var presenter = View.Presenter as QCSheetItemPresenter;
                var sheetItem = presenter.Node.Item as QCSheetItem;
                // A new display is created on each X2 click; the Closed handler drops the
                // reference once it is dismissed.
                LJConfigurationSelectionDisplay = new LeveyJenningsPlotConfigurationDisplay(Model, sheetItem);
                LJConfigurationSelectionDisplay.Closed += ConfigurationDisplayClosed;
                LJConfigurationSelectionDisplay.Display(label, placementMode);
            }

            // Stops the hit from routing further once either axis has been handled.
            e.Handled = true;
        }

        private void ConfigurationDisplayClosed(object sender, EventArgs e)
        {
            LJConfigurationSelectionDisplay = null;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Sets the order in which the statistics indices appear in the menu.
        /// </summary>
        private static readonly StatisticsQCIndex[] OrderedStatMenuContents =
        {
                StatisticsQCIndex.Mean,
                StatisticsQCIndex.Stdev,
                StatisticsQCIndex.MedianAbsDev,

                StatisticsQCIndex.Cv,
                StatisticsQCIndex.Mad,
                StatisticsQCIndex.Geometric,
                StatisticsQCIndex.GeometricCv,
                StatisticsQCIndex.Robust,
                StatisticsQCIndex.RobustCv,
                StatisticsQCIndex.RobustSd,
                StatisticsQCIndex.FourPl,
                StatisticsQCIndex.FivePl,
        };

        /// <summary>
        /// Hardware indices shown at the top of the menu, ahead of the statistics indices.
        /// </summary>
        private static readonly HardwareQCIndex[] OrderedHardwareMenuContents =
        {
                HardwareQCIndex.Cv,
                HardwareQCIndex.Mad,
        };

        /// <summary>
        /// Single menu instance, reused and refilled on each Y1 hit.
        /// </summary>
        private EnhancedContextMenu StatisticsMenu;
        /// <summary>
        /// Holds the open configuration display, or null when none is open.
        /// </summary>
        private LeveyJenningsPlotConfigurationDisplay LJConfigurationSelectionDisplay;

        #endregion Fields
    }
}
