using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Common.Utilities;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	/// <summary>
	/// Interaction logic for BatchView.xaml
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is exceedingly common in the View layer.")]
	public partial class BatchView
	{
		#region Fields

		/// <summary>
		/// These styles are static but reassigned by every constructor, so all instances share the
		/// styles looked up by the most recently built view.
		/// </summary>
		private static Style _NotProcessedStyle;
		private static Style _ProcessingStyle;
		private static Style _ProcessedStyle;

		#endregion

		#region Constructor

		/// <summary>
		/// Default Constructor
		/// </summary>
		public BatchView()
		{
			this.InitializeComponent();

			// Looked up after InitializeComponent so the view's own resources are in place for the
			// search.
			_NotProcessedStyle = AllStyles.FindResource<Style>(this, "st_TextBlock_NotProcessed");
			_ProcessingStyle = AllStyles.FindResource<Style>(this, "st_TextBlock_Processing");
			_ProcessedStyle = AllStyles.FindResource<Style>(this, "st_TextBlock_Processed");

			// Sometimes the grid view column header thumb will be slightly off due to the alternation of rows.
			// This will help make sure the column isn't too narrow.
			this.listView.AddHandler(System.Windows.Controls.Primitives.Thumb.DragDeltaEvent, new System.Windows.Controls.Primitives.DragDeltaEventHandler(ThumbDragDelta), true);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Strongly typed accessor for the Model associated with this View
		/// </summary>
		public AnalysisModel Model
		{
			get
			{
				return (AnalysisModel)base.Model;
			}
		}

		/// <summary>
		/// Strongly typed accessor for the Presenter associated with this View
		/// </summary>
		public BatchPresenter Presenter
		{
			get
			{
				return (BatchPresenter)base.Presenter;
			}
		}

		/// <summary>
		/// Property bound to the BatchInputListView
		/// </summary>
		public ObservableCollection<BatchEntryWrapper> BindableInputList
		{
			get
			{
				return this.Presenter.BatchInputList.List;
			}
		}

		/// <summary>
		/// Accessor for the BatchInputListView
		/// </summary>
		public ListView BatchInputListView
		{
			get
			{
				return this.listView;
			}
		}

	    #endregion

		#region BaseView Overrides

		/// <summary>
		/// On BaseView Linked
		/// </summary>
		/// <param name="e">The arguments.</param>
		protected override void OnLinked(EventArgs e)
		{
			// The view binds to itself, so XAML paths such as BindableInputList resolve against
			// this class rather than the model.
			this.DataContext = this;

			BatchCommands.AddLocalBindings(this);

            // Subscribed here and removed in OnUnlinked so a relinked view never holds two
            // handlers on the presenter.
            this.Presenter.PropertyChanged += new PropertyChangedEventHandler(Presenter_PropertyChanged);
			base.OnLinked(e);
		}

		/// <summary>
		/// On BaseView Unlinked
		/// </summary>
		/// <param name="e">The arguments.</param>
		protected override void OnUnlinked(EventArgs e)
		{
			base.OnUnlinked(e);

			BatchCommands.RemoveLocalBindings(this);

            this.Presenter.PropertyChanged -= new PropertyChangedEventHandler(Presenter_PropertyChanged);
		}

		/// <summary>
		/// On Model Changed
		/// </summary>
		/// <param name="e">The arguments.</param>
		protected override void ModelChanged(ModelChangedEventArgs e)
		{
			// The model change can alter the template labels, so the name's maximum width is
			// recomputed before the base handler runs.
			this.UpdateTemplateNameTrimming();
			base.ModelChanged(e);
		}

		#endregion

		#region Event Handlers

        /// <summary>
        /// When the current entry index changes on the presenter, scroll the list view to the entry being processed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Presenter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A CurrentEntryIndex of -1 means no entry is current, so no scrolling is done.
            if (e.PropertyName == "CurrentEntryIndex" && this.Presenter.CurrentEntryIndex != -1)
            {
                int index = this.Presenter.StartCurrentEntryIndex;
                ScrollViewer sv = VisualTreeUtilities.FindVisualChild<ScrollViewer>(this.listView);
                // The scroll target comes from StartCurrentEntryIndex, not CurrentEntryIndex, and
                // it is bounds-checked against the list before indexing.
                if (0 <= index && index < this.Presenter.BatchInputList.Count && sv != null)
                {
                    // Scrolling to the bottom first makes ScrollIntoView bring the target in from
                    // below, which leaves it near the top. Aiming two rows earlier keeps two
                    // finished rows visible above it; for example, index 5 scrolls to entry 3.
                    sv.ScrollToBottom();
                    if ((index - 2) >= 0)
                    {
                        this.listView.ScrollIntoView(this.Presenter.BatchInputList[index - 2]);
                    }
                    else
                    {
                        this.listView.ScrollIntoView(this.Presenter.BatchInputList[0]);
                    }
                }
            }
        }

		/// <summary>
		/// Listview context menu opened
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The arguments.</param>
		private void BatchInputListContextMenuOpened(object sender, RoutedEventArgs e)
		{
			// Focus is moved into the list before the menu shows, so the focus-loss handler does
			// not clear the selection the menu acts on.
			System.Windows.Input.FocusManager.SetFocusedElement(Application.Current.MainWindow, this.listView);
		}

		/// <summary>
		/// Selection changed
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">the event arguments</param>
		private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Processed entries cannot be selected; they are removed from the selection as soon as
			// they are added.
			foreach (BatchEntryWrapper batchEntry in e.AddedItems)
			{
				if (batchEntry.ProcessedState == ProcessedState.Processed)
				{
					this.listView.SelectedItems.Remove(batchEntry);
				}
			}
		}

		/// <summary>
		/// When listview loses focus
		/// </summary>
		/// <param name="sender">the sender of the change</param>
		/// <param name="e">the event arguments</param>
		private void ListViewIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The selection is kept while the context menu is open, because opening the menu takes
			// keyboard focus away from the list.
			if (!((bool)e.NewValue) && !this.listView.ContextMenu.IsOpen)
			{
                this.listView.SelectedItems.Clear();
			}
		}

		/// <summary>
		/// Tool tip opening for each item in the list view
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">the evetn args</param>
		private void ListViewItemToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// Stupid GridViewRowPresenter!  Doesn't relay DependencyProperties.
			MultiselectListViewItem lvi = sender as MultiselectListViewItem;
			// The tooltip is set by hand on each opening because the row presenter does not pass
			// the entry's tooltip through.
			BatchEntryWrapper entry = lvi.DataContext as BatchEntryWrapper;
			lvi.ToolTip = entry == null ? null : ((object)entry.ToolTip);
		}

		/// <summary>
		/// List view size changed
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="ge~1888")]
		private void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.UpdateColumnSizes();
		}

		/// <summary>
		/// List view layout updated
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
		private void ListViewLayoutUpdated(object sender, EventArgs e)
		{
			this.UpdateColumnSizes();
		}

		/// <summary>
		/// Window Size Changed
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void BatchViewSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.WidthChanged)
			{
				this.UpdateTemplateNameTrimming();
			}
		}

		/// <summary>
		/// Refreshes the template name's tooltip whenever its size changes, since trimming may hide
		/// part of the text.
		/// </summary>
		private void TextBlockTemplateNameSizeChanged(object sender, SizeChangedEventArgs e)
		{
			TextBlock block = sender as TextBlock;
			if (block == null)
			{
				return;
			}

			block.AdjustTextBlockToolTip();
		}

		/// <summary>
		/// Selection Changed for Print Media
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		private void PrintMediaSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Each combo item's Tag holds its PrintMedia value, and only a single new selection is
			// applied.
			if (e.AddedItems.Count == 1)
			{
				ComboBoxItem cbi = e.AddedItems[0] as ComboBoxItem;
				this.Presenter.PrintMedia = (PrintMedia)cbi.Tag;
			}
		}

        /// <summary>
        /// Handle thumb drag to preserve grid view columns from thinning out too much.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args.</param>
        private void ThumbDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = e.OriginalSource as System.Windows.Controls.Primitives.Thumb;
            System.Windows.Controls.GridViewColumnHeader header = thumb.TemplatedParent as System.Windows.Controls.GridViewColumnHeader;
            if (header == null)
            {
                return;
            }

            // Column widths are held at 32 or more while a header is dragged, and the icon column
            // at 64 or less; a drag to 20 snaps to 32 and a drag of the icon column to 90 snaps to
            // 64. The data set column may be widened freely.
            if (header.Column.ActualWidth < 32)
            {
                header.Column.Width = 32;
            }

            if (header.Column == this.iconColumn && header.Column.ActualWidth > 64)
            {
                header.Column.Width = 64;
            }
        }

        #endregion

		#region Helpers

		/// <summary>
		/// Update the column sizes dynamically.  Unfortunately this had to become more explicit because a StackPanel fix
		/// was making the GridViewColumn not resize on width changes.
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Hardcoded strings to represent xml attribute are okay.")]
		private void UpdateColumnSizes()
		{
			// Added an IsLoaded check to prevent potential InvalidOperationExceptions from getting thrown
			// when calling FindVisualChild in the constructor.
			if (!this.listView.IsLoaded)
			{
				return;
			}

			ScrollViewer sv = VisualTreeUtilities.FindVisualChild<ScrollViewer>(this.listView);
			if (sv != null)
			{
				// The data set column fills what is left of the list width. For example, a 400
				// wide list with a visible 17 wide scrollbar and a 24 wide icon column gives 400 -
				// 17 - 24 - 8 = 351.
				double verticalScrollBarWidth = sv.ComputedVerticalScrollBarVisibility == Visibility.Visible
                    ? SystemParameters.VerticalScrollBarWidth : 0;
				// 8 is magic number for weirdness of alternation count
				double newDataSetColumnWidth = this.listView.ActualWidth - verticalScrollBarWidth - this.iconColumn.Width - 8;
				// A non-positive result is skipped, so a very narrow list keeps its last valid
				// column width.
				if (newDataSetColumnWidth > 0)
				{
					this.dataSetColumn.Width = newDataSetColumnWidth;
				}
			}
		}

		/// <summary>
		/// Update the template name trimming as the window size and therefore the max width fo the textblock changes.
		/// </summary>
		private void UpdateTemplateNameTrimming()
		{
			// Math.Max keeps MaxWidth at zero or above when the labels are wider than the view.
			this.TextBlockTemplateName.MaxWidth = Math.Max(0, this.ActualWidth - this.TextBlockTemplateLabel.ActualWidth - this.TextBlockTemplateModifiedLabel.ActualWidth - 10);  // 10 for padding
		}

		#endregion

		#region Layout Preservation

		/// <summary>
		/// Loading the view setting states from user settings
		/// </summary>
		public override void LoadState()
		{
			this.Presenter.IsCascadingCompensation = Settings.Default.IsCascadingCompensation;
			this.Presenter.IsCascadingParameters = Settings.Default.IsCascadingParameters;
            this.Presenter.IsSavingAnalysis = Settings.Default.IsSavingAnalysis;
            this.Presenter.IsExportingStatistics = Settings.Default.IsExportStatistics;
			this.Presenter.PrintMedia = Settings.Default.PrintMedia;

			// The combo box has no binding to PrintMedia, so the item whose Tag matches the
			// restored value is selected by hand.
			foreach (ComboBoxItem cbi in this.PrintMediaComboBox.Items)
			{
				if ((PrintMedia)cbi.Tag == this.Presenter.PrintMedia)
				{
					cbi.IsSelected = true;
				}
			}

			base.LoadState();
		}

		/// <summary>
		/// Saving the preference states to user settings
		/// </summary>
		public override void SaveState()
		{
			Settings.Default.IsCascadingCompensation = this.Presenter.IsCascadingCompensation;
			Settings.Default.IsCascadingParameters = this.Presenter.IsCascadingParameters;
			Settings.Default.IsSavingAnalysis = this.Presenter.IsSavingAnalysis;
			Settings.Default.IsExportStatistics = this.Presenter.IsExportingStatistics;
			Settings.Default.PrintMedia = this.Presenter.PrintMedia;
			// Save writes all the preferences at once, so each value must be assigned before this
			// call.
			Settings.Default.Save();

			base.SaveState();
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Dispose unmanaged and managed resources
		/// </summary>
		/// <param name="disposing">True if we should dispose the managed and unmanaged resources</param>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification="Presenter is being disposed.")]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The handler was added with handledEventsToo, so it is removed explicitly to
				// release the list's reference to this view.
				this.listView.RemoveHandler(System.Windows.Controls.Primitives.Thumb.DragDeltaEvent, new System.Windows.Controls.Primitives.DragDeltaEventHandler(ThumbDragDelta));

				if (this.Presenter != null)
				{
					// Make sure presenter is completely unlinked and disposed
					this.Presenter.Unlink();
					this.Presenter.Dispose();
				}

				// Call unlink to detach from anything that could keep this view alive.
				this.Unlink();
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// On view loaded, instantaite new drag and drop tool
		/// </summary>
		/// <param name="sender">the event sender</param>
		/// <param name="e">the event arguments</param>
		private void ViewLoaded(object sender, RoutedEventArgs e)
		{
			// The tool is created only once per view, and only after load, so reloading the view
			// does not replace a working tool.
			if (!(this.Tool is BatchDragAndDropTool) && this.IsLoaded)
			{
				this.Tool = new BatchDragAndDropTool(this);
			}
		}

		#endregion

		#region Properties

		private BatchDragAndDropTool DragAndDropTool
		{
			get
			{
				return this.Tool as BatchDragAndDropTool;
			}
		}

		#endregion

		#region Drop Target Members

		/// <summary>
		/// Gets the adorner layer.
		/// </summary>
		/// <value>The adorner layer.</value>
		public UIElement AdornerLayerSource
		{
			get
			{
				// All of the drop target members pass through to the tool, and they would throw if
				// called before ViewLoaded creates it.
				return this.DragAndDropTool.AdornerLayerSource;
			}
		}

		/// <summary>
		/// Is valid drag data.
		/// </summary>
		/// <param name="info">Information about the drop target message.</param>
		/// <returns>Whether this is valid drag data.</returns>
		public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
		{
			return this.DragAndDropTool.IsValidDragData(info);
		}

		/// <summary>
		/// Gets the drag visual feedback.
		/// </summary>
		/// <value>The drag visual feedback.</value>
		public Visual DragVisualFeedback
		{
			get
			{
				return this.DragAndDropTool.DragVisualFeedback;
			}
		}

		/// <summary>
		/// Gets the drop visual feedback.
		/// </summary>
		/// <value>The drop visual feedback.</value>
		public Visual DropVisualFeedback
		{
			get
			{
				return this.DragAndDropTool.DropVisualFeedback;
			}
		}

		/// <summary>
		/// Gets the drag visual location.
		/// </summary>
		/// <value>The drag visual location.</value>
		public Point DragVisualLocation
		{
			get
			{
				return this.DragAndDropTool.DragVisualLocation;
			}
		}

		/// <summary>
		/// Gets the drop visual location.
		/// </summary>
		/// <value>The drop visual location.</value>
		public Point DropVisualLocation
		{
			get
			{
				return this.DragAndDropTool.DropVisualLocation;
			}
		}

		/// <summary>
		/// On drag enter.
		/// </summary>
		/// <param name="info">Information about the drop target message.</param>
		public void OnDragEnter(IDragDropManagerEventInfo info)
		{
			this.DragAndDropTool.OnDragEnter(info);
		}

		/// <summary>
		/// On drag leave.
		/// </summary>
		/// <param name="info">Information about the drop target message.</param>
		public void OnDragLeave(IDragDropManagerEventInfo info)
		{
			this.DragAndDropTool.OnDragLeave(info);
		}

		/// <summary>
		/// On drop completed.
		/// </summary>
		/// <param name="info">Information about the drop target message.</param>
		public void OnDropCompleted(IDragDropManagerEventInfo info)
		{
			this.DragAndDropTool.OnDropCompleted(info);
		}

		/// <summary>
		/// Drop target message loop.
		/// </summary>
		/// <param name="info">Information about the drop target message.</param>
		public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
		{
			this.DragAndDropTool.DropTargetMessageLoop(info);
		}

		#endregion

		#region Styles


		/// <summary>
		/// Style for when the data set hasn't been processed yet.
		/// </summary>
		public static Style NotProcessedStyle
		{
			get
			{
				return _NotProcessedStyle;
			}
		}
		/// <summary>
		/// Style for when the data set is being processed.
		/// </summary>
		public static Style ProcessingStyle
		{
			get
			{
				return _ProcessingStyle;
			}
		}
		/// <summary>
		/// Style for when the data set has finished being processed.
		/// </summary>
		public static Style ProcessedStyle
		{
			get
			{
				return _ProcessedStyle;
			}
		}

		#endregion

		#region Static Helpers

		/// <summary>
		/// Prompts user to clear or cancel processing of current batch job.
		/// </summary>
		/// <returns>
		/// True if the batch input list can be cleared
		/// </returns>
		public static bool ConfirmBatchInputListClear()
		{
			// Button text order sets the result: index 0 is "Clear list", so only that choice
			// returns true, and cancelling or closing the box returns false.
			Window parent = Application.Current.MainWindow;
			bool showHelp = false;
			string title = string.Empty;
			string msg = string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", BatchResources.Batch_ConfirmClose_UnprocessedDataSets, Properties.Resources.Common_WhatWouldYouLikeToDo);
			string caption = BatchResources.Batch_ConfirmClear_Caption;
            IList<string> buttonText = new string[] { BatchResources.Batch_ClearList, Properties.Resources.Common_Cancel };

			int result = ThemedMessageBox.Show(parent, showHelp, title, msg, caption, buttonText, MessageBoxImage.Asterisk, 0);

			return result == 0;
		}

		/// <summary>
		/// Displays a warning that the maximum size of the BatchInputList has been reached.
		/// </summary>
		public static void DisplayBatchInputLimitReached()
		{
			// The message shows Constants.MaximumBatchInputListCount, the same limit that
			// OpenBatchDataSetsConstituent stops at.
			ThemedMessageBox.Show(Application.Current.MainWindow, false, string.Empty,
									string.Format(CultureInfo.CurrentCulture, BatchResources.Batch_BatchInputList_LimitReachedDescription, Constants.MaximumBatchInputListCount),
									BatchResources.Batch_BatchInputList_LimitReachedCaption,
									MessageBoxButton.OK, MessageBoxImage.Asterisk,
									MessageBoxResult.OK);
		}

		#endregion
    }
}
