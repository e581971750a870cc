namespace SELRODEX.Kaluza.Compute
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Define device error, equivalent to ComputeDE_ENG_..
    /// </summary>
    public enum DeviceError
    {
        /// <summary>
        /// 0
        /// </summary>
        Success = 0,

        /// <summary>
        /// 1
        /// </summary>
        MemoryAllocationFailure = 1,

        /// <summary>
        /// 2
        /// </summary>
        OutOfGates = 2,

        /// <summary>
        /// 3
        /// </summary>
        SingularSpilloverMatrix = 3,

        /// <summary>
        /// 4
        /// </summary>
        RadarPlotAxesLimitReached = 4,

        /// <summary>
        /// 5
        /// </summary>
        ColorPrecedenceOverflow = 5,

        /// <summary>
        /// 200
        /// </summary>
        Failure = 200,

        /// <summary>
        /// 201
        /// </summary>
        NotImplemented = 201,

        /// <summary>
        /// 202
        /// </summary>
        ColorPrecedenceError = 202,

        /// <summary>
        /// 203
        /// </summary>
        ColorBandError = 203,

        /// <summary>
        /// 204
        /// </summary>
        GeometricEntityContainerError = 204,

        /// <summary>
        /// 205
        /// </summary>
        BooleanExpressionError = 205,

        /// <summary>
        /// 206
        /// </summary>
        EventContainerAllocationError = 206,

        /// <summary>
        /// 207
        /// </summary>
        PlotContainerAllocationError = 207,

        /// <summary>
        /// 208
        /// </summary>
        GateContainerAllocationError = 208,

        /// <summary>
        /// 209
        /// </summary>
        StatisticsContainerAllocationError = 209,

        /// <summary>
        /// 210
        /// </summary>
        AppendDataOverflow = 210,

        /// <summary>
        /// 211
        /// </summary>
        CudaHardwareNotCompatible = 211,

        /// <summary>
        /// 212
        /// </summary>
        DeleteProtocolError = 212,

        /// <summary>
        /// 213
        /// </summary>
        CudaConstantMemoryError = 213,

        /// <summary>
        /// 214
        /// </summary>
        CudaMemoryManagerOperationFailure = 214,

        /// <summary>
        /// 215
        /// </summary>
        PackDataFailed = 215,

        /// <summary>
        /// 216
        /// </summary>
        ComputeEngineCreationFailure = 216,

        /// <summary>
        /// 218
        /// </summary>
        PlotCreationFailed = 218,

        /// <summary>
        /// 219
        /// </summary>
        DeletePlotError = 219,

        /// <summary>
        /// 220
        /// </summary>
        ContourExtractionFailed = 220,

        /// <summary>
        /// 221
        /// </summary>
        TreePlotFullMaskCreationFailed = 221,

        /// <summary>
        /// 222
        /// </summary>
        TreePlotFailed = 222,

        /// <summary>
        /// 223
        /// </summary>
        ScatterPlotFailed = 223,

        /// <summary>
        /// 224
        /// </summary>
        HistogramFailed = 224,

        /// <summary>
        /// 225
        /// </summary>
        DensityPlotFailed = 225,

        /// <summary>
        /// 226
        /// </summary>
        RadarPlotFailure = 226,

        /// <summary>
        /// 227
        /// </summary>
        PlotWrongParameter = 227,

        /// <summary>
        /// 228
        /// </summary>
        PlotSetSizeWrongParameter = 228,

        /// <summary>
        /// 229
        /// </summary>
        GateNotFound = 229,

        /// <summary>
        /// 230
        /// </summary>
        GateCreationFailed = 230,

        /// <summary>
        /// 231
        /// </summary>
        GatePackingFailed = 231,

        /// <summary>
        /// 232
        /// </summary>
        DeleteGateError = 232,

        /// <summary>
        /// 233
        /// </summary>
        TruthTableInconsistent = 233,
        
        /// <summary>
        /// 234
        /// </summary>
        SetTruthTableError = 234,

        /// <summary>
        /// 235
        /// </summary>
        LinearGateFailure = 235,

        /// <summary>
        /// 236
        /// </summary>
        LinearGateKernelFailure = 236, 

        /// <summary>
        /// 237
        /// </summary>
        RectangularGateFailure = 237,

        /// <summary>
        /// 238
        /// </summary>
        RectangularGateKernelFailure = 238,

        /// <summary>
        /// 239
        /// </summary>
        EllipticalGateFailure = 239,

        /// <summary>
        /// 240
        /// </summary>
        EllipticalGateKernelFailure = 240,

        /// <summary>
        /// 241
        /// </summary>
        PolygonalGateFailure = 241,

        /// <summary>
        /// 242
        /// </summary>
        PolygonalGateKernelFailure = 242,

        /// <summary>
        /// 243
        /// </summary>
        GatingFailed = 243,

        /// <summary>
        /// 244
        /// </summary>
        RemoveInvalidBitsFromEventGateBufferFailed = 244,

        /// <summary>
        /// 245
        /// </summary>
        RebuildEventColorPrecedenceBufferFailed = 245,

        /// <summary>
        /// 246
        /// </summary>
        GateWrongParameter = 246,

        /// <summary>
        /// 247
        /// </summary>
        LoadDataFail = 247,

        /// <summary>
        /// 248
        /// </summary>
        LoadSpilloverMatrixFailed = 248,

        /// <summary>
        /// 249
        /// </summary>
        LoadSpilloverMapFailed = 249,

        /// <summary>
        /// 250
        /// </summary>
        CompensationMatrixIsNull = 250,

        /// <summary>
        /// 251
        /// </summary>
        CompensationFailed = 251,

        /// <summary>
        /// 252
        /// </summary>
        CompensationParametersNotMatch = 252,

        /// <summary>
        /// 253
        /// </summary>
        ReverseTransformationKernelFailed = 253,

        /// <summary>
        /// 254
        /// </summary>
        SpilloverMatrixNotSquare = 254,

        /// <summary>
        /// 255
        /// </summary>
        LoadReverseTransformationDataFailed = 255,

        /// <summary>
        /// 256
        /// </summary>
        ReverseCompensationKernelFailed = 256,

        /// <summary>
        /// 257
        /// </summary>
        DeleteCompensationMatrixFailed = 257,

        /// <summary>
        /// 258
        /// </summary>
        StatisticsWrongParameter = 258,

        /// <summary>
        /// 259
        /// </summary>
        DeleteStatisticsError = 259,

        /// <summary>
        /// 260
        /// </summary>
        StatisticsComputationFailed = 260,

        /// <summary>
        /// 261
        /// </summary>
        StatNoFound = 261,

        /// <summary>
        /// 262
        /// </summary>
        StatInputGateNoFound = 262,

        /// <summary>
        /// 263
        /// </summary>
        StatRegistrationFailed = 263,

        /// <summary>
        /// 264
        /// </summary>
        CudaStatsKernelFailed = 264,

        /// <summary>
        /// 265
        /// </summary>
        StatsPackingFailed = 265,

        /// <summary>
        /// 266
        /// </summary>
        WrongParameter = 266,

        /// <summary>
        /// 267
        /// </summary>
        AxisWrongParameter = 267,

        /// <summary>
        /// 268
        /// </summary>
        ParameterNotSet = 268,

        /// <summary>
        /// 269
        /// </summary>
        BisectionFindingBracketsFailed = 269,

        /// <summary>
        /// 270
        /// </summary>
        BisectionSolvingFailed = 270,

        /// <summary>
        /// 271
        /// </summary>
        CudaRecomputeAllPlotsError = 271,

        /// <summary>
        /// 272
        /// </summary>
        CudaDriverNotCompatible = 272,

        /// <summary>
        /// 273
        /// </summary>
        RadarRectangularGateKernelFailure = 273,

        /// <summary>
        /// 274
        /// </summary>
        RadarEllipticalGateKernelFailure = 274,

        /// <summary>
        /// 275
        /// </summary>
        RadarPolygonalGateKernelFailure = 275,

        /// <summary>
        /// 276
        /// </summary>
        DataRetrievalFailed = 276,

        /// <summary>
        /// 277
        /// </summary>
        MaximumParametersAllowedExceeded = 277,

        /// <summary>
        /// 278
        /// </summary>
        ExecutionTimeout = 278,
    }

    /// <summary>
    /// Defines the compute engine.
    /// </summary>
    public interface IComputeEngine : IComputeEngineItem
    {
        /// <summary>
        /// gets the compute engine type.
        /// </summary>
        /// <value>
        /// The type of the engine.
        /// </value>
        ComputeEngineType EngineType { get; }

        /// <summary>
        /// Gets the name of the hardware.
        /// </summary>
        /// <value>
        /// The name of the hardware.
        /// </value>
        string HardwareName { get; }

        /// <summary>
        /// gets the driver version.
        /// </summary>
        /// <value>
        /// The driver version.
        /// </value>
        string DriverVersion { get; }

        /// <summary>
        /// gets the minimum driver version.
        /// </summary>
        /// <value>
        /// The minimum driver version.
        /// </value>
        string MinimumDriverVersion { get; }

        /// <summary>
        /// gets the stored analyses.
        /// </summary>
        /// <value>
        /// The analyses.
        /// </value>
        IComputeEngineContainer<IComputeEngineAnalysis> Analyses { get; }

        /// <summary>
        /// Creates the analysis.
        /// </summary>
        /// <param name="parameterCount">The parameter count.</param>
        /// <param name="maxEventCount">The maximum event count.</param>
        /// <returns>the analysis object.</returns>
        IComputeEngineAnalysis CreateAnalysis(int parameterCount, int maxEventCount);

        /// <summary>
        /// Occurs when [synchronize].
        /// </summary>
        event EventHandler Synchronize;

        /// <summary>
        /// Called when [synchronize].
        /// </summary>
        void OnSynchronize();

        /// <summary>
        /// gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        bool IsBusy
        {
            // The getter's result is marshalled as a one-byte value, not the default four-byte
            // Win32 BOOL, so it matches a native one-byte bool. Callers can poll this while
            // waiting on the engine; BusyChanged reports the same state as an event.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is acqusition.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is acqusition; otherwise, <c>false</c>.
        /// </value>
        bool IsAcqusition
        {
            // The getter returns IsAcqusition as a single byte. If this attribute is removed, a
            // native one-byte bool would be read as a four-byte BOOL and the extra bytes would be
            // read as well.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The setter's incoming value is also marshalled as one byte. The getter and setter
            // must use the same width so that a value written can be read back unchanged across
            // the boundary.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Waits the specified priority.
        /// </summary>
        /// <param name="priority">The priority.</param>
        void Wait(DispatcherPriority priority);

        /// <summary>
        /// Waits this instance.
        /// </summary>
        void Wait();

        /// <summary>
        /// Occurs when [busy changed].
        /// </summary>
        event EventHandler<ComputeEngineBusyChangedEventArgs> BusyChanged;

        /// <summary>
        /// Occurs when [unhandled error].
        /// </summary>
        event EventHandler<ComputeEngineUnhandledErrorEventArgs> UnhandledError;
    }

    /// <summary>
    /// defines the analysis held by a compute engine.
    /// </summary>
    public interface IComputeEngineAnalysis : IComputeEngineContainerItem
    {
        /// <summary>
        /// Gets the engine.
        /// </summary>
        /// <value>
        /// The engine.
        /// </value>
        IComputeEngine Engine { get; }

        /// <summary>
        /// Gets the data set.
        /// </summary>
        /// <value>
        /// The data set.
        /// </value>
        IComputeEngineDataSet DataSet { get; }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        IComputeEngineProtocol Protocol { get; }

        /// <summary>
        /// Exports the data.based on events associated to the specified gate.
        /// </summary>
        /// <param name="gateId">The gate identifier to specify the range of events to be exported
        /// if gateId is 0, all events will be exported.</param>
        /// <param name="compensated">if set to <c>true</c> the values are exported after being compensated.</param>
        /// <param name="exporter">A function to deliver exported data back to caller(asynchronously).</param>
        /// <param name="tag">The state of record</param>
        void ExportDataAsync(int gateId, [MarshalAs(UnmanagedType.U1)] bool compensated, Func<float[,], bool> exporter, object tag);

        /// <summary>
        /// Occurs when [export data completed].
        /// </summary>
        event EventHandler<ComputeEngineExportDataCompletedEventArgs> ExportDataCompleted;

        /// <summary>
        /// Occurs when [data range changed].
        /// </summary>
        event EventHandler DataRangeChanged;
    }

    /// <summary>
    /// Defines the axis of a protocol item.
    /// </summary>
    public interface IComputeEngineAxis : IComputeEngineItem
    {
        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="value">index of the parameter to set.</param>
        /// <returns>void.</returns>
        void SetParameter(int value);

        /// <summary>
        /// Sets the axis transformation.
        /// </summary>
        /// <param name="type">The transformation type.</param>
        /// <param name="coefficients">The coefficients needed for the specified transformation:
        /// <list type="bullet">
        /// <item>ComputeEngineTransformationType_LOG: [decades, start][1KD, 0.0f]</item>
        /// <item>ComputeEngineTransformationType_INVSINH: [cofactor][10.f]</item>
        /// <item>ComputeEngineTransformationType_LOGICLE: [w, maxt, posd, negd][0.0f, 262144.f, 4.33f, 4.33f]</item>
        /// <item>ComputeEngineTransformationType_LINEAR [slope offset][1.f 0.f]</item>
        /// </list></param>
        /// <returns>void.</returns>
        void SetTransformation(ComputeEngineTransformationType type, IList<double> coefficients);

        /// <summary>
        /// Sets the axis angle.
        /// </summary>
        /// <param name="value">The angle value.</param>
        void SetAngle(double value);

        /// <summary>
        /// Sets the axis radius.
        /// </summary>
        /// <param name="value">The axis radius value.</param>
        void SetRadius(double value);

        /// <summary>
        /// Sets the axis unit scale.
        /// </summary>
        /// <param name="value">The axis unit scale value.</param>
        void SetUnitScale(double value);
    }

    /// <summary>
    /// Defines the color algorithm of a plot.
    /// </summary>
    public interface IComputeEngineColorAlgorithm : IComputeEngineItem
    {
        /// <summary>
        /// Sets the algorithm.
        /// </summary>
        /// <param name="value">The algorithm.</param>
        /// <returns>void.</returns>
        void SetAlgorithm(ComputeEngineColorAlgorithmType value);

        /// <summary>
        /// Gets the color bands.
        /// </summary>
        /// <value>
        /// The color bands.
        /// </value>
        IComputeEngineList<IComputeEngineColorBand> ColorBands { get; }

        /// <summary>
        /// Sets the auto mode.
        /// </summary>
        /// <param name="value">if set to <c>true</c> then auto mode is enabled.</param>
        /// <returns>void.</returns>
        void SetAutoMode([MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Sets the contour mode.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <returns>void.</returns>
        void SetContourMode([MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Sets the background.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>void.</returns>
        void SetBackground(ComputeEngineContourBackground value);

        /// <summary>
        /// Sets the color event.
        /// </summary>
        /// <param name="bColorEvent">if set to <c>true</c> then color events.</param>
        /// <param name="iListCnt">The i list count.</param>
        /// <param name="enableGateList">The enable gate list.</param>
        /// <returns>void.</returns>
        void SetColorEvent([MarshalAs(UnmanagedType.U1)] bool bColorEvent, int iListCnt, IList<int> enableGateList);
    }

    /// <summary>
    /// Defines the color band of a color algorithm.
    /// </summary>
    public interface IComputeEngineColorBand
    {
        /// <summary>
        /// Sets the color.
        /// </summary>
        /// <param name="value">The color.</param>
        /// <returns>void.</returns>
        void SetColor(int value);

        /// <summary>
        /// Sets the threshold.
        /// </summary>
        /// <param name="value">The threshold.</param>
        /// <returns>void.</returns>
        void SetThreshold(double value);
    }

    /// <summary>
    /// Defines the item stored in a container.
    /// </summary>
    public interface IComputeEngineContainerItem : IComputeEngineItem
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        int Id { get; }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        object Tag { get; set; }

        /// <summary>
        /// occurs when this instance is changed.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// occurs when [unhandled error].
        /// </summary>
        event EventHandler<ComputeEngineUnhandledErrorEventArgs> UnhandledError;
    }

    /// <summary>
    /// Defines the container of items accessed by identifier.
    /// </summary>
    /// <typeparam name="T">generic type.</typeparam>
    public interface IComputeEngineContainer<T>
    {
        /// <summary>
        /// gets the element with the specified identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <value>
        /// The <see cref="T"/>.
        /// </value>
        T this[int identifier] { get; }

        /// <summary>
        /// gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        int Count { get; }

        /// <summary>
        /// determines whether the container contains an element with the specified identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>bool true if the container contains the element which has the specified identifier, otherwise false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool Contains(int identifier);

        /// <summary>
        /// Removes the specified identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>bool true if the container comtains the element with the identifier, else false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool Remove(int identifier);

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>IEnumerator object that can be used to iterate through the collection object.</returns>
        IEnumerator<T> GetEnumerator();
    }

    /// <summary>
    /// Defines the contour edge
    /// </summary>
    public interface IComputeEngineContourEdge
    {
        /// <summary>
        /// Gets the p0 <see cref="Point"/> .
        /// </summary>
        /// <value>
        /// The p0 <see cref="Point"/>.
        /// </value>
        Point P0 { get; }

        /// <summary>
        /// Gets the p1 <see cref="Point"/> .
        /// </summary>
        /// <value>
        /// The p1 <see cref="Point"/>.
        /// </value>
        Point P1 { get; }

        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        int Level { get; }
    }

    /// <summary>
    /// Defines the following interface
    /// </summary>
    /// <see cref=" IComputeEngineItem"/>
    public interface IComputeEngineDataSet : IComputeEngineItem
    {
        /// <summary>
        /// Gets the analysis which this data set belongs to.
        /// </summary>
        /// <value>
        /// The analysis.
        /// </value>
        IComputeEngineAnalysis Analysis { get; }

        /// <summary>
        /// Gets the number of parameters which data set contains.
        /// </summary>
        /// <value>
        /// The parameter count.
        /// </value>
        int ParameterCount { get; }

        /// <summary>
        /// Gets the number of events hold by dataset at the moment of the call.
        /// </summary>
        /// <value>
        /// The event count.
        /// </value>
        int EventCount { get; }

        /// <summary>
        /// gets or sets the count of the customize parameter.
        /// </summary>
        /// <value>
        /// The customized parameter count.
        /// </value>
        int CustomizedParamCount { get; set; }

        /// <summary>
        /// Gets the maximum number of events which can be hold by dataset.
        /// </summary>
        /// <value>
        /// The maximum event count.
        /// </value>
        int MaxEventCount { get; }

        /// <summary>
        /// Appends the data set with the specified rows of integer values.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>void.</returns>
        /// <remarks>
        /// Number of columns are determined by the parameter count. For example if the pameter count is 5,
        /// then 5 integers should be passed.
        /// </remarks>
        void AppendData(ICollection<int[]> data);

        /// <summary>
        /// Appends the data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="rows">The rows.</param>
        void AppendData(double[,] data, int rows);

        /// <summary>
        /// Appends the data.
        /// </summary>
        /// <param name="data">The data.</param>
        void AppendData(double[,] data);

        /// <summary>
        /// Sets the parameter resolutions.
        /// </summary>
        /// <param name="values">that index of this list indicates the index of parameter,
        /// and element with same index indicates resolution value of this parameter.</param>
        void SetParameterResolutions(IList<double> values);

        /// <summary>
        /// Sets the reverse transformation.
        /// </summary>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <param name="coefficient1">The coefficient1.</param>
        /// <param name="coefficient2">The coefficient2.</param>
        /// <param name="dataRange">The data range.</param>
        void SetReverseTransformation(int parameterIndex, double coefficient1, double coefficient2, double dataRange);

        /// <summary>
        /// Sets the reverse compensation matrix.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        void SetReverseCompensationMatrix(double[,] matrix);

        /// <summary>
        /// Sets the circular buffer mode.
        /// </summary>
        /// <param name="value">if set to <c>true</c> then circular buffer mode.</param>
        void SetCircularBufferMode([MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Sets the circular buffer size.
        /// </summary>
        /// <param name="value">The value.</param>
        void SetCircularBufferSize(int value);

        /// <summary>
        /// Clears all exists events carried by this dataset.
        /// </summary>
        void ClearData();

        /// <summary>
        /// Sets the event data of the specified customized parameter.
        /// </summary>
        /// <param name="engineIndex">Index of the engine.</param>
        /// <param name="data">The data.</param>
        /// <param name="iStartIndex">Index of the i start.</param>
        /// <returns>void.</returns>
        void SetCustomizedParameterEventData(int engineIndex, float[] data, uint iStartIndex);

        /// <summary>
        /// Gets the parameter data.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="iStartIndex">Start index of the array to get.</param>
        /// <param name="iEndIndex">End index of the array to get.</param>
        /// <returns>the parameter data.</returns>
        ParameterData GetParameterData(string paramName, uint iStartIndex, uint iEndIndex);

        /// <summary>
        /// Adds the customized parameters.
        /// </summary>
        /// <param name="formulaMap">The formula map.</param>
        /// <param name="engineMap">The engine map.</param>
        void AddCustomizedParameters(object[,] formulaMap, object[,] engineMap);

        /// <summary>
        /// Calculates the customized parameter event data.
        /// </summary>
        /// <param name="engineIndex">Index of the engine.</param>
        /// <param name="istartIndex">Start index of the array to get.</param>
        /// <param name="iEndIndex">End index of the array to get.</param>
        void CalculateCustomizedParameterEventData(int engineIndex, uint istartIndex, uint iEndIndex);

        /// <summary>
        /// Registers the customized parameter callBack.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        /// <param name="updater">The updater.</param>
        void RegisterCustomizedParameterCallBack(IParameterFormulaEvaluate evaluator, ICustomizedParameterUpdate updater);

        /// <summary>
        /// Updates the data range.
        /// </summary>
        void UpdateDataRange();

        /// <summary>
        /// Computes the range of the set of events asynchronously if specified.
        /// </summary>
        /// <returns>bool true if succeeded, otherwise false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool OnUpdateDataRangeCompleted();
    }

    /// <summary>
    /// Defines the gate of a protocol.
    /// </summary>
    public interface IComputeEngineGate : IComputeEngineProtocolItem
    {
        /// <summary>
        /// gets the gate's type.
        /// </summary>
        /// <value>
        /// <see cref="ComputeEngineGateType" />.
        /// </value>
        ComputeEngineGateType GateType { get; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        int Color { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is color precedence enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is color precedence enabled; otherwise, <c>false</c>.
        /// </value>
        bool IsColorPrecedenceEnabled
        {
            // The colour precedence flag is read as a one-byte bool, matching the U1 convention
            // used on every bool in these contracts.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // Writing this flag passes one byte. Keep it paired with the getter's U1 so both
            // directions agree on size.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// sets a collection of point which describes a linear, rectangular, elliptical or Polygonal gate's geometry.
        /// </summary>
        /// <param name="points">A collection of points's geometric shapes.</param>
        /// <returns>void.</returns>
        void SetGeometry(ICollection<Point> points);

        /// <summary>
        /// sets the elliptical gate geometry.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="horizontal">The horizontal.</param>
        /// <param name="vertical">The vertical.</param>
        /// <param name="angle">The angle.</param>
        void SetGeometry(Point center, double horizontal, double vertical, double angle);

        /// <summary>
        /// sets the rectangular gate geometry.
        /// </summary>
        /// <param name="minX">The min x.</param>
        /// <param name="maxX">The max x.</param>
        /// <param name="minY">The min y.</param>
        /// <param name="maxY">The max y.</param>
        void SetGeometry(double minX, double maxX, double minY, double maxY);

        /// <summary>
        /// sets the Linear gate geometry.
        /// </summary>
        /// <param name="minX">The min x.</param>
        /// <param name="maxX">The max x.</param>
        void SetGeometry(double minX, double maxX);

        /// <summary>
        /// Sets the min terms.
        /// </summary>
        /// <param name="gateIds">The gate ids.</param>
        /// <param name="masks">The masks.</param>
        /// <param name="patterns">The patterns.</param>
        /// <param name="isInput">if set to <c>true</c> [is input].</param>
        /// <param name="revision">The revision.</param>
        void SetMinTerms(
            int[] gateIds, int[] masks, int[] patterns, [MarshalAs(UnmanagedType.U1)] bool isInput, int revision);

        /// <summary>
        /// Gets the minimum terms revision.
        /// </summary>
        /// <value>
        /// The minimum terms revision.
        /// </value>
        int MinTermsRevision { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is input.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is input; otherwise, <c>false</c>.
        /// </value>
        bool IsInput
        {
            // IsInput has only a getter, so only the return value needs U1. Its value is set
            // through the isInput argument of SetMinTerms, which is also marshalled as U1.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is marker.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is marker; otherwise, <c>false</c>.
        /// </value>
        bool IsMarker
        {
            // IsMarker is read-only here and is fixed by the isMarker argument of CreateGate,
            // which uses the same one-byte marshalling.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Sets the clamp.
        /// </summary>
        /// <param name="fClampXmin">The f clamp xmin.</param>
        /// <param name="fClampXmax">The f clamp xmax.</param>
        /// <param name="fClampYmin">The f clamp ymin.</param>
        /// <param name="fClampYmax">The f clamp ymax.</param>
        void SetClamp(float fClampXmin, float fClampXmax, float fClampYmin, float fClampYmax);

        /// <summary>
        /// Sets the flag of whether show rare event.
        /// </summary>
        /// <param name="bShow">if set to <c>true</c>then rare event should be showed.</param>
        void SetShowRareEvent([MarshalAs(UnmanagedType.U1)] bool bShow);

        /// <summary>
        /// Sets the size of the extend.
        /// </summary>
        /// <param name="sExtendSize">Size of the s extend.</param>
        void SetExtendSize(uint sExtendSize);
    }

    /// <summary>
    /// Defines the disposable compute engine item.
    /// </summary>
    public interface IComputeEngineItem : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        bool IsDisposed
        {
            // Every engine item inherits this getter, so changing its marshalling would affect all
            // implementers at once. It is read as a one-byte bool.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }
    }

    /// <summary>
    /// Defines the interface
    /// </summary>
    /// <typeparam name="T">generic type.</typeparam>
    public interface IComputeEngineList<T>
    {
        /// <summary>
        /// gets the <see cref="T"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <value>
        /// The <see cref="T"/>.
        /// </value>
        T this[int index] { get; }

        /// <summary>
        /// gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        int Size { get; set; }
    }

    /// <summary>
    /// Defines the plot of a protocol.
    /// </summary>
    public interface IComputeEnginePlot : IComputeEngineProtocolDataItem
    {
        /// <summary>
        /// Gets the plot's type.
        /// </summary>
        /// <value>
        /// The plot type.
        /// </value>
        ComputeEnginePlotType PlotType { get; }

        /// <summary>
        /// gets the color algorithm.
        /// </summary>
        /// <value>
        /// The color algorithm.
        /// </value>
        IComputeEngineColorAlgorithm ColorAlgorithm { get; }

        /// <summary>
        /// sets the size.
        /// </summary>
        /// <param name="value">The size to be set regarding the dimension of a plot.</param>
        void SetSize(int value);

        /// <summary>
        /// Sets the tree gates.
        /// </summary>
        /// <param name="values">The gates shown on a tree plot.</param>
        void SetTreeGates(IEnumerable<int> values);

        /// <summary>
        /// sets the customized ungated event color.
        /// </summary>
        /// <param name="value">custumoized ungated event color.</param>
        void SetCustomizedUngatedEventColor(uint value);

        /// <summary>
        /// Sets the event display information.
        /// </summary>
        /// <param name="type">The gate type.</param>
        /// <param name="count">The event count gated by this gate.</param>
        /// <param name="percentage">The event percentage with respect to total events.</param>
        void SetEventDisplayInfo(int type, int count, double percentage);
    }

    /// <summary>
    /// Defines the protocol of an analysis.
    /// </summary>
    public interface IComputeEngineProtocol : IComputeEngineItem
    {
        /// <summary>
        /// Gets the analysis of the protocol belongs to.
        /// </summary>
        /// <value>
        /// The analysis.
        /// </value>
        IComputeEngineAnalysis Analysis { get; }

        /// <summary>
        /// Gets or sets the default color of the event.
        /// </summary>
        /// <value>
        /// The default color of the event.
        /// </value>
        int DefaultEventColor { get; set; }

        /// <summary>
        /// Gets the plots.
        /// </summary>
        /// <value>
        /// The plots.
        /// </value>
        IComputeEngineContainer<IComputeEnginePlot> Plots { get; }

        /// <summary>
        /// Creates the plot.
        /// </summary>
        /// <param name="plotType">Type of the plot.</param>
        /// <param name="size">The size.</param>
        /// <returns>The <see cref="IComputeEnginePlot"/>.</returns>
        IComputeEnginePlot CreatePlot(ComputeEnginePlotType plotType, int size);

        /// <summary>
        /// Gets the statistics associated to the protocol.
        /// </summary>
        /// <value>
        /// The statistics.
        /// </value>
        IComputeEngineContainer<IComputeEngineStatistics> Statistics { get; }

        /// <summary>
        /// Creates the statistics.
        /// </summary>
        /// <returns>The <see cref="IComputeEngineStatistics"/>.</returns>
        IComputeEngineStatistics CreateStatistics();

        /// <summary>
        /// Gets the entity containers storing all gates of a protocol.
        /// </summary>
        /// <value>
        /// The gates.
        /// </value>
        IComputeEngineContainer<IComputeEngineGate> Gates { get; }

        /// <summary>
        /// Creates the gate.
        /// </summary>
        /// <param name="gateType">Type of the gate.</param>
        /// <param name="isMarker">if set to <c>true</c> [is marker].</param>
        /// <returns>the interface of the created gate.</returns>
        IComputeEngineGate CreateGate(ComputeEngineGateType gateType, [MarshalAs(UnmanagedType.U1)] bool isMarker);

        /// <summary>
        /// Sets the color precedence.
        /// </summary>
        /// <param name="values">The gateIds which define the color precedence.</param>
        void SetColorPrecedence(IEnumerable<int> values);

        /// <summary>
        /// Sets the spillover data.
        /// </summary>
        /// <param name="spilloverMatrix">The spillover matrix.</param>
        /// <param name="autofluorescence">The autofluorescence.</param>
        /// <param name="spilloverMap">The spillover map.</param>
        /// <param name="spilloverRevision">The spillover revision.</param>
        /// <returns>void.</returns>
        void SetSpilloverData(
            double[,] spilloverMatrix, IList<double> autofluorescence, int[,] spilloverMap, int spilloverRevision);

        /// <summary>
        /// Gets the spillover revision.
        /// </summary>
        /// <value>
        /// The spillover revision.
        /// </value>
        int SpilloverRevision { get; }

        /// <summary>
        /// Sets the stop condition.
        /// </summary>
        /// <param name="gateId">The gate identifier.</param>
        /// <param name="limit">The limit.</param>
        void SetStopCondition(int gateId, int limit);

        /// <summary>
        /// Gets the stop condition count.
        /// </summary>
        /// <value>
        /// The stop condition count.
        /// </value>
        int StopConditionCount { get; }

        /// <summary>
        /// Enables the stop condition.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        void EnableStopCondition([MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Gets the stop condition status.
        /// </summary>
        /// <value>
        /// The stop condition status.
        /// </value>
        ComputeEngineStopConditionStatus StopConditionStatus { get; }

        /// <summary>
        /// Occurs when [stop condition status changed].
        /// </summary>
        event EventHandler<ComputeEngineStopConditionStatusChangedEventArgs> StopConditionStatusChanged;

        /// <summary>
        /// Resets the QC data changed flag.
        /// </summary>
        void ResetQCDataChangedFlag();

        /// <summary>
        /// Occurs when [QC data source changed].
        /// </summary>
        event EventHandler<ComputeEngineQCDataChangedEventArgs> QCDataSourceChanged;

        /// <summary>
        /// Gets the QC data changed flag.
        /// </summary>
        void GetQCDataChangedFlag();
    }

    /// <summary>
    /// Defines the protocol item which delivers data.
    /// </summary>
    public interface IComputeEngineProtocolDataItem : IComputeEngineProtocolItem
    {
        /// <summary>
        /// gets the data.
        /// </summary>
        /// <returns>void.</returns>
        void GetDataAsync();

        /// <summary>
        /// occurs when [get data completed].
        /// </summary>
        event EventHandler<ComputeEngineGetDataCompletedEventArgs> GetDataCompleted;
    }

    /// <summary>
    /// Defines the protocol entity item
    /// </summary>
    public interface IComputeEngineProtocolItem : IComputeEngineContainerItem
    {
        /// <summary>
        /// gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        IComputeEngineProtocol Protocol { get; }

        /// <summary>
        /// sets the base gate.
        /// </summary>
        /// <param name="value">The gateId for the base gate.</param>
        /// <returns>void.</returns>
        void SetBaseGate(int value);

        /// <summary>
        /// Gets the axes.
        /// </summary>
        /// <value>
        /// The axes.
        /// </value>
        IComputeEngineContainer<IComputeEngineAxis> Axes { get; }

        /// <summary>
        /// Creates the axis by parameter index.
        /// </summary>
        /// <param name="index">index of the parameter upon which the axis is based..</param>
        /// <returns>the interface of axis.</returns>
        IComputeEngineAxis CreateAxis(int index);

        /// <summary>
        /// Sets the center of Plot coordinate system.
        /// </summary>
        /// <param name="value">default center is 0.0f</param>
        /// <returns>void.</returns>
        void SetCenter(Point value);

        /// <summary>
        /// sets the offset based on current scaling.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>void.</returns>
        void SetOffset(Vector value);

        /// <summary>
        /// sets the scale of the plot.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>void.</returns>
        void SetScale(double value);
    }

    /// <summary>
    /// Defines the statistics of a protocol.
    /// </summary>
    public interface IComputeEngineStatistics : IComputeEngineProtocolDataItem
    {
        /// <summary>
        /// Sets the display transformation.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="coefficients">The coefficients.</param>
        /// <param name="parameterRange">The parameter range.</param>
        void SetDisplayTransformation(
            ComputeEngineTransformationType type, IList<double> coefficients, double parameterRange);

        /// <summary>
        /// Sets the compute absolute count.
        /// </summary>
        /// <param name="bAbsCntFlag">if set to <c>true</c> [b absolute count flag].</param>
        /// <param name="volumn">The volumn.</param>
        void SetComputeAbsCnt([MarshalAs(UnmanagedType.U1)] bool bAbsCntFlag, float volumn);

        /// <summary>
        /// Sets the compute absolute count.
        /// </summary>
        /// <param name="bAbsCntFlag">if set to <c>true</c> [b absolute count flag].</param>
        /// <param name="fAbsCntFactor">The f absolute count factor.</param>
        /// <param name="iBeadsStatsGateApplicationId">The i beads stats gate application identifier.</param>
        void SetComputeAbsCnt(
            [MarshalAs(UnmanagedType.U1)] bool bAbsCntFlag, float fAbsCntFactor, int iBeadsStatsGateApplicationId);

        /// <summary>
        /// Gets or sets a value indicating whether [compute count].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute count]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeCount
        {
            // Each statistics flag below uses one-byte marshalling on both the getter and the
            // setter. Changing one side alone would make the two directions disagree on the
            // value's size.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The setter for ComputeCount marshals its argument as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute PCT total].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute PCT total]; otherwise, <c>false</c>.
        /// </value>
        bool ComputePctTotal
        {
            // The PctTotal getter is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The PctTotal setter is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute PCT gated].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute PCT gated]; otherwise, <c>false</c>.
        /// </value>
        bool ComputePctGated
        {
            // The PctGated getter is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The PctGated setter is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute GPT PCT gated].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute GPT PCT gated]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeGptPctGated
        {
            // The GptPctGated getter is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The GptPctGated setter is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute arithmetic mean].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute arithmetic mean]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeArithmeticMean
        {
            // The arithmetic mean flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The arithmetic mean flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute mode]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMode
        {
            // The mode flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The mode flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute maximum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute maximum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMax
        {
            // The maximum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The maximum flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute minimum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute minimum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMin
        {
            // The minimum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The minimum flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute median].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute median]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMedian
        {
            // The median flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The median flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute median bin].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute median bin]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMedianBin
        {
            // The median bin flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The median bin flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute standard deviation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute standard deviation]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeStdDev
        {
            // The standard deviation flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The standard deviation flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute cv].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute cv]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeCv
        {
            // The cv flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The cv flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute HPCV].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute HPCV]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeHpcv
        {
            // The HPCV flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The HPCV flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute geometric mean].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute geometric mean]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeGeometricMean
        {
            // The geometric mean flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The geometric mean flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is marker.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is marker; otherwise, <c>false</c>.
        /// </value>
        bool IsMarker
        {
            // This IsMarker is read-only and is separate from the gate's IsMarker, with the same
            // one-byte marshalling.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute filter minimum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute filter minimum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeFilterMin
        {
            // The filter minimum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The filter minimum flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compute filter maximum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute filter maximum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeFilterMax
        {
            // The filter maximum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            // The filter maximum flag is written as one byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }

        /// <summary>
        /// Gets or sets the plot filter percentage.
        /// </summary>
        /// <value>
        /// The plot filter percentage.
        /// </value>
        double PlotFilterPercentage { get; set; }
    }

    /// <summary>
    /// Defines the computed statistics values.
    /// </summary>
    public interface IComputeEngineStatisticsValues
    {
        /// <summary>
        /// Gets a value indicating whether [compute count].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute count]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeCount
        {
            // The computed values expose these flags as read-only. Each one is read as one byte,
            // matching the settable flags on IComputeEngineStatistics.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute PCT total].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute PCT total]; otherwise, <c>false</c>.
        /// </value>
        bool ComputePctTotal
        {
            // The PctTotal flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute PCT gated].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute PCT gated]; otherwise, <c>false</c>.
        /// </value>
        bool ComputePctGated
        {
            // The PctGated flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute absolute count].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute abs count]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeAbsCnt
        {
            // ComputeAbsCnt has no setter here. It is driven by the bAbsCntFlag argument of
            // SetComputeAbsCnt, which is also marshalled as U1.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute GPT PCT gated].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute GPT PCT gated]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeGptPctGated
        {
            // The GptPctGated flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute arithmetic mean].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute arithmetic mean]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeArithmeticMean
        {
            // The arithmetic mean flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute mode]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMode
        {
            // The mode flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute maximum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute maximum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMax
        {
            // The maximum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute minimum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute minimum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMin
        {
            // The minimum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute filter maximum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute filter maximum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeFilterMax
        {
            // The filter maximum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute filter minimum].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute filter minimum]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeFilterMin
        {
            // The filter minimum flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute median].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute median]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMedian
        {
            // The median flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute median bin].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute median bin]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeMedianBin
        {
            // The median bin flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute standard deviation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute standard deviation]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeStdDev
        {
            // The standard deviation flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute cv].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute cv]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeCv
        {
            // The cv flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute HPCV].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute HPCV]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeHpcv
        {
            // The HPCV flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [compute geometric mean].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compute geometric mean]; otherwise, <c>false</c>.
        /// </value>
        bool ComputeGeometricMean
        {
            // The geometric mean flag is read as one byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        int Count { get; }

        /// <summary>
        /// Gets the PCT total.
        /// </summary>
        /// <value>
        /// The PCT total.
        /// </value>
        double PctTotal { get; }

        /// <summary>
        /// Gets the PCT gated.
        /// </summary>
        /// <value>
        /// The PCT gated.
        /// </value>
        double PctGated { get; }

        /// <summary>
        /// Gets the GPT PCT gated.
        /// </summary>
        /// <value>
        /// The GPT PCT gated.
        /// </value>
        double GptPctGated { get; }

        /// <summary>
        /// Gets the arithmetic mean.
        /// </summary>
        /// <value>
        /// The arithmetic mean.
        /// </value>
        double ArithmeticMean { get; }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        double Mode { get; }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        double Max { get; }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        double Min { get; }

        /// <summary>
        /// Gets the filter maximum.
        /// </summary>
        /// <value>
        /// The filter maximum.
        /// </value>
        double FilterMax { get; }

        /// <summary>
        /// Gets the filter minimum.
        /// </summary>
        /// <value>
        /// The filter minimum.
        /// </value>
        double FilterMin { get; }

        /// <summary>
        /// Gets the median.
        /// </summary>
        /// <value>
        /// The median.
        /// </value>
        double Median { get; }

        /// <summary>
        /// Gets the median bin.
        /// </summary>
        /// <value>
        /// The median bin.
        /// </value>
        double MedianBin { get; }

        /// <summary>
        /// Gets the standard deviation.
        /// </summary>
        /// <value>
        /// The standard deviation.
        /// </value>
        double StdDev { get; }

        /// <summary>
        /// Gets the cv.
        /// </summary>
        /// <value>
        /// The cv.
        /// </value>
        double Cv { get; }

        /// <summary>
        /// Gets the HPCV.
        /// </summary>
        /// <value>
        /// The HPCV.
        /// </value>
        double Hpcv { get; }

        /// <summary>
        /// Gets the geometric mean.
        /// </summary>
        /// <value>
        /// The geometric mean.
        /// </value>
        double GeometricMean { get; }

        /// <summary>
        /// Gets the abs count.
        /// </summary>
        /// <value>
        /// The absolute count.
        /// </value>
        double AbsCnt { get; }
    }

    /// <summary>
    /// Defines the update interface of customized parameter.
    /// </summary>
    public interface ICustomizedParameterUpdate
    {
        /// <summary>
        /// Updates the accumulated range.
        /// </summary>
        /// <param name="colName">Name of the col.</param>
        /// <param name="range">The range.</param>
        void UpdateAccumulatedRange(string colName, double range);

        /// <summary>
        /// Updates the range.
        /// </summary>
        /// <param name="colName">Name of the col.</param>
        /// <returns>bool true if succeed, otherwise false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool UpdateRange(string colName);
    }

    /// <summary>
    /// Defines the interface of formula parameter evaluation.
    /// </summary>
    public interface IParameterFormulaEvaluate
    {
        /// <summary>
        /// Evaluates the specified parameter operator.
        /// </summary>
        /// <param name="paramOperator">The parameter operator.</param>
        /// <param name="plainFormula">The plain formula.</param>
        /// <returns>the evaluated result.</returns>
        object Evaluate(ParameterOperator paramOperator, string plainFormula);
    }
}
