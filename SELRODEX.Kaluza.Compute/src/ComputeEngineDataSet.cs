using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The events of an analysis, one row of parameter values per event. Rows are stored on the
    /// engine thread; the members that change them queue a task.
    /// </summary>
    internal class ComputeEngineDataSet : ComputeEngineItem, IComputeEngineDataSet
    {
        private readonly ComputeEngineAnalysis _Analysis;
        private readonly int _ParameterCount;
        private readonly int _MaxEventCount;
        private readonly List<float[]> _Events = new List<float[]>();
        private volatile int _EventCount;
        private bool _IsCircular;
        private int _CircularSize;
        private double[,] _ReverseCompensation;
        private readonly Dictionary<int, double[]> _ReverseTransformations = new Dictionary<int, double[]>();
        private readonly Dictionary<string, int> _EngineMap = new Dictionary<string, int>();
        private readonly Dictionary<int, string> _Formulas = new Dictionary<int, string>();
        private IParameterFormulaEvaluate _Evaluator;
        private ICustomizedParameterUpdate _Updater;

        internal ComputeEngineDataSet(ComputeEngineAnalysis analysis, int parameterCount, int maxEventCount)
        {
            _Analysis = analysis;
            _ParameterCount = parameterCount;
            _MaxEventCount = maxEventCount;
        }

        public virtual IComputeEngineAnalysis Analysis
        {
            get { return _Analysis; }
        }

        public virtual int ParameterCount
        {
            get { return _ParameterCount; }
        }

        public virtual int EventCount
        {
            get { return _EventCount; }
        }

        public virtual int CustomizedParamCount { get; set; }

        public virtual int MaxEventCount
        {
            get { return _MaxEventCount; }
        }

        public virtual void AppendData(ICollection<int[]> data)
        {
            CheckNotDisposed();
            _Analysis.AppendData(ComputeEngineUtilities.ToFloat(data, _ParameterCount));
        }

        public virtual void AppendData(double[,] data, int rows)
        {
            CheckNotDisposed();
            _Analysis.AppendData(ComputeEngineUtilities.ToFloat(data, rows));
        }

        public virtual void AppendData(double[,] data)
        {
            CheckNotDisposed();
            _Analysis.AppendData(ComputeEngineUtilities.ToFloat(data));
        }

        /// <summary>
        /// Nothing in the engine reads the resolutions, so they are not kept.
        /// </summary>
        public virtual void SetParameterResolutions(IList<double> values)
        {
            CheckNotDisposed();
        }

        /// <summary>
        /// coefficient1 is the log decades a parameter was stored with (0 when it was stored
        /// linear), coefficient2 the column's log base (0 when linear), dataRange its range. The
        /// decades are of ten, as the model's log axes of such a column take them.
        /// </summary>
        public virtual void SetReverseTransformation(int parameterIndex, double coefficient1, double coefficient2, double dataRange)
        {
            CheckNotDisposed();
            if (parameterIndex < 0 || parameterIndex >= _ParameterCount)
            {
                throw new ComputeEngineException(DeviceError.LoadReverseTransformationDataFailed);
            }

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a =>
            {
                if (coefficient1 == 0)
                {
                    _ReverseTransformations.Remove(parameterIndex);
                }
                else
                {
                    _ReverseTransformations[parameterIndex] = new[] { coefficient1, coefficient2, dataRange };
                }

                _Analysis.SetUpdateRequired();
            });
        }

        /// <summary>
        /// The compensation the list mode was acquired with, by engine index, to be undone: a
        /// parameter with a 0 diagonal takes no part in it. An identity matrix changes nothing.
        /// </summary>
        public virtual void SetReverseCompensationMatrix(double[,] matrix)
        {
            CheckNotDisposed();
            if (matrix == null)
            {
                throw new ComputeEngineException(DeviceError.CompensationMatrixIsNull);
            }

            int count = matrix.GetLength(0);
            if (matrix.GetLength(1) != count || count > _ParameterCount)
            {
                throw new ComputeEngineException(DeviceError.CompensationParametersNotMatch);
            }

            bool changesEvents = false;
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    changesEvents |= i != j && matrix[i, i] != 0 && matrix[i, j] != 0;
                }
            }

            var reverse = changesEvents ? (double[,])matrix.Clone() : null;
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a =>
            {
                _ReverseCompensation = reverse;
                _Analysis.SetUpdateRequired();
            });
        }

        public virtual void SetCircularBufferMode([MarshalAs(UnmanagedType.U1)] bool value)
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a => _IsCircular = (bool)a[0], value);
        }

        public virtual void SetCircularBufferSize(int value)
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, a => _CircularSize = (int)a[0], value);
        }

        public virtual void ClearData()
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, ClearDataCore);
        }

        public virtual void SetCustomizedParameterEventData(int engineIndex, float[] data, uint iStartIndex)
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, SetCustomizedParameterEventDataCore, engineIndex, data, iStartIndex);
        }

        /// <summary>
        /// Reads the named parameter over the events from iStartIndex up to iEndIndex, with the
        /// values the engine bins and gates (see GetEvents).
        /// </summary>
        public virtual ParameterData GetParameterData(string paramName, uint iStartIndex, uint iEndIndex)
        {
            int index = _EngineMap[paramName];
            var values = new double[iEndIndex - iStartIndex];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Restore(_Events[(int)iStartIndex + i])[index];
            }

            return new ParameterData(iStartIndex, iEndIndex, values);
        }

        /// <summary>
        /// formulaMap rows hold a customized parameter's name and formula, engineMap rows every
        /// parameter's name and engine index.
        /// </summary>
        public virtual void AddCustomizedParameters(object[,] formulaMap, object[,] engineMap)
        {
            CheckNotDisposed();
            for (int i = 0; i < engineMap.GetLength(0); i++)
            {
                _EngineMap[(string)engineMap[i, 0]] = Convert.ToInt32(engineMap[i, 1]);
            }

            for (int i = 0; formulaMap.GetLength(1) > 1 && i < formulaMap.GetLength(0); i++)
            {
                int index;
                if (formulaMap[i, 0] != null && _EngineMap.TryGetValue((string)formulaMap[i, 0], out index))
                {
                    _Formulas[index] = Convert.ToString(formulaMap[i, 1]);
                }
            }
        }

        /// <summary>
        /// Evaluates the formula of the customized parameter at engineIndex for the given events
        /// and stores the result in their rows.
        /// </summary>
        public virtual void CalculateCustomizedParameterEventData(int engineIndex, uint istartIndex, uint iEndIndex)
        {
            var result = _Evaluator.Evaluate(new ParameterOperator(this, istartIndex, iEndIndex), _Formulas[engineIndex]);
            var data = result as ParameterData ?? new ParameterData(istartIndex, iEndIndex, Convert.ToDouble(result));
            double max = double.MinValue;
            for (int i = 0; i < data.Values.Length; i++)
            {
                _Events[(int)istartIndex + i][engineIndex] = (float)data.Values[i];
                max = Math.Max(max, data.Values[i]);
            }

            if (_Updater != null && data.Values.Length > 0)
            {
                _Updater.UpdateAccumulatedRange(NameOf(engineIndex), max);
            }
        }

        public virtual void RegisterCustomizedParameterCallBack(IParameterFormulaEvaluate evaluator, ICustomizedParameterUpdate updater)
        {
            CheckNotDisposed();
            _Evaluator = evaluator;
            _Updater = updater;
        }

        public virtual void UpdateDataRange()
        {
            CheckNotDisposed();
            _Analysis.UpdateDataRange(this);
        }

        /// <summary>
        /// Lets the host widen the ranges of the customized parameters; true if one changed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnUpdateDataRangeCompleted()
        {
            bool changed = false;
            foreach (var index in _Formulas.Keys)
            {
                changed |= _Updater != null && _Updater.UpdateRange(NameOf(index));
            }

            return changed;
        }

        /// <summary>
        /// The rows as the engine computes on them: a parameter stored in log decades back to its
        /// linear value (channel 0 to its range spanning range / 10^decades to its range, as the
        /// model's log axes of such a column do), then the list mode's own compensation undone,
        /// then the protocol's compensation when one is given. The stored rows themselves when
        /// none of these applies.
        /// </summary>
        internal IList<float[]> GetEvents(ComputeEngineCompensation compensation)
        {
            if (compensation == null && _ReverseTransformations.Count == 0 && _ReverseCompensation == null)
            {
                return _Events;
            }

            var events = new List<float[]>(_Events.Count);
            foreach (var stored in _Events)
            {
                var row = Restore(stored);
                events.Add(compensation == null ? row : compensation.Apply(row));
            }

            return events;
        }

        /// <summary>
        /// A stored row with its log decades reversed and the list mode's compensation undone.
        /// </summary>
        private float[] Restore(float[] stored)
        {
            var row = (float[])stored.Clone();
            foreach (var pair in _ReverseTransformations)
            {
                double decades = pair.Value[0], range = pair.Value[2];
                row[pair.Key] = (float)(range * Math.Pow(10, decades * (stored[pair.Key] / range - 1)));
            }

            if (_ReverseCompensation != null)
            {
                var linear = (float[])row.Clone();
                for (int i = 0; i < _ReverseCompensation.GetLength(0); i++)
                {
                    if (_ReverseCompensation[i, i] != 0)
                    {
                        double sum = 0;
                        for (int j = 0; j < _ReverseCompensation.GetLength(1); j++)
                        {
                            sum += _ReverseCompensation[i, j] * linear[j];
                        }

                        row[i] = (float)sum;
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Adds rows on the engine thread, computes their customized parameters, and drops the
        /// oldest rows beyond the size of a circular buffer.
        /// </summary>
        internal void AppendCore(float[,] data)
        {
            int rows = data.GetLength(0);
            int columns = Math.Min(data.GetLength(1), _ParameterCount);
            if (!_IsCircular && _Events.Count + rows > _MaxEventCount)
            {
                throw new ComputeEngineException(DeviceError.AppendDataOverflow);
            }

            int start = _Events.Count;
            for (int j = 0; j < rows; j++)
            {
                var row = new float[_ParameterCount];
                for (int i = 0; i < columns; i++)
                {
                    row[i] = data[j, i];
                }

                _Events.Add(row);
            }

            if (_Evaluator != null && _Formulas.Count > 0)
            {
                foreach (var index in _Formulas.Keys)
                {
                    CalculateCustomizedParameterEventData(index, (uint)start, (uint)_Events.Count);
                }

                // as UpdateDataRangeCore reports it: this thread takes no append slot, which only
                // it frees
                ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _Analysis.UpdatePlotRequiredCore, this);
            }

            if (_IsCircular && _Events.Count > _CircularSize)
            {
                _Events.RemoveRange(0, _Events.Count - _CircularSize);
            }

            _EventCount = _Events.Count;
        }

        private void ClearDataCore(object[] arguments)
        {
            _Events.Clear();
            _EventCount = 0;
            _Analysis.SetUpdateRequired();
        }

        private void SetCustomizedParameterEventDataCore(object[] arguments)
        {
            int index = (int)arguments[0];
            var data = (float[])arguments[1];
            int start = (int)(uint)arguments[2];
            for (int i = 0; i < data.Length && start + i < _Events.Count; i++)
            {
                _Events[start + i][index] = data[i];
            }

            _Analysis.SetUpdateRequired();
        }

        private string NameOf(int engineIndex)
        {
            foreach (var pair in _EngineMap)
            {
                if (pair.Value == engineIndex)
                {
                    return pair.Key;
                }
            }

            return null;
        }
    }
}
