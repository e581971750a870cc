using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// A protocol's compensation as the engine applies it. The spillover map has one row and
    /// column per engine parameter from parameter 0 on, as the notifier places the protocol's
    /// signals on their parameters: row i is parameter i, and a parameter that takes no part,
    /// such as the time, has 1 on its diagonal. A map entry from 100
    /// on names the spillover matrix cell 100 + row * size + column; a smaller entry is the
    /// coefficient itself. Row r, column c is the share of signal c's light that signal r
    /// receives, so an event's values of those parameters, less their autofluorescence, are
    /// multiplied by the inverse of the coefficients.
    /// </summary>
    internal sealed class ComputeEngineCompensation
    {
        private const int MatrixIndexBase = 100;
        private readonly double[,] _Inverse;
        private readonly double[] _Autofluorescence;

        private ComputeEngineCompensation(double[,] inverse, double[] autofluorescence)
        {
            _Inverse = inverse;
            _Autofluorescence = autofluorescence;
        }

        /// <summary>
        /// Checks the spillover data against the data set's parameters and builds its
        /// compensation; null when it changes no event.
        /// </summary>
        internal static ComputeEngineCompensation Create(double[,] spilloverMatrix, IList<double> autofluorescence, int[,] spilloverMap, int parameterCount)
        {
            if (spilloverMatrix == null)
            {
                throw new ComputeEngineException(DeviceError.CompensationMatrixIsNull);
            }

            int size = spilloverMatrix.GetLength(0);
            if (spilloverMatrix.GetLength(1) != size)
            {
                throw new ComputeEngineException(DeviceError.SpilloverMatrixNotSquare);
            }

            if (spilloverMap == null || spilloverMap.GetLength(0) != spilloverMap.GetLength(1))
            {
                throw new ComputeEngineException(DeviceError.LoadSpilloverMapFailed);
            }

            int count = spilloverMap.GetLength(0);
            if (count > parameterCount || (autofluorescence != null && autofluorescence.Count != count))
            {
                throw new ComputeEngineException(DeviceError.CompensationParametersNotMatch);
            }

            var coefficients = new double[count, count];
            var background = new double[count];
            bool changesEvents = false;
            for (int row = 0; row < count; row++)
            {
                for (int column = 0; column < count; column++)
                {
                    int entry = spilloverMap[row, column];
                    int index = entry - MatrixIndexBase;
                    if (index >= size * size || (index < 0 && entry != 0 && entry != 1))
                    {
                        throw new ComputeEngineException(DeviceError.LoadSpilloverMapFailed);
                    }

                    coefficients[row, column] = index < 0 ? entry : spilloverMatrix[index / size, index % size];
                    changesEvents |= coefficients[row, column] != (row == column ? 1 : 0);
                }

                background[row] = autofluorescence == null ? 0 : autofluorescence[row];
                changesEvents |= background[row] != 0;
            }

            return changesEvents ? new ComputeEngineCompensation(Invert(coefficients), background) : null;
        }

        /// <summary>
        /// A copy of the event's values with the compensated parameters compensated.
        /// </summary>
        internal float[] Apply(float[] values)
        {
            var result = (float[])values.Clone();
            int count = _Autofluorescence.Length;
            for (int row = 0; row < count; row++)
            {
                double sum = 0;
                for (int column = 0; column < count; column++)
                {
                    sum += _Inverse[row, column] * (values[column] - _Autofluorescence[column]);
                }

                result[row] = (float)sum;
            }

            return result;
        }

        /// <summary>
        /// Gauss-Jordan elimination with the largest pivot of each column.
        /// </summary>
        private static double[,] Invert(double[,] matrix)
        {
            int count = matrix.GetLength(0);
            var a = (double[,])matrix.Clone();
            var inverse = new double[count, count];
            for (int i = 0; i < count; i++)
            {
                inverse[i, i] = 1;
            }

            for (int column = 0; column < count; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < count; row++)
                {
                    if (Math.Abs(a[row, column]) > Math.Abs(a[pivot, column]))
                    {
                        pivot = row;
                    }
                }

                if (Math.Abs(a[pivot, column]) < 1e-12)
                {
                    throw new ComputeEngineException(DeviceError.SingularSpilloverMatrix);
                }

                Swap(a, pivot, column);
                Swap(inverse, pivot, column);
                double scale = a[column, column];
                for (int j = 0; j < count; j++)
                {
                    a[column, j] /= scale;
                    inverse[column, j] /= scale;
                }

                for (int row = 0; row < count; row++)
                {
                    double factor = a[row, column];
                    if (row != column && factor != 0)
                    {
                        for (int j = 0; j < count; j++)
                        {
                            a[row, j] -= factor * a[column, j];
                            inverse[row, j] -= factor * inverse[column, j];
                        }
                    }
                }
            }

            return inverse;
        }

        private static void Swap(double[,] matrix, int row1, int row2)
        {
            for (int j = 0; j < matrix.GetLength(1); j++)
            {
                double value = matrix[row1, j];
                matrix[row1, j] = matrix[row2, j];
                matrix[row2, j] = value;
            }
        }
    }
}
