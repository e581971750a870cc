/*
 * Shows and edits display settings for the selected transformation plots: axis labels, title
 * options, plot resolution and which events are displayed. Update combines each setting across all
 * selected plots with RadialMenuUtilities.MergeValues and writes the results into the controls.
 * While it does so, _Updating is set, so change handlers fired by those writes do not echo the
 * values back. Each handler reads the controls and executes one action on the host model for the
 * current selection. The visibility that Update sets on each block decides which values a handler
 * sends; a block that is not visible sends null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for BasicPlotDisplayPage.xaml
    /// </summary>
    public partial class BasicPlotDisplayPage : BaseDisplayRadialPage
    {
        /// <summary>
        /// Selection from the last Update call; while it is null every handler returns without
        /// touching the model.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// Flag to prevent circular update loop; set if the page is in update
        /// phase.
        /// </summary>
        private bool _Updating;

        /// <summary>
        /// Constructor
        /// </summary>
        public BasicPlotDisplayPage()
        {
            InitializeComponent();

            // Catches Click events bubbling up from any button inside the page, so that
            // ButtonClicked can mark them handled before they reach the page's containers.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked));

            // The title and both axis label boxes each accept at most 128 characters.
            _TitleCustomBox.MaxLength = 128;
            _XAxisCustomBox.MaxLength = 128;
            _YAxisCustomBox.MaxLength = 128;
        }

        /// <summary>
        /// Updates the axes and title blocks and resolution and display event elements
        /// </summary>
        /// <param name="state"></param>
        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            // The returned flag is kept for the axes chooser visibility at the end. The sub-blocks
            // are updated before the null check so they also receive a null state.
            bool? YvisForDensity = _AxisOptionsBlock.Update(_CurrentState, false);
            _MaxMinBlock.Update(_CurrentState);
            _ShowInputGateBlock.Update(_CurrentState);
            _ShowDataSetNameBlock.Update(_CurrentState);
            if (_CurrentState == null)
                return;

            // Find current axes settings
            List<TransformationPlotSheetItem> itemList = _CurrentState.SheetItems.ConvertAll((a) => a.Item as TransformationPlotSheetItem);

            // Every merged value starts from the first item, which requires a non-empty selection;
            // the as-cast above yields null for any item that is not a
            // TransformationPlotSheetItem.
            IPlotAxis xaxis = itemList[0].GetXAxis();
            string XaxisLabel = xaxis.Label;
            IPlotAxis yaxis = itemList[0].GetYAxis();
            string YAxisLabel = yaxis == null ? null : yaxis.Label;
            // Cleared as soon as any selected plot has no Y axis; it then collapses the Y label
            // block.
            bool yaxisexists = true;

            string titleNew = itemList[0].Title;
            bool? titleUseCustom = itemList[0].UseCustomTitle;
            bool? showTransNameInTitle = itemList[0].ShowTransformationNameInTitle;
            bool? showTransDescInTitle = itemList[0].ShowTransformationDescriptionInTitle;
            bool? showTransScaleInTitle = itemList[0].ShowTransformationScaleInTitle;

            DisplayEventInfo displayeventinfo = itemList[0].DisplayEventInfo;
            DataSetRef datasetref = itemList[0].DataSetRef;
            MergeSelectedImageSizeVisitor imageSizeVisitor = new MergeSelectedImageSizeVisitor();

            foreach (TransformationPlotSheetItem plot in itemList)
            {
                // The visitor gathers the image size of every plot; HasValue is checked further
                // down to decide whether the resolution slider is shown.
                plot.Accept(imageSizeVisitor);
                xaxis = plot.GetXAxis();
                XaxisLabel = RadialMenuUtilities.MergeValues<string>(XaxisLabel, xaxis.Label);
                yaxis = plot.GetYAxis();
                // Once a plot without a Y axis is seen, the label is reset to null, and later
                // plots merge against that null.
                if (yaxis == null)
                {
                    yaxisexists = false;
                    YAxisLabel = null;
                }
                else
                {
                    YAxisLabel = RadialMenuUtilities.MergeValues<string>(YAxisLabel, yaxis.Label);
                }
                titleUseCustom = RadialMenuUtilities.MergeValues<bool>(titleUseCustom, plot.UseCustomTitle);
                showTransScaleInTitle = RadialMenuUtilities.MergeValues<bool>(showTransScaleInTitle, plot.ShowTransformationScaleInTitle);
                showTransNameInTitle = RadialMenuUtilities.MergeValues<bool>(showTransNameInTitle, plot.ShowTransformationNameInTitle);
                showTransDescInTitle = RadialMenuUtilities.MergeValues<bool>(showTransDescInTitle, plot.ShowTransformationDescriptionInTitle);

                titleNew = RadialMenuUtilities.MergeValues<string>(titleNew, plot.Title);
            }

            try
            {
                // All control writes happen under this flag, so the handlers they trigger return
                // early; the finally block clears it even if a setter throws.
                _Updating = true;


                _XAxisCustomBox.Value = XaxisLabel;
                _YAxisCustomBox.Value = YAxisLabel;
                _TitleUseCustom.IsChecked = titleUseCustom;
                _TitleShowDescription.IsChecked = showTransDescInTitle;
                _TitleShowName.IsChecked = showTransNameInTitle;
                _TitleShowScale.IsChecked = showTransScaleInTitle;
                _TitleCustomBox.Value = titleNew;

                // When no size was gathered, the slider keeps its old value and its block is
                // collapsed below.
                if (imageSizeVisitor.SelectedImageSize.HasValue)
                    ResolutionSlider.PlotResolution = imageSizeVisitor.SelectedImageSize.Value;

                // Kept inside the guarded block because it checks radio buttons and sets numeric
                // values whose handlers would otherwise send a new DisplayEventInfo to the model.
                UpdateDisplayEventsFromModel(displayeventinfo, datasetref);
            }
            finally
            {
                _Updating = false;
            }
            PlotResolutionBlock.Visibility = imageSizeVisitor.SelectedImageSize.HasValue ? Visibility.Visible
                : Visibility.Collapsed;
            _YAxisCustomBlock.Visibility = yaxisexists ? Visibility.Visible
                : Visibility.Collapsed;

            // A null result from the axis options block counts as false and hides the axes
            // chooser.
            bool showAxesChooser = YvisForDensity.HasValue ? YvisForDensity.Value == true : false;

            _AxesCustomBlock.Visibility = showAxesChooser ? Visibility.Visible
                : Visibility.Collapsed;

            // There are three cases. Custom title on: the custom box is visible and the options
            // are Hidden. Custom title off: the reverse. Mixed (null): both are collapsed. Hidden
            // keeps the layout space. Because UpdateModelTitleInfo reads only visible blocks, a
            // mixed selection sends only the checkbox state.
            _TitleCustomBlock.Visibility = titleUseCustom.HasValue ?
                (titleUseCustom.Value ? Visibility.Visible : Visibility.Hidden)
                : Visibility.Collapsed;
            _TitleOptions.Visibility = titleUseCustom.HasValue ?
                (titleUseCustom.Value ? Visibility.Hidden : Visibility.Visible)
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Uses the display event info and data set of the first selected plot only.
        /// </summary>
        private void UpdateDisplayEventsFromModel(DisplayEventInfo displayeventinfo, DataSetRef datasetref)
        {
            // All three modes are cleared first, so only the one matching the stored type is
            // switched back on.
            EnableDisplayAll(false);
            EnableDisplayFirstCount(false);
            EnableDisplayFirstPercentage(false);

            DisplayEventInfo eventInfo = displayeventinfo;
            if (eventInfo == null)
            {
                _DisplayAllRadioBtn.IsEnabled = false;
                _DisplayFirstCountRadioBtn.IsEnabled = false;
                _DisplayFirstPercentRadioBtn.IsEnabled = false;
                return;
            }
            else
            {
                // Needed because EnableDisplayAll(false) above also disabled the DisplayAll radio
                // button itself.
                _DisplayAllRadioBtn.IsEnabled = true;
                _DisplayFirstCountRadioBtn.IsEnabled = true;
                _DisplayFirstPercentRadioBtn.IsEnabled = true;
            }

            DisplayEventType type = eventInfo.Type;

            // A type outside these three cases leaves every mode unchecked.
            switch (type)
            {
                case DisplayEventType.DisplayAll:
                    EnableDisplayAll(true);
                    break;
                case DisplayEventType.DisplayFirstNEvents:
                    EnableDisplayFirstCount(true);
                    break;
                case DisplayEventType.DisplayFirstPercentOfEvents:
                    EnableDisplayFirstPercentage(true);
                    break;
            }
            // update text box with event count in dataset
            _EventCount.Text = "(" + datasetref.DataSet.EventCount.ToString() + ")";
            // With a zero event count, the count box keeps its previous maximum and value.
            // Example: with 5000 events and a stored count of 10000, the maximum becomes 5000 and
            // the value is clamped to 5000.
            if (datasetref.DataSet.EventCount != 0)
            {
                _DisplayFirstCountNumberic.Maximum = datasetref.DataSet.EventCount;
                _DisplayFirstCountNumberic.Value = Math.Min(eventInfo.Count, datasetref.DataSet.EventCount);
            }
            // The stored percentage is copied whatever the selected type is.
            _DisplayFirstPercentNumberic.Value = eventInfo.Percentage;
        }

        /// <summary>
        /// Unlike the other two helpers, this one toggles the radio button's own enabled state,
        /// because this mode has no numeric box.
        /// </summary>
        private void EnableDisplayAll(bool enable)
        {
            _DisplayAllRadioBtn.IsEnabled = enable;
            _DisplayAllRadioBtn.IsChecked = enable;
        }

        private void EnableDisplayFirstCount(bool enable)
        {
            _DisplayFirstCountNumberic.IsEnabled = enable;
            _DisplayFirstCountRadioBtn.IsChecked = enable;
        }

        private void EnableDisplayFirstPercentage(bool enable)
        {
            _DisplayFirstPercentNumberic.IsEnabled = enable;
            _DisplayFirstPercentRadioBtn.IsChecked = enable;
        }

        private void UpdateModelAxisInfo(
            object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (_CurrentState == null || _Updating)
                return;
            // Labels are sent only while the axes chooser is shown.
            if (_AxesCustomBlock.Visibility != Visibility.Visible)
                return;

            string xAxisLabel = null;
            string yAxisLabel = null;
            // A collapsed label box sends null for that axis, for example the Y label when some
            // selected plot has no Y axis.
            if (_XAxisCustomBlock.Visibility == Visibility.Visible)
                xAxisLabel = _XAxisCustomBox.Value;
            if (_YAxisCustomBlock.Visibility == Visibility.Visible)
                yAxisLabel = _YAxisCustomBox.Value;
            _CurrentState.Host.Model.Execute(new SetAxisDisplayPropertiesAction(
                _CurrentState.SheetItemSelection, xAxisLabel, yAxisLabel));
        }

        /// <summary>
        /// Both overloads adapt checkbox and text change events to the shared routine below.
        /// </summary>
        private void UpdateModelTitleInfo(object sender, RoutedEventArgs e)
        {

            UpdateModelTitleInfo();

        }
        private void UpdateModelTitleInfo(
            object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            UpdateModelTitleInfo();
        }
        private void UpdateModelTitleInfo()
        {
            if (_CurrentState == null || _Updating)
                return;


            // The custom title flag is always sent; it is null when the checkbox is indeterminate.
            bool? useCustom = _TitleUseCustom.IsChecked;
            bool? showName = null;
            bool? showScale = null;
            bool? showDescriptor = null;
            string title = null;

            // Option flags and the title are read only from the visible block; the other values go
            // to the action as null.
            if (_TitleOptions.Visibility == Visibility.Visible)
            {
                showName = _TitleShowName.IsChecked;
                showDescriptor = _TitleShowDescription.IsChecked;
                showScale = _TitleShowScale.IsChecked;
            }

            if (_TitleCustomBlock.Visibility == Visibility.Visible)
                title = _TitleCustomBox.Value;
            _CurrentState.Host.Model.Execute(new SetTitleDisplayPropertiesAction(
                _CurrentState.SheetItemSelection, useCustom, showName,
                showScale, showDescriptor, title));
        }

        private void PlotResolutionChanged(
            object sender, PlotResolutionChangedEventArgs e)
        {
            // A change raised while Update sets the slider is ignored here because of _Updating.
            if (_CurrentState == null || _Updating)
                return;

            _CurrentState.Host.Model.Execute(new SetPlotResolutionAction(
                _CurrentState.SheetItemSelection, e.NewResolution));
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it from bubbling past this page.
            e.Handled = true;
        }

        /// <summary>
        /// Builds a fresh DisplayEventInfo from the controls, so each change sends the mode, count
        /// and percentage together in one action.
        /// </summary>
        private void SetDisplayEventInfoToModel()
        {
            if ((_CurrentState == null) || (_Updating))
                return;

            DisplayEventInfo eventInfo = new DisplayEventInfo();
            SynchEventDisplayInfoFromUI(ref eventInfo);

            _CurrentState.Host.Model.Execute(new SetDisplayEventInfoAction(
                _CurrentState.SheetItemSelection, eventInfo));
        }

        private void SynchEventDisplayInfoFromUI(ref DisplayEventInfo eventInfo)
        {
            // If a radio button field is unassigned, the method returns early and leaves eventInfo
            // with the values it already had.
            if (_DisplayAllRadioBtn == null)
                return;
            bool displayAll = _DisplayAllRadioBtn.IsChecked.HasValue ? _DisplayAllRadioBtn.IsChecked.GetValueOrDefault() : false;
            if (_DisplayFirstCountRadioBtn == null)
                return;

            bool firstCount = _DisplayFirstCountRadioBtn.IsChecked.HasValue ? _DisplayFirstCountRadioBtn.IsChecked.GetValueOrDefault() : false;
            if (_DisplayFirstPercentRadioBtn == null)
                return;
            bool firstPercent = _DisplayFirstPercentRadioBtn.IsChecked.HasValue ? _DisplayFirstPercentRadioBtn.IsChecked.GetValueOrDefault() : false;

            // Checked in order, so if several were checked the last one wins (percent over count
            // over all); if none is checked, Type keeps its prior value.
            if (displayAll)
                eventInfo.Type = DisplayEventType.DisplayAll;
            if (firstCount)
                eventInfo.Type = DisplayEventType.DisplayFirstNEvents;
            if (firstPercent)
                eventInfo.Type = DisplayEventType.DisplayFirstPercentOfEvents;
            // An empty box gives 0. Otherwise the value is truncated to int, so 12.7 becomes 12.
            double count = _DisplayFirstCountNumberic.Value.HasValue ? (double)_DisplayFirstCountNumberic.Value.GetValueOrDefault() : 0.0;
            eventInfo.Count = (int)count;
            // The percentage is passed on as a double; an empty box gives 0.
            double percent = _DisplayFirstPercentNumberic.Value.HasValue ? (double)_DisplayFirstPercentNumberic.Value.GetValueOrDefault() : 0.0;
            eventInfo.Percentage = percent;

        }

        /// <summary>
        /// Every mode or value change sends the whole display event info again through
        /// SetDisplayEventInfoToModel, which ignores changes made during Update.
        /// </summary>
        private void _DisplayFirstPercentNumbric_ValueChanged(
            object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            SetDisplayEventInfoToModel();
        }

        private void _DisplayFirstCountNumberic_ValueChanged(
            object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            SetDisplayEventInfoToModel();
        }

        private void _DisplayFirstCountRadioBtn_Click(
            object sender, RoutedEventArgs e)
        {
            SetDisplayEventInfoToModel();
        }

        private void _DisplayAllRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            SetDisplayEventInfoToModel();
        }

        private void _DisplayFirstPercentRadioBtn_Click(
            object sender, RoutedEventArgs e)
        {
            SetDisplayEventInfoToModel();
        }
    }
}
