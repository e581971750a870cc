/*
 * A WPF window where the user picks what the currently selected worklist entry sends to LIS: one
 * plot shown as a JPEG preview, keyword, statistic and other value items, and the sample and test
 * IDs. The constructor loads the entry's export item from LISPreviewData, builds the presenter
 * around it, then subscribes to model changes. The export item calls back OnItemAdded and
 * OnItemDeleted, which refresh the plot grid or the value grid. Each model change reloads the
 * current entry, and the window closes unless exactly one entry is selected. Closing unsubscribes
 * and releases the presenter's LIS, log and drag-drop registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using DevComponents.WpfRibbon;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.LIS
{
    public partial class LISExportSelectWindow : AdvWindow
    {
        private BitmapImage _BitmapImage = null;
        /// <summary>
        /// Entry whose image and grids are on screen; it starts as Guid.Empty, so the first model
        /// change with a non-empty entry id redraws them.
        /// </summary>
        private Guid _SelectEntryUniqueId = Guid.Empty;
        private LISExportSelectPresenter _Presenter = null;
        private AnalysisModel _Model;
        private LISExportItem _ExportItem;
        /// <summary>
        /// Remembered grid selections, with -1 meaning no row; each grid refresh reapplies them so
        /// the user's selected row survives a rebuild of ItemsSource.
        /// </summary>
        private int _PlotDataGridSelectIndex = -1;
        private int _ValueDataGridSelectIndex = -1;

        public LISExportSelectWindow(AnalysisModel model)
        {
            InitializeComponent();

            _DragPlotHintMessageTextBlock.Text = SELRODEX.Kaluza.UI.Properties.Resources.LIS_DragPlot_HintMessage;

            _Model = model;
            // Runs before the presenter exists because the presenter is built from _ExportItem;
            // _Presenter is still null here, so the enable check inside LoadFromModel is skipped
            // and done at the end of the constructor instead.
            LoadFromModel();
            _Presenter = new LISExportSelectPresenter(this, model, _ExportItem);
            // The export item is synchronized before the plot image and sample ID are read from it
            // below.
            _Presenter.SynchronizeLISExportItemWithWorkSheet();
            _Presenter.SychDescriptionForDataSetNameWithWorklist();

            LoadExportPlotImage();
            LoadSampleID();

            _SimpleIDTexBox.DataContext = _Presenter;
            _UserFCSSampleIDCheckBox.DataContext = _Presenter;
            _TestIDTextBox.DataContext = _Presenter;

            _Presenter.OpenLog();
            _Presenter.LoadConfiguration();

            // Captures the grids' initial selection before the refreshes below reapply it.
            _PlotDataGridSelectIndex = _PlotItemsDataGrid.SelectedIndex;
            _ValueDataGridSelectIndex = _ItemsDataGrid.SelectedIndex;
            
            _Model.Changed += new EventHandler<ModelChangedEventArgs>(OnModelChange);
            RefreshPlotItemDataGridView();
            RefreshValueItemDataGridView();
            
            // DisableExport takes the enabled state, so an empty entry passes false and the three
            // export-related buttons are disabled.
            if (_Presenter.IsEmptyEntry(_Model))
                DisableExport(false);
            else
                DisableExport(true);
        }
        private void DisableExport(bool isEnabled)
        {
            AddKeyWordButton.IsEnabled = isEnabled;
            AddStatisticsButton.IsEnabled = isEnabled;
            ExportButton.IsEnabled = isEnabled;
        }
        private void LoadFromModel()
        {
            WorklistEntry we = LISUtilities.GetCurrentWorklistEntry(_Model);
            Guid id = we.UniqueId;

            // Export items are cached per entry UniqueId; the first visit seeds the cache from the
            // protocol's LISExportItem, later visits reuse the cached item, so edits persist while
            // switching between entries.
            if (!LISPreviewData.Contains(id))
                LISPreviewData.AddExportItem(we.Protocol.LISExportItem, id);

            _ExportItem = LISPreviewData.GetExportItem(id);
            // Plain assignment replaces any handlers set earlier, so only this window's callbacks
            // are attached to the item.
            _ExportItem.ItemAdded = new AddItemHanlder(OnItemAdded);
            _ExportItem.ItemDeleted = new DeleteItemHandler(OnItemDeleted);

            // Null only during the constructor's call; on later reloads the presenter is pointed
            // at the newly loaded item and the buttons are re-evaluated.
            if (_Presenter != null)
            {
                _Presenter.ExportItem = _ExportItem;
                if (_Presenter.IsEmptyEntry(_Model))
                    DisableExport(false);
                else
                    DisableExport(true);
            }
        }
        private void OnModelChange(object sender, ModelChangedEventArgs e)
        {
            // Zero or several selected entries close the window, since it edits exactly one entry.
            if (_Model.Worklist.SelectedEntryCount != 1)
            {
                this.Close();
                return;
            }

            int index = _Model.Worklist.SelectedEntryIndex;
            if (index == -1)
                return;

            // Fetched before LoadFromModel so its UniqueId can be compared with the entry
            // currently shown.
            WorklistEntry we = LISUtilities.GetCurrentWorklistEntry(_Model);
            LoadFromModel();
            LoadSampleID();
            LoadTestID();

            // Sample and test IDs reload on every change, but the image and both grids only when a
            // different entry has become selected.
            if (_SelectEntryUniqueId != we.UniqueId)
            {
                LoadExportPlotImage();
                RefreshPlotItemDataGridView();
                RefreshValueItemDataGridView();
                _SelectEntryUniqueId = we.UniqueId;
            }

            _Presenter.SynchronizeLISExportItemWithWorkSheet();
            _Presenter.SychDescriptionForDataSetNameWithWorklist();
        }
        private void LoadSampleID()
        {
            _UserFCSSampleIDCheckBox.IsChecked = _ExportItem.UseFCSSampleID;
            _SimpleIDTexBox.Text = _Presenter.LoadSampleID();
        }
        private void LoadTestID()
        {
            _TestIDTextBox.Text = _Presenter.TestID;
        }
        public UIElement GetPlotDropPanel()
        {
            return LISPlotDropPanel;
        }
        private void LoadExportPlotImage()
        {
            // A SelectPlotNodeId of -1 means no plot is chosen, so the hint panel is shown instead
            // of the image.
            if (_ExportItem.SelectPlotNodeId == -1)
            {
                ShowImage(false);
                return;
            }

            ChangeImage(_ExportItem.SelectPlotNodeId);
            ShowImage(true);
        }
        private void ShowImage(bool show)
        {
            if (show)
            {
                _ImageBorder.Visibility = Visibility.Visible;
                _HintMsgBorder.Visibility = Visibility.Hidden;
            }
            else
            {
                _ImageBorder.Visibility = Visibility.Hidden;
                _HintMsgBorder.Visibility = Visibility.Visible;
            }            
        }

        /// <summary>
        /// Plot additions also switch the preview via OnPlotAdded; the other types only refresh the
        /// value grid, and any type not listed is ignored.
        /// </summary>
        private void OnItemAdded(ItemType type, String ItemDescription, String ItemValue)
        {
            switch (type)
            {
                case ItemType.PLOT:
                    OnPlotAdded(ItemDescription, ItemValue);
                    break;
                case ItemType.KEYWORD:
                case ItemType.STATISTICS:
                case ItemType.OTHER:
                    RefreshValueItemDataGridView();
                    break;
            }
        }
        private void OnItemDeleted(ItemType type)
        {
            switch (type)
            {
                case ItemType.PLOT:
                    RefreshPlotItemDataGridView();
                    break;
                case ItemType.KEYWORD:
                    RefreshValueItemDataGridView();
                    break;
                case ItemType.STATISTICS:
                    RefreshValueItemDataGridView();
                    break;
                case ItemType.OTHER:
                    RefreshValueItemDataGridView();
                    break;
            }
        }

        private void OnPlotAdded(String ItemDescription, String ItemValue)
        {
            // ItemValue carries the plot node id as text, so "12" becomes 12; Convert.ToInt32
            // throws FormatException for non-numeric text.
            Int32 plotNodeId = Convert.ToInt32(ItemValue);
            ChangeImage(plotNodeId);

            _ExportItem.SelectPlotNodeId = plotNodeId;
            ShowImage(true);

            RefreshPlotItemDataGridView();
        }
        private void ChangeImage(Int32 plotnodeid)
        {
            // An invalid node or a null buffer returns early, leaving the previous image and plot
            // name unchanged.
            if (!_Presenter.IsValidPlotSheetItem(plotnodeid))
                return;

            Byte[] imageBuffer = _Presenter.ConverPlotSheetItemToImageBytes(plotnodeid);
            if (imageBuffer == null)
                return;
            using (MemoryStream imageContainer = new MemoryStream(imageBuffer, false))
            {
                // BitmapCacheOption.OnLoad reads all pixels now, which lets the stream be disposed
                // when the using block ends; only the first frame is shown.
                JpegBitmapDecoder decoder = new JpegBitmapDecoder(imageContainer, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                BitmapSource bitmapSource = decoder.Frames[0];
                _PlotReviewImage.Source = bitmapSource;
            }

            // Renamed only after an image was produced, because the early returns above skip this
            // line.
            _Presenter.ChangePlotName(plotnodeid);
        }

        #region
        private void ShowStatisticSelectWindow()
        {
            LISStatisticSelectWindow win = new LISStatisticSelectWindow(_Model,_ExportItem);
            win.Owner = this;
            win.ShowDialog();
        }
        private void ShowKeyWordSelectWindow()
        {
            LISKeyWordSelectWindow win = new LISKeyWordSelectWindow(_Model, _ExportItem);
            win.Owner = this;
            win.ShowDialog();
        }
		private void ShowLISOptionWindow()
		{
			LISOptionWindow win = new LISOptionWindow();
			win.Owner = this;
			win.ShowDialog();
		}
        #endregion

        private void RefreshPlotItemDataGridView()
        {
            // ItemsSource is reassigned and Items.Refresh forces a redraw even when ExportPlots is
            // the same collection instance as before.
            _PlotItemsDataGrid.ItemsSource = _ExportItem.ExportPlots;
            _PlotItemsDataGrid.Items.Refresh();
            _PlotItemsDataGrid.SelectedIndex = _PlotDataGridSelectIndex;
        }
        private void RefreshValueItemDataGridView()
        {
            _ItemsDataGrid.ItemsSource = _Presenter.ExportValueItem;
            _ItemsDataGrid.Items.Refresh();
            _ItemsDataGrid.SelectedIndex = _ValueDataGridSelectIndex;
        }

        #region Event
        private void PlotDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button delButton = sender as Button;
            // The button's Tag holds the item id as a boxed Int32; the cast throws if it holds
            // anything else.
            Int32 id = (Int32)delButton.Tag;
            _Presenter.DeletePlotItem(id);
            // The preview is hidden whichever plot row was deleted; SelectPlotNodeId is not reset
            // here.
            ShowImage(false);
            _BitmapImage = null;
        }
        private void ValueItemDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button delButton = sender as Button;
            Int32 id = (Int32)delButton.Tag;
            _Presenter.DeleteValueItem(id);
        }
        private void AddStatisticsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowStatisticSelectWindow();
        }
        private void AddKeyWordButton_Click(object sender, RoutedEventArgs e)
        {
            ShowKeyWordSelectWindow();
        }
		private void LISOptionButton_Click(object sender, RoutedEventArgs e)
		{
			ShowLISOptionWindow();
		}
        #endregion

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing stops the model from calling OnModelChange on a closed window.
            _Model.Changed -= new EventHandler<ModelChangedEventArgs>(OnModelChange);
            DragDropManager.UnregisterDropWindow(this);
            DragDropManager.UnregisterDropTargetAdvisor(this);
            _Presenter.ReleaseLIS();
            _Presenter.TerminateLog();
            base.OnClosed(e);
        }
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Synchronizing first makes the export use the current worksheet state.
            _Presenter.SynchronizeLISExportItemWithWorkSheet();
            _Presenter.Export();
        }
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            _Presenter.SynchronizeLISExportItemWithWorkSheet();
            // Re-syncs and redraws the preview only; neither grid is refreshed here.
            LoadExportPlotImage();
        }
        private void ViewLogButton_Click(object sender, RoutedEventArgs e)
        {
            LISLogWindow win = new LISLogWindow();
            win.Owner = this;
            win.ShowDialog();
        }
        /// <summary>
        /// The box sets the presenter's UseFCSSampleID. With the FCS sample ID in use, the text box
        /// shows that ID read-only; unchecking restores the item's own sample ID for editing.
        /// </summary>
        private void _UserFCSSampleIDCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _Presenter.UseFCSSampleID = true;
            _SimpleIDTexBox.Text = _Presenter.LoadSampleID();
            _SimpleIDTexBox.IsEnabled = false;
        }
        /// <summary>
        /// Switching back to a manual ID re-enables editing and shows the export item's stored
        /// SampleID.
        /// </summary>
        private void _UserFCSSampleIDCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _Presenter.UseFCSSampleID = false;
            _SimpleIDTexBox.IsEnabled = true;
            _SimpleIDTexBox.Text = _ExportItem.SampleID;
        }
        private void _SimpleIDTexBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Also fires when code sets the text, as in LoadSampleID and the checkbox handlers, so
            // the presenter's SampleID follows whatever ID is displayed.
            _Presenter.SampleID = _SimpleIDTexBox.Text;
        }
        private void _TestIDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _Presenter.TestID = _TestIDTextBox.Text;
        }        
        private void _PlotItemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {   
            // Kept so the next grid refresh can restore this row.
            _PlotDataGridSelectIndex = _PlotItemsDataGrid.SelectedIndex;
        }
        private void ChannelPlotTextBlock_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textblock = sender as TextBox;
            Int32 id = (Int32)textblock.Tag;
            // Focusing a row's text box selects that row: the index is looked up by item ID, and a
            // missing ID gives -1, which clears the selection.
            List<LISNodeItem> plots=_ExportItem.ExportPlots.ToList();
            Int32 index = plots.FindIndex(delegate(LISNodeItem item) {
                return item.ID == id;
            });           
            _PlotItemsDataGrid.SelectedIndex = index;
            
        }
        private void _ItemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _ValueDataGridSelectIndex = _ItemsDataGrid.SelectedIndex;
        }
        private void ChannelValueItemTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            Int32 id = (Int32)textbox.Tag;
            // Same lookup as for plots, done against the presenter's value items that feed this
            // grid.
            List<LISNodeItem> items =_Presenter.ExportValueItem.ToList<LISNodeItem>();
            Int32 index = items.FindIndex(delegate(LISNodeItem item) {
                return item.ID == id;
            });
            _ItemsDataGrid.SelectedIndex = index;
        }
        private void _PreviewPlotBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Marks the previewed plot as the selected export plot even if ChangeImage returned
            // early; unlike OnPlotAdded, the plot grid is not refreshed.
            Int32 id = (Int32)btn.Tag;
            ChangeImage(id);

            _ExportItem.SelectPlotNodeId = id;
            ShowImage(true);
        }
    }
}
