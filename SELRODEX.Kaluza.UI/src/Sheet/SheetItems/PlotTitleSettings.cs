/*
 * Turns a sheet item into plot-title state and then copies that state onto a plot control's title.
 * A caller first runs the item's Visit overload, which overwrites the title, data-set, input-gate,
 * highlight and rollover properties, and then calls ApplySettings. For histogram and scatter items
 * without a custom title, the axis settings passed to the constructor feed the generated title.
 * Highlight and IsRolloverEnabled use null to mean "bind to the plot surface" rather than a fixed
 * value. Several item types throw NotSupportedException, and the QC item overload leaves the
 * previous state untouched.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Implements ISheetItemVisitor, so one instance collects title state for whichever item
    /// accepts it. The properties keep the values from the last Visit until another Visit runs.
    /// </summary>
    public class PlotTitleSettings : ISheetItemVisitor
    {
        #region Construction

        /// <summary>
        /// Read only when generating histogram titles (x only) and scatter titles (x and y); null
        /// when the parameterless constructor is used.
        /// </summary>
        private AxisSettings XAxis;
        private AxisSettings YAxis;

        /// <summary>
        /// Chains to the two-axis constructor with both axes null, for items whose title does not
        /// come from axis labels.
        /// </summary>
        public PlotTitleSettings()
            : this(null, null)
        {

        }
        /// <summary>
        /// X axis only, which is all a histogram title needs.
        /// </summary>
        public PlotTitleSettings(AxisSettings xAxis)
            : this(xAxis, null)
        {

        }
        /// <summary>
        /// Stores the axes as given; nothing here checks them for null.
        /// </summary>
        public PlotTitleSettings(AxisSettings xAxis, AxisSettings yAxis)
        {
            XAxis = xAxis;
            YAxis = yAxis;
        }
        

        #endregion


        #region Properties

        /// <summary>
        /// Text shown in the data-set part of the title, produced by GenerateDataSetTitleText and
        /// so possibly shortened.
        /// </summary>
        public string DataSetText { get; internal set; }

        /// <summary>
        /// When non-null, ApplySettings marks the data-set text as an error and uses the error
        /// messages as its tooltip.
        /// </summary>
        public InterpreterError DataSetError { get; internal set; }

        /// <summary>
        /// Full data-set name, used as the tooltip only when it differs from DataSetText.
        /// </summary>
        public string DataSetName { get; internal set; }

        /// <summary>
        /// Null makes ApplySettings bind the title's Highlight to the plot surface; true or false
        /// is set directly.
        /// </summary>
        public bool? Highlight { get; set; }

        /// <summary>
        /// Null or empty hides the gate part of the title, because IsInputGateDisplayed is derived
        /// from it.
        /// </summary>
        public string InputGateText { get; private set; }

        public string InputGateToolTip { get; private set; }

        /// <summary>
        /// Decided per item type, in some cases by the QC-sheet user option.
        /// </summary>
        public bool IsDataSetDisplayed { get; private set; }

        public bool IsInputGateDisplayed { get { return !String.IsNullOrEmpty(InputGateText); } }

        public bool IsInputGateValid { get; internal set; }

        /// <summary>
        /// Same null-means-bind rule as Highlight.
        /// </summary>
        public bool? IsRolloverEnabled { get; set; }

        /// <summary>
        /// The title shows if any one of its three parts has content: gate text, title text or a
        /// data set marked for display.
        /// </summary>
        public bool IsTitleVisible
        {
            get { return !String.IsNullOrEmpty(InputGateText) || !String.IsNullOrEmpty(TitleText) || IsDataSetDisplayed; }
        }

        public string TitleText { get; private set; }
        
        #endregion
        

        #region Methods

        /// <summary>
        /// Sets IsInputGateValid and InputGateToolTip. It does not touch InputGateText, so it runs
        /// even when the gate name is hidden.
        /// </summary>
        private void CheckInputGate(Gate inputGate, DataSetRef dataSet)
        {
            // A gate's own validity error takes precedence; the data-set match is checked only
            // when the gate reports none.
            KaluzaMessage error = inputGate != null ? inputGate.IsValid : null;
            if (inputGate != null && error == null)
            {
                if (inputGate.DataSetRef != dataSet)
                {
                    // Example: a gate whose DataSetRef differs from the plot's data set gets a
                    // conflict error naming that gate.
                    error = SheetMessages.InputGateDataSetConflictError(inputGate.Name);
                }
            }

            // Error codes 16017 and 16018 still count as valid, but their message still goes into
            // the tooltip below.
            IsInputGateValid = error == null || error.ErrorCode == 16017 || error.ErrorCode == 16018;

            if (error != null)
            {
                // The tooltip is the error message combined with its code through the
                // Common_ErrorCode resource format.
                InputGateToolTip = String.Format(CultureInfo.CurrentCulture, Resources.Common_ErrorCode, error.Message, error.ErrorCode);
            }
            else
            {
                // With no error, the tooltip shows the gate's full logic; a null gate gives a null
                // tooltip, not the empty string used by the fixed-reset overloads.
                InputGateToolTip = inputGate != null ? inputGate.GetFullGateLogic() : null;
            }
        }

        /// <summary>
        /// Correlation items have no data set or gate in the title, so every such field is reset
        /// and only the item title remains.
        /// </summary>
        public void Visit(CorrelationSheetItem item)
        {
            IsDataSetDisplayed = false;
            DataSetText = null;
            DataSetError = null;
            DataSetName = null;
            Highlight = false;
            InputGateText = null;
            InputGateToolTip = String.Empty;
            IsInputGateValid = true;
            IsRolloverEnabled = false;
            TitleText = item.Title;
        }


        /// <summary>
        /// Sets the plot title property for the Histogram Plot
        /// </summary>
        public void Visit(HistogramPlotSheetItem item)
        {
            // Null defers both values to the plot surface through bindings made in ApplySettings.
            Highlight = null;
            IsRolloverEnabled = null;


            // Owner.Owner is taken as the protocol; DataSetRef and both owners must be non-null or
            // this throws.
            var prot = item.DataSetRef.Owner.Owner;

            // Checks the protocol's currently selected sheet, not a sheet passed in with the item.
            if (prot.Sheets.SelectedSheet.IsQCTemplatePlotSheet)
            {
               if (Settings.Default.User_Options_RemoveQCPlotTitle)
               {
                    IsDataSetDisplayed = false;
                    item.ShowTransformationDescriptionInTitle = false;
               }
               else
               {
                   IsDataSetDisplayed = true;
                   item.ShowTransformationDescriptionInTitle = true;
               }
                  
            }
            else
            {
                // Outside QC template sheets, the item's own flag decides.
                IsDataSetDisplayed = item.ShowDataSetNameInTitle;
            }

            DataSetText = GenerateDataSetTitleText(item.DataSetRef);
            DataSetError = item.DataSetRef.DataSet.DisplayNameError;
            DataSetName = item.DataSetRef.DataSet.Name;

            // When the flag is off, the text is null and the gate part is hidden, though
            // CheckInputGate below still sets validity and tooltip.
            InputGateText = item.ShowInputGateNameInTitle ? GenerateInputGateTitleText(item.InputGate) : null;
            CheckInputGate(item.InputGate, item.DataSetRef);

            if (item.UseCustomTitle)
            {
                TitleText = item.Title;
            }
            else
            {
                // The title comes from XAxis alone; the item's axis data is not read here.
                TitleText = LabelUtilities.GenerateLabel(XAxis, item.ShowTransformationNameInTitle, item.ShowTransformationDescriptionInTitle, item.ShowTransformationScaleInTitle);
            }
        }


        /// <summary>
        /// Sets the plot title property for the CellCycle Plot
        /// </summary>
        public void Visit(CellCyclePlotSheetItem item)
        {
            // Same flow as the histogram, except the item's transformation flags are never changed
            // and the title is always item.Title.
            Highlight = null;
            IsRolloverEnabled = null;


            var prot = item.DataSetRef.Owner.Owner;

            if (prot.Sheets.SelectedSheet.IsQCTemplatePlotSheet)
            {
                if (Settings.Default.User_Options_RemoveQCPlotTitle)
                {
                    IsDataSetDisplayed = false;
                }
                else
                {
                    IsDataSetDisplayed = true;
                }

            }
            else
            {
                IsDataSetDisplayed = item.ShowDataSetNameInTitle;
            }

            DataSetText = GenerateDataSetTitleText(item.DataSetRef);
            DataSetError = item.DataSetRef.DataSet.DisplayNameError;
            DataSetName = item.DataSetRef.DataSet.Name;

            InputGateText = item.ShowInputGateNameInTitle ? GenerateInputGateTitleText(item.InputGate) : null;
            CheckInputGate(item.InputGate, item.DataSetRef);

            TitleText = item.Title;

        }


       /// <summary>
        /// Sets the plot title property for the Information Plot
        /// </summary>
        public void Visit(InformationSheetItem item)
        {
            // Information items get the same fixed no-data, no-gate state as correlation items.
            Highlight = false;
            IsRolloverEnabled = false;
            IsDataSetDisplayed = false;

            DataSetText = null;
            DataSetError = null;
            DataSetName = null;

            InputGateText = null;
            IsInputGateValid = true;
            InputGateToolTip = String.Empty;
          
            TitleText = item.Title;
        }


        /// <summary>
        /// Identical reset to the InformationSheetItem overload.
        /// </summary>
        public void Visit(InformationExSheetItem item)
        {
            Highlight = false;
            IsRolloverEnabled = false;
            IsDataSetDisplayed = false;

            DataSetText = null;
            DataSetError = null;
            DataSetName = null;

            InputGateText = null;
            IsInputGateValid = true;
            InputGateToolTip = String.Empty;

            TitleText = item.Title;
        }


        /// <summary>
        /// Sets the plot title property for the Quality Control Plot
        /// </summary>
        public void Visit(QCSheetItem item)
        {


        }


        /// <summary>
        /// Sets the plot title property for the Overlay Plot
        /// </summary>
        public void Visit(OverlaySheetItem item)
        {
            // Overlay items also get the fixed reset, so their title is item.Title only.
            Highlight = false;
            IsRolloverEnabled = false;
            IsDataSetDisplayed = false;

            DataSetText = null;
            DataSetError = null;
            DataSetName = null;

            InputGateText = null;
            IsInputGateValid = true;
            InputGateToolTip = String.Empty;

            TitleText = item.Title;
        }


        /// <summary>
        /// Sets the plot title property for the Radar Plot
        /// </summary>
        public void Visit(RadarPlotSheetItem item)
        {
            // Same QC-sheet rule and gate handling as the cell cycle overload.
            Highlight = null;
            IsRolloverEnabled = null;

            var prot = item.DataSetRef.Owner.Owner;

            if (prot.Sheets.SelectedSheet.IsQCTemplatePlotSheet)
            {
                if (Settings.Default.User_Options_RemoveQCPlotTitle)
                {
                    IsDataSetDisplayed = false;
                }
                else
                {
                    IsDataSetDisplayed = true;
                }

            }
            else
            {
                IsDataSetDisplayed = item.ShowDataSetNameInTitle;
            }

            DataSetText = GenerateDataSetTitleText(item.DataSetRef);
            DataSetError = item.DataSetRef.DataSet.DisplayNameError;
            DataSetName = item.DataSetRef.DataSet.Name;

            InputGateText = item.ShowInputGateNameInTitle ? GenerateInputGateTitleText(item.InputGate) : null;
            CheckInputGate(item.InputGate, item.DataSetRef);

            TitleText = item.Title;
         
        }


        /// <summary>
        /// Sets the plot title property for the Scatter Plot
        /// </summary>
        public void Visit(ScatterPlotSheetItem item)
        {
            // Follows the histogram flow but builds its title from both axes.
            Highlight = null;
            IsRolloverEnabled = null;


            var prot = item.DataSetRef.Owner.Owner;

            if (prot.Sheets.SelectedSheet.IsQCTemplatePlotSheet)
            {
                if (Settings.Default.User_Options_RemoveQCPlotTitle)
                {
                    IsDataSetDisplayed = false;
                    item.ShowTransformationDescriptionInTitle = false;

                }
                else
                {

                    // On a QC template sheet with titles kept, the item's flag still decides here,
                    // whereas the histogram, cell cycle, radar and tree overloads force it to
                    // true.
                    IsDataSetDisplayed = item.ShowDataSetNameInTitle;
                    item.ShowTransformationDescriptionInTitle = true;
                }
              
            }
            else
            {
                IsDataSetDisplayed = item.ShowDataSetNameInTitle;
            }

            DataSetText = GenerateDataSetTitleText(item.DataSetRef);
            DataSetError = item.DataSetRef.DataSet.DisplayNameError;
            DataSetName = item.DataSetRef.DataSet.Name;

            InputGateText = item.ShowInputGateNameInTitle ? GenerateInputGateTitleText(item.InputGate) : null;
            CheckInputGate(item.InputGate, item.DataSetRef);

            if (item.UseCustomTitle)
            {
                TitleText = item.Title;
            }
            else
            {
                // Both axis labels use the same transformation flags, so the two halves of the
                // title match in style.
                string xAxisTitleComponent = LabelUtilities.GenerateLabel(XAxis, item.ShowTransformationNameInTitle, item.ShowTransformationDescriptionInTitle, item.ShowTransformationScaleInTitle);
                string yAxisTitleComponent = LabelUtilities.GenerateLabel(YAxis, item.ShowTransformationNameInTitle, item.ShowTransformationDescriptionInTitle, item.ShowTransformationScaleInTitle);

                // Compile single-line title for x,y scatter plot
                TitleText = CombineBivariateTitle(xAxisTitleComponent, yAxisTitleComponent);
            }
        }
        

        /// <summary>
        /// Sets the plot title property for the Statistics Plot
        /// </summary>
        public void Visit(StatisticsSheetItem item)
        {
            // No QC-sheet check is made; the item's flag alone decides whether the data set shows.
            Highlight = null;
            IsRolloverEnabled = null;

            IsDataSetDisplayed = item.ShowDataSetNameInTitle;
            DataSetText = GenerateDataSetTitleText(item.DataSetRef);
            DataSetError = item.DataSetRef.DataSet.DisplayNameError;
            DataSetName = item.DataSetRef.DataSet.Name;

            // Statistics items never show an input gate, so gate state is reset without calling
            // CheckInputGate.
            InputGateText = null;
            IsInputGateValid = true;
            InputGateToolTip = String.Empty;

            TitleText = item.Title;
        }


        /// <summary>
        /// Sets the plot title property for the Tree Plot
        /// </summary>
        public void Visit(TreePlotSheetItem item)
        {
            // Same flow as the cell cycle overload.
            Highlight = null;
            IsRolloverEnabled = null;


            var prot = item.DataSetRef.Owner.Owner;

            if (prot.Sheets.SelectedSheet.IsQCTemplatePlotSheet)
            {
                if (Settings.Default.User_Options_RemoveQCPlotTitle)
                {
                    IsDataSetDisplayed = false;
                }
                else
                {
                    IsDataSetDisplayed = true;
                }

            }
            else
            {
                IsDataSetDisplayed = item.ShowDataSetNameInTitle;
            }

            DataSetText = GenerateDataSetTitleText(item.DataSetRef);
            DataSetError = item.DataSetRef.DataSet.DisplayNameError;
            DataSetName = item.DataSetRef.DataSet.Name;

            InputGateText = item.ShowInputGateNameInTitle ? GenerateInputGateTitleText(item.InputGate) : null;
            CheckInputGate(item.InputGate, item.DataSetRef);

            TitleText = item.Title;
        }


        /// <summary>
        /// These item types have no plot title; visiting them with this class throws.
        /// </summary>
        public void Visit(DateTimeSheetItem item)
        {
            throw new NotSupportedException();
        }

        public void Visit(CytoSettingsSheetItem item)
        {
            throw new NotSupportedException();
        }

        public void Visit(ImageSheetItem item)
        {
            throw new NotSupportedException();
        }

        public void Visit(PageNumberSheetItem item)
        {
            throw new NotSupportedException();
        }

        public void Visit(TextSheetItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Call after a Visit overload, since this only copies the stored properties onto the
        /// control's title parts.
        /// </summary>
        public void ApplySettings(PlotControl plotDisplay, bool isTitleWrapped = false)
        {

                plotDisplay.PlotSurface.ShowTitle = IsTitleVisible;
                plotDisplay.PlotSurface.Title.ShowDataSet = IsDataSetDisplayed;
                plotDisplay.PlotSurface.Title.ShowGate = IsInputGateDisplayed;

                plotDisplay.PlotSurface.Title.DataSet.Text = DataSetText;
                // An error replaces the name tooltip with the error messages and flags the text as
                // an error.
                if (DataSetError != null)
                {
                    plotDisplay.PlotSurface.Title.DataSet.IsError = true;
                    plotDisplay.PlotSurface.Title.DataSet.ToolTip = DataSetError.Messages.ToolTip();
                    
                }
                else
                {
                    plotDisplay.PlotSurface.Title.DataSet.IsError = false;
                    // A tooltip is useful only when the shown text differs from the name, such as
                    // after a prefix is stripped; otherwise any local tooltip value is cleared.
                    if (String.IsNullOrEmpty(DataSetName) || DataSetText == DataSetName)
                    {
                        plotDisplay.PlotSurface.Title.DataSet.ClearValue(System.Windows.FrameworkElement.ToolTipProperty);
                    }
                    else
                    {
                        plotDisplay.PlotSurface.Title.DataSet.ToolTip = DataSetName;
                    }

                }

                plotDisplay.PlotSurface.Title.Gate.Text = InputGateText;
                plotDisplay.PlotSurface.Title.Gate.ToolTip = InputGateToolTip;
                plotDisplay.PlotSurface.Title.IsGateValid = IsInputGateValid;
                plotDisplay.PlotSurface.Title.Value.Text = TitleText;

                // When true, the title stays on one line and its full text moves into a tooltip;
                // when false, it wraps and the tooltip is empty.
                if (isTitleWrapped)
                {
                    plotDisplay.PlotSurface.Title.Value.ToolTip = TitleText;
                    plotDisplay.PlotSurface.Title.Value.TextWrapping = System.Windows.TextWrapping.NoWrap;
                }
                else
                {
                    plotDisplay.PlotSurface.Title.Value.ToolTip = String.Empty;
                    plotDisplay.PlotSurface.Title.Value.TextWrapping = System.Windows.TextWrapping.Wrap;
                }


                // Null binds one way to the surface's HighlightProperty, so the title follows the
                // surface; a value sets it once.
                if (Highlight == null)
                {
                    plotDisplay.PlotSurface.Title.BindOneWay(PlotTitle.HighlightProperty, plotDisplay.PlotSurface, PlotSurface.HighlightProperty.Name);
                }
                else
                {
                    plotDisplay.PlotSurface.Title.Highlight = Highlight.Value;
                }

                // Same choice for rollover, between binding to the surface and a fixed value.
                if (IsRolloverEnabled == null)
                {
                    plotDisplay.PlotSurface.Title.BindOneWay(PlotTitle.IsRolloverEnabledProperty, plotDisplay.PlotSurface, PlotSurface.IsRolloverEnabledProperty.Name);
                }
                else
                {
                    plotDisplay.PlotSurface.Title.IsRolloverEnabled = IsRolloverEnabled.Value;
                }

        }

        /// <summary>
        /// Combines the labels from an X axis and a Y axis in a way that gracefully handles one or the other being empty.
        /// </summary>
        /// <param name="xAxisTitleComponent">Label to use for x axis</param>
        /// <param name="yAxisTitleComponent">Label to use for y axis</param>
        private static String CombineBivariateTitle(String xAxisTitleComponent, String yAxisTitleComponent)
        {
            // Example: ("CD4", "") gives "CD4", ("", "") gives the empty string, and two non-empty
            // labels go through the Sheet_BivariateTitleFormat resource.
            String titleText;

            bool xComponentIsNullOrEmpty = String.IsNullOrEmpty(xAxisTitleComponent);
            bool yComponentIsNullOrEmpty = String.IsNullOrEmpty(yAxisTitleComponent);
            if (xComponentIsNullOrEmpty && yComponentIsNullOrEmpty)
            {
                titleText = string.Empty;
            }
            else if (xComponentIsNullOrEmpty)
            {
                titleText = yAxisTitleComponent;
            }
            else if (yComponentIsNullOrEmpty)
            {
                titleText = xAxisTitleComponent;
            }
            else
            {
                titleText = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_BivariateTitleFormat, xAxisTitleComponent, yAxisTitleComponent);
            }

            return titleText;

        }
        /// <summary>
        /// Generates the data set title text.
        /// </summary>
        /// <param name="dataSetRef">The data set reference.</param>
        public static string GenerateDataSetTitleText(DataSetRef dataSetRef)
        {
            // Starts from the reference's own generated text; only the composite case below
            // changes it.
            var dataSetTitle = dataSetRef.GenerateDataSetTitleText;

            // Same owner chain as in the Visit overloads, so the reference must have both owners.
            var prot = dataSetRef.Owner.Owner;

            if (prot.Sheets.SelectedSheet.IsQCTemplatePlotSheet)
            {
                // QC template sheets use the generated title text as it is
            }
            else if (prot != null && prot.IsCompositeProtocol && 
                     Settings.Default.User_Options_RemoveDatasetTitle ||
                     (prot != null && prot.Owner != null && 
                      prot.Owner.ContainerType == ContainerType.Composite &&
                      Settings.Default.User_Options_RemoveDatasetTitle)) 
            {
                // Reached when the RemoveDatasetTitle option is on and either the protocol is
                // composite or its owner is a Composite container. Example: "A: Tube 1" gives pos
                // 1, and 3 < 9, so the text becomes "Tube 1" (the colon and one character after it
                // are dropped).
                int pos = dataSetTitle.IndexOf(":");
                // pos > 0 requires a colon after the first character, and pos + 2 < Length
                // requires text left after the cut; otherwise the title is kept whole.
                if (pos > 0 && pos + 2 < dataSetTitle.Length)
                {
                    dataSetTitle = dataSetTitle.Substring(pos + 2);
                }
            }

            return dataSetTitle;
        }

        /// <summary>
        /// Generates the input gate title text.
        /// </summary>
        /// <param name="inputGate">The input gate.</param>
        public static string GenerateInputGateTitleText(Gate inputGate)
        {
            // A null gate is shown under the Sheet_Ungated resource name rather than left blank.
            string inputGateName = (inputGate != null) ? inputGate.Name : Resources.Sheet_Ungated;

            // The gate name is placed into the Sheet_TitleInputGateFormat resource using
            // current-culture formatting.
            return String.Format(CultureInfo.CurrentCulture, Resources.Sheet_TitleInputGateFormat, inputGateName);
        }


        #endregion
    }
}
