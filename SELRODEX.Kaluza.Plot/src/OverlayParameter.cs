namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;

    using Color = System.Windows.Media.Color;

    /// <summary>
    /// This base class provides common behaviours for overlay plot parameters
    /// </summary>
    public class OverlayParameter : PlotItem, IComputeEngineDataHost, IDisposable
    {
        /// <summary>
        /// Parent plot
        /// </summary>
        private readonly OverlayPlot _Plot;

        /// <summary>
        /// The analysis Id
        /// </summary>
        protected int? _AnalysisId;

        /// <summary>
        /// The gate Id
        /// </summary>
        protected int? _Gate;

        /// <summary>
        /// Smooth curve flag
        /// </summary>
        private bool _Smooth;

        /// <summary>
        /// Filter width
        /// </summary>
        private int _FilterWidth;

        /// <summary>
        /// Clip channels
        /// </summary>
        private bool _ClipChannels;
        
        private bool _IsVisible = true;

        /// <summary>
        /// Fill brush 
        /// </summary>
        private Brush _Fill;

        /// <summary>
        /// Stroke brush 
        /// </summary>
        private Brush _Stroke;

        /// <summary>
        /// The stroke thickness
        /// </summary>
        private double _StrokeThickness;

        /// <summary>
        /// Highlight
        /// </summary>
        private bool _Highlight;

        /// <summary>
        /// Highlight thickness
        /// </summary>
        private double _HighlightThickness;

        /// <summary>
        /// Gate name
        /// </summary>
        protected string _GateName;

        /// <summary>
        /// Show gate name flag
        /// </summary>
        private bool _ShowGateName;

        /// <summary>
        /// DataSetName name
        /// </summary>
        protected string _DataSetName;

        /// <summary>
        /// Errors detected by the database for the DataSet
        /// </summary>
        private InterpreterError _DataSetNameError;

        /// <summary>
        /// Show DataSetName name flag
        /// </summary>
        private bool _ShowDataSetName;

        /// <summary>
        /// The brush pen
        /// </summary>
        private Pen _Pen;

        /// <summary>
        /// X parameter
        /// </summary>
        private readonly AxisParameter _AxisParameter;

        /// <summary>
        /// Y parameter
        /// </summary>
        private readonly AxisParameter _AxisParameterY;

        /// <summary>
        /// The layer Id
        /// </summary>
        protected int? _PlotId;

        /// <summary>
        /// Raw data
        /// </summary>
        private int[] _Data;

        /// <summary>
        /// Histogram data
        /// </summary>
        private HistogramData _HistogramData;

        /// <summary>
        /// Errors have been detected
        /// </summary>
        private readonly PlotErrorContainer _ErrorContainer;

        /// <summary>
        /// Line Style
        /// </summary>
        private DashStyle _LineStyle;

        /// <summary>
        /// The WPF Image
        /// </summary>
        protected Image _Image;

        /// <summary>
        /// Maximum image size
        /// </summary>
        protected int _MaxImageSize;

        /// <summary>
        /// Band information of the plot
        /// </summary>
        protected List<DataBand> _Bands;

        /// <summary>
        /// Band information of the plot (read only)
        /// </summary>
        protected IList<DataBand> _DataBands;

        /// <summary>
        /// Number of color bands created for the plot
        /// </summary>
        public int NumberOfColorBand = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlayParameter"/> class.
        /// </summary>
        /// <param name="plot">
        /// Overlay plot
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="plot"/> is null
        /// </exception>
        internal OverlayParameter(OverlayPlot plot)
        {
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }

            // The constructor order matters: the plot must be stored before its VisibleChanged
            // event, size and MaxImageSize are read below.
            _Plot = plot;
            _ErrorContainer = new PlotErrorContainer();

            // Both axis parameters forward their Changed events through AxisParameterChanged, so
            // an axis edit raises this layer's Changed event.
            _AxisParameter = new AxisParameter();
            _AxisParameter.Changed += AxisParameterChanged;

            _AxisParameterY = new AxisParameter();
            _AxisParameterY.Changed += AxisParameterChanged;

            // Setting the properties rather than the fields runs their change checks, and
            // FilterWidth rejects an invalid default here with ArgumentException.
            Smooth = true;
            FilterWidth = PlotConstants.DefaultMeanFilterWidth;
            ClipChannels = true;

            Fill = PlotBrushes.DefaultHistogramFill;
            Stroke = PlotBrushes.DefaultLineStroke;
            StrokeThickness = PlotConstants.DefaultStrokeThickness;
            HighlightThickness = 1d;
            _LineStyle = DashStyles.Solid;

            // Registration with the data manager happens in the constructor; Dispose(true) is the
            // only place that removes it, so an undisposed layer stays registered.
            ComputeEngineDataManager.Add(this);

            _Plot.VisibleChanged += PlotVisibleChanged;

            // The image is stretched to the plot size; the bitmap written into it can have a
            // different pixel size, and high quality scaling smooths the resize.
            _Image = new Image { Stretch = Stretch.Fill };
            _Image.Width = _Plot.Width;
            _Image.Height = _Plot.Height;
            RenderOptions.SetBitmapScalingMode(_Image, BitmapScalingMode.HighQuality);

            _MaxImageSize = plot.MaxImageSize;

            // Each band is hooked to DataBandChanged as it is added, so any band edit repaints the
            // parent plot; the list holds NumberOfColorBand bands from the start.
            _Bands = new List<DataBand>(NumberOfColorBand);
            for (int i = 0; i < NumberOfColorBand; i++)
            {
                var band = new DataBand();
                AppendDataBand(band);
            }

            // Callers get a read-only view over the same list, so they can edit a band but cannot
            // add or remove bands.
            _DataBands = _Bands.AsReadOnly();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="OverlayParameter"/> class
        /// </summary>
        ~OverlayParameter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose of the instance
        /// </summary>
        /// <param name="disposing">
        /// Dispose of managed resources if disposing is true
        /// </param>
        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing, because unhooking events and deleting compute
            // engine plots touch other managed objects that may already be finalized.
            if (!disposing)
            {
                return;
            }

            // Only the X axis handler is removed here; the Y axis subscription stays in place.
            _AxisParameter.Changed -= AxisParameterChanged;
            _Plot.VisibleChanged -= PlotVisibleChanged;

            DeleteComputeEngineDefinitions();
            ComputeEngineDataManager.Remove(this);
        }

        /// <summary>
        /// Gets the band information
        /// </summary>
        public IList<DataBand> DataBands
        {
            get { return _DataBands; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this plot should
        /// automatically band itself
        /// </summary>
        public bool AutoBand { get; set; }

        /// <summary>
        /// Gets the WPF representation of this plot
        /// </summary>
        public Image Image
        {
            get { return _Image; }
        }

        /// <summary>
        /// Gets the parent plot
        /// </summary>
        public OverlayPlot Plot
        {
            get { return _Plot; }
        }

        /// <summary>
        /// Gets or sets the analysis Id
        /// </summary>
        public int? AnalysisId
        {
            get { return _AnalysisId; }

            set
            {
                if (_AnalysisId == value)
                {
                    return;
                }

                // Changing the analysis deletes the compute engine plot first, because the plot Id
                // belongs to the old analysis and LayerPlot looks it up by both Ids.
                DeleteComputeEngineDefinitions();
                _AnalysisId = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the DataSetName name
        /// </summary>
        public string DataSetName
        {
            get { return _DataSetName; }

            set
            {
                if (_DataSetName == value)
                {
                    return;
                }

                _DataSetName = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the errors detected for the DataSet name
        /// </summary>
        public InterpreterError DataSetNameError
        {
            get { return _DataSetNameError; }

            set
            {
                if (ReferenceEquals(_DataSetNameError, value))
                {
                    return;
                }

                _DataSetNameError = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether plot should show the DataSet name
        /// </summary>
        public bool ShowDataSetName
        {
            get { return _ShowDataSetName; }

            set
            {
                if (_ShowDataSetName == value)
                {
                    return;
                }

                _ShowDataSetName = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the gate Id
        /// </summary>
        public int? Gate
        {
            get { return _Gate; }

            set
            {
                if (_Gate == value)
                {
                    return;
                }

                _Gate = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the gate name
        /// </summary>
        public string GateName
        {
            get { return _GateName; }

            set
            {
                if (_GateName == value)
                {
                    return;
                }

                _GateName = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets the formatted gate name
        /// </summary>
        internal string FormattedGateName
        {
            get
            {
                if (!string.IsNullOrEmpty(GateName))
                {
                    return GateName;
                }

                return PlotConstants.UngatedLabel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this plot should show the gate name
        /// </summary>
        public bool ShowGateName
        {
            get { return _ShowGateName; }

            set
            {
                if (_ShowGateName == value)
                {
                    return;
                }

                _ShowGateName = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets the overlay X parameter
        /// </summary>
        public AxisParameter AxisParameter
        {
            get { return _AxisParameter; }
        }

        /// <summary>
        /// Gets the overlay Y parameter
        /// </summary>
        public AxisParameter AxisParameterY
        {
            get { return _AxisParameterY; }
        }

        /// <summary>
        /// Gets or sets the smooth flag
        /// </summary>
        public bool Smooth
        {
            get { return _Smooth; }

            set
            {
                if (_Smooth == value)
                {
                    return;
                }

                _Smooth = value;
                // Smoothing, filter width and clip settings are baked into the cached histogram,
                // so clearing it forces GetHistogramData to rebuild with the new values.
                _HistogramData = null;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the visibility flag
        /// </summary>
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible == value)
                {
                    return;
                }

                _IsVisible = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the filter width
        /// </summary>
        public int FilterWidth
        {
            get { return _FilterWidth; }

            set
            {
                if (_FilterWidth == value)
                {
                    return;
                }

                // The width is checked before it is stored, so a rejected value leaves the
                // previous width in place.
                if (!Histogram.ValidateFilterWidthValueCallback(value))
                {
                    throw new ArgumentException("Filter width must be an positive odd integer!");
                }

                _FilterWidth = value;
                _HistogramData = null;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the clip channels flag
        /// </summary>
        public bool ClipChannels
        {
            get { return _ClipChannels; }

            set
            {
                if (_ClipChannels == value)
                {
                    return;
                }

                _ClipChannels = value;
                _HistogramData = null;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the fill brush
        /// </summary>
        public Brush Fill
        {
            get { return _Fill; }

            set
            {
                if (Equals(_Fill, value))
                {
                    return;
                }

                _Fill = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the style of the histo line.
        /// </summary>
        public DashStyle LineStyle
        {
            get { return _LineStyle; }
            set
            {
                // A changed dash style clears the cached pen and raises Changed, so the next pen
                // uses the new dash style.
                if (Equals(_LineStyle, value))
                    return;
                _LineStyle = value;
                _Pen = null; // invalidate pen
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the stroke brush
        /// </summary>
        public Brush Stroke
        {
            get { return _Stroke; }

            set
            {
                if (Equals(_Stroke, value))
                {
                    return;
                }

                _Stroke = value;
                // The cached pen captures stroke, thickness, highlight and dash style; clearing it
                // makes the Pen getter build a new one on next use.
                _Pen = null; // invalidate pen
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the stroke thickness
        /// </summary>
        public double StrokeThickness
        {
            get { return _StrokeThickness; }

            set
            {
                if (DoubleUtilities.AreClose(_StrokeThickness, value))
                {
                    return;
                }

                _StrokeThickness = value;
                _Pen = null; // invalidate pen
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OverlayParameter"/> should be highlighted
        /// </summary>
        public bool Highlight
        {
            get { return _Highlight; }

            set
            {
                if (_Highlight == value)
                {
                    return;
                }

                _Highlight = value;
                _Pen = null; // invalidate pen
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the highlight thickness
        /// </summary>
        public double HighlightThickness
        {
            get { return _HighlightThickness; }

            set
            {
                if (DoubleUtilities.AreClose(_HighlightThickness, value))
                {
                    return;
                }

                _HighlightThickness = value;
                _Pen = null; // invalidate pen
                OnChanged();
            }
        }

        /// <summary>
        /// Gets the label
        /// </summary>
        internal string Label
        {
            get
            {
                // The label joins its parts in order: data set name, gate, X label, then Y label;
                // X is set off by a space and Y by " / ". With only axis labels "FL1" and "FL2"
                // the result is "FL1 / FL2".
                var label = new StringBuilder();
                if (ShowDataSetName && !string.IsNullOrEmpty(DataSetName))
                {
                    label.Append(DataSetName);
                }
                if (ShowGateName)
                {
                    if (label.Length > 0)
                    {
                        label.Append(" ");
                    }

                    // The gate part is added whenever ShowGateName is set, falling back to the
                    // ungated label when no gate name is given.
                    label.AppendFormat(PlotConstants.OverlayParameterLabelGateFormat, FormattedGateName);
                }

                if (!string.IsNullOrEmpty(_AxisParameter.Label))
                {
                    if (label.Length > 0)
                    {
                        label.Append(" ");
                    }

                    label.Append(_AxisParameter.Label);
                }

                if (!string.IsNullOrEmpty(_AxisParameterY.Label))
                {
                    if (label.Length > 0)
                    {
                        label.Append(" / ");
                    }
                    label.Append(_AxisParameterY.Label);
                }

                return label.ToString();
            }
        }
        
        /// <summary>
        /// Gets the pen
        /// </summary>
        internal Pen Pen
        {
            get
            {
                if (_Pen == null)
                {
                    // While highlighted, the highlight thickness replaces the stroke thickness
                    // rather than adding to it.
                    var pen = new Pen(Stroke, Highlight ? HighlightThickness : StrokeThickness);
                    pen.DashStyle = _LineStyle;
                    // A frozen pen can be shared across renders and threads without change
                    // tracking; freezing is skipped when the brush cannot be frozen.
                    if (pen.CanFreeze)
                    {
                        pen.Freeze();
                    }

                    _Pen = pen;
                }

                return _Pen;
            }
        }

        /// <summary>
        /// Gets or sets the maximum size of the image
        /// </summary>
        public int MaxImageSize
        {
            get { return _MaxImageSize; }
            // Setting this does not raise Changed; the new size reaches the compute engine only on
            // the next definitions update.
            set { _MaxImageSize = value; }
        }

        /// <summary>
        /// Gets the layer Id
        /// </summary>
        internal int? PlotId
        {
            get { return _PlotId; }
        }

        /// <summary>
        /// Gets the corresponding compute engine plot from the container
        /// </summary>
        protected IComputeEnginePlot LayerPlot
        {
            get { return ComputedPlot.GetPlot(_AnalysisId, _PlotId); }
        }

        /// <summary>
        /// Gets a value indicating whether errors have been detected
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _ErrorContainer.HasErrors;
            }
        }

        /// <summary>
        /// Gets the detected errors
        /// </summary>
        public IEnumerable<KaluzaException> Errors
        {
            get
            {
                return _ErrorContainer.Errors;
            }
        }

        /// <summary>
        /// Verify if the plot contains all valid infromation to be sent
        /// to compute engine.
        /// </summary>
        /// <returns>
        /// List of KaluzaMessage items
        /// </returns>
        protected internal virtual IEnumerable<KaluzaMessage> IsValid()
        {
            List<KaluzaMessage> messages = null;
            // Messages stay null when everything is valid, so callers must accept a null result as
            // meaning no problems.
            if (!ComputedPlot.IsValidGateId(AnalysisId, Gate))
            {
                messages = new List<KaluzaMessage>
                {
                    PlotMessages.GetInvalidInputGateError(_DataSetName, _GateName)
                };
            }

            IsValidAxisParameter(ref messages, _AxisParameter, "X");
            return messages;
        }

        /// <summary>
        /// Adds an error for an invalid axis, creating the list only when the first message is
        /// needed; options is the axis name shown in the message.
        /// </summary>
        protected void IsValidAxisParameter(ref List<KaluzaMessage> messages, AxisParameter axisParameter, string options)
        {
             if (!axisParameter.IsValid(AnalysisId))
            {
                if (messages == null)
                {
                    messages = new List<KaluzaMessage>();
                }

                var parameterLabel = options + " : " + axisParameter.Label;
                messages.Add(PlotMessages.GetInvalidParameterError(_DataSetName, parameterLabel));
            }
        }

        /// <summary>
        /// Gets the histogram data
        /// </summary>
        /// <param name="axisScale">
        /// Axis scale transform
        /// </param>
        /// <param name="scaleMargin">
        /// Compute engine margin information
        /// </param>
        /// <returns>
        /// The <see cref="HistogramData"/>
        /// </returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Keep the existing API.")]
        internal HistogramData GetHistogramData(BinScale axisScale, double scaleMargin)
        {
            // The cached histogram is reused only while the scale mode and margin are unchanged;
            // settings changes clear it elsewhere.
            var isPercentScale = axisScale == BinScale.Percent;

            var isPercentMaxScale = axisScale == BinScale.PercentMax;

            // With no raw data there is nothing to draw, so any stale histogram is dropped and
            // null is returned.
            if (_Data == null)
            {
                _HistogramData = null;
            }
            else if (_HistogramData == null ||
                     _HistogramData.IsPercentScale != isPercentScale ||
                     _HistogramData.IsPercentMaxScale != isPercentMaxScale ||
                     !DoubleUtilities.AreClose(_HistogramData.AxisScaleMargin, scaleMargin))
            {
                _HistogramData = new HistogramData
                    {
                        ClipChannels = _ClipChannels,
                        FilterWidth = _FilterWidth,
                        IsPercentScale = isPercentScale,
                        IsPercentMaxScale = isPercentMaxScale,
                        Smooth = _Smooth,
                        AxisScaleMargin = scaleMargin
                    };

                // The histogram copies the current settings at build time and then loads the raw
                // counts.
                _HistogramData.Load(_Data);
            }

            return _HistogramData;
        }

        /// <summary>
        /// Axis changed
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// EventArgs
        /// </param>
        protected void AxisParameterChanged(object sender, EventArgs e)
        {
            OnChanged(e);
        }

        /// <summary>
        /// Called when the visibility of Plot changed
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void PlotVisibleChanged(object sender, EventArgs e)
        {
            var handler = VisibleChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Create the Plot
        /// </summary>
        private void CreateComputeEnginePlotDefinition()
        {
            CreatePlot();
        }

        /// <summary>
        /// Create compute engine plot.
        /// </summary>
        protected virtual void CreatePlot()
        {
            IComputeEnginePlot plot = LayerPlot;
            if (plot != null)
            {
                return;
            }

            // A plot is created only if none exists for the current analysis and Id, so repeated
            // updates reuse one compute engine plot.
            plot = ComputedPlot.CreatePlot(_AnalysisId,
                                           ComputeEnginePlotType.Histogram,
                                           PlotConstants.DefaultHistogramBinCount);
            // A null plot means the engine could not create it; this is raised as an exception,
            // not a false result.
            if (plot == null)
            {
                throw new InvalidOperationException();
            }

            // The Id is stored before registration so LayerPlot can find this plot on later calls.
            _PlotId = plot.Id;

            ComputeEngineDataManager.Add(plot, this);
        }

        /// <summary>
        /// Dispose of the instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsComputeEngineVisible
        {
            get { return _Plot.IsComputeEngineVisible; }
        }

        public bool IsUserInterfaceVisible
        {
            get { return _Plot.IsUserInterfaceVisible; }
        }

        public bool IsExport
        {
            get { return _Plot.IsExport; }
        }

        /// <summary>
        /// Clear errors
        /// </summary>
        public void ClearErrors()
        {
            _ErrorContainer.Clear(_Plot);
        }

        /// <summary>
        /// Returns whether the plot is waiting result
        /// </summary>
        public bool IsWaittingAsynResult
        {
            get
            {
                // This layer never reports a pending asynchronous result.
                return false;
            }
        }

        /// <summary>
        /// Invalidate plot data
        /// </summary>
        public void InvalidateData()
        {
            _Plot.Invalidate();
            OnChanged();
        }

        /// <summary>
        /// Update, create or delete compute engine data
        /// </summary>
        /// <returns>
        /// Whether the update succeeded or not
        /// </returns>
        public bool UpdateComputeEngineDefinitions()
        {
            // Invalid axis or gate stops the update before any compute engine plot is created.
            if (!IsValidAxisParameter())
            {
                return false;
            }

            CreateComputeEnginePlotDefinition();
            return UpdateComputeEngineDefinitionsInternal();
        }

        /// <summary>
        /// Create plot definitions and send them to compute engine
        /// </summary>
        /// <returns>
        /// Whether the creating the plot succeeded or not
        /// </returns>
        protected virtual bool UpdateComputeEngineDefinitionsInternal()
        {
            return UpdateAxisAndInputGate();
        }

        protected virtual bool UpdateAxisAndInputGate()
        {
            _AxisParameter.UpdateAxis(LayerPlot, 0);
            return ComputedPlot.SetComputeEnginePlotGate(_AnalysisId, _PlotId, _Gate);
        }

        protected virtual bool IsValidAxisParameter()
        {
            if (!_AxisParameter.IsValid(_AnalysisId) || !ComputedPlot.IsValidGateId(_AnalysisId, _Gate))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Remove all compute engine definitions.
        /// </summary>
        public void DeleteComputeEngineDefinitions()
        {
            // The plot is read before the Id is cleared, since LayerPlot needs the Id; cached data
            // is dropped even when no plot exists.
            IComputeEnginePlot plot = LayerPlot;
            _PlotId = null;
            _Data = null;
            _HistogramData = null;

            if (plot == null)
            {
                return;
            }

            ComputeEngineDataManager.Remove(plot);
            // The plot is deleted under the analysis Id it is attached to, which may differ from
            // the current _AnalysisId after a change.
            ComputedPlot.DeletePlot(plot.Protocol.Analysis.Id, plot.Id);
        }


        /// <summary>
        /// Handle compute engine completed event
        /// </summary>
        /// <param name="e">
        /// Event arguments
        /// </param>
        public void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            HandleComputeEngineDataCompleted(e);
        }

        /// <summary>
        /// Handle the compute engine completed event
        /// </summary>
        /// <param name="e">
        /// event arguments
        /// </param>
        protected virtual void HandleComputeEngineDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            // New raw data invalidates the cached histogram, which is rebuilt on the next
            // GetHistogramData call.
            _Data = e.GetData();
            _HistogramData = null;
        }

        /// <summary>
        /// Adjust a new band to the plot
        /// </summary>
        /// <param name="band">
        /// New data band for the plot
        /// </param>
        private void AppendDataBand(DataBand band)
        {
            _Bands.Add(band);
            band.Changed += DataBandChanged;
        }

        /// <summary>
        /// Band information has changed
        /// </summary>
        /// <param name="sender">The band whose changed.</param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void DataBandChanged(object sender, EventArgs e)
        {
            // repaint of the image will make the painting of the axes etc.
            this.Plot.Invalidate();
        }

        /// <summary>
        /// Handle unhandled compute engine errors
        /// </summary>
        /// <param name="ex">
        /// Unhandled exception
        /// </param>
        public void OnComputeEngineUnhandledError(Exception ex)
        {
            // Unhandled engine errors are collected per plot and exposed through HasErrors and
            // Errors.
            _ErrorContainer.Add(_Plot, ex);
        }

        /// <summary>
        /// Invoked when visibility changed
        /// </summary>
        public event EventHandler VisibleChanged;
    }
}
