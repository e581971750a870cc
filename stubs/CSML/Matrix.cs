// Stand-in for the CSML matrix library (not served by any registry): a dense complex matrix with
// 1-based indices, as the model's curve fits use it. Only the members the model calls.
using System;

namespace CSML
{
    public class Matrix
    {
        private readonly Complex[,] _Values;

        public Matrix(int rows, int columns)
        {
            _Values = new Complex[rows, columns];
        }

        /// <summary>
        /// Creates a column vector.
        /// </summary>
        public Matrix(double[] values)
            : this(values.Length, 1)
        {
            for (int i = 0; i < values.Length; i++)
                _Values[i, 0] = values[i];
        }

        public Matrix(double[,] values)
            : this(values.GetLength(0), values.GetLength(1))
        {
            for (int i = 0; i < RowCount; i++)
                for (int j = 0; j < ColumnCount; j++)
                    _Values[i, j] = values[i, j];
        }

        public int RowCount { get { return _Values.GetLength(0); } }

        public int ColumnCount { get { return _Values.GetLength(1); } }

        /// <summary>
        /// Gets or sets the entry at row i and column j, both counted from 1.
        /// </summary>
        public Complex this[int i, int j]
        {
            get { return _Values[i - 1, j - 1]; }
            set { _Values[i - 1, j - 1] = value; }
        }

        public Matrix Transpose()
        {
            var result = new Matrix(ColumnCount, RowCount);
            for (int i = 0; i < RowCount; i++)
                for (int j = 0; j < ColumnCount; j++)
                    result._Values[j, i] = _Values[i, j];
            return result;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            if (a.ColumnCount != b.RowCount)
                throw new ArgumentException("Inner matrix dimensions must agree.");
            var result = new Matrix(a.RowCount, b.ColumnCount);
            for (int i = 0; i < a.RowCount; i++)
                for (int j = 0; j < b.ColumnCount; j++)
                {
                    Complex sum = Complex.Zero;
                    for (int k = 0; k < a.ColumnCount; k++)
                        sum += a._Values[i, k] * b._Values[k, j];
                    result._Values[i, j] = sum;
                }
            return result;
        }

        /// <summary>
        /// Gets the sum of the products of the entries of two vectors of equal length.
        /// </summary>
        public static Complex Dot(Matrix a, Matrix b)
        {
            if (a._Values.Length != b._Values.Length)
                throw new ArgumentException("Vectors must be of the same length.");
            Complex sum = Complex.Zero;
            int n = 0;
            var right = new Complex[b._Values.Length];
            foreach (Complex value in b._Values)
                right[n++] = value;
            n = 0;
            foreach (Complex value in a._Values)
                sum += value * right[n++];
            return sum;
        }

        public Complex Determinant()
        {
            Complex[,] lu;
            int swaps;
            if (!Decompose(out lu, out swaps))
                return Complex.Zero;
            Complex det = swaps % 2 == 0 ? Complex.One : new Complex(-1, 0);
            for (int i = 0; i < RowCount; i++)
                det *= lu[i, i];
            return det;
        }

        /// <summary>
        /// Gets the inverse by Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public Matrix Inverse()
        {
            int n = CheckSquare();
            var a = (Complex[,])_Values.Clone();
            var result = new Matrix(n, n);
            for (int i = 0; i < n; i++)
                result._Values[i, i] = Complex.One;
            for (int column = 0; column < n; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < n; row++)
                    if (a[row, column].Abs() > a[pivot, column].Abs())
                        pivot = row;
                if (a[pivot, column].Abs() == 0)
                    throw new InvalidOperationException("Matrix is singular.");
                SwapRows(a, column, pivot);
                SwapRows(result._Values, column, pivot);
                Complex scale = a[column, column];
                for (int j = 0; j < n; j++)
                {
                    a[column, j] /= scale;
                    result._Values[column, j] /= scale;
                }
                for (int row = 0; row < n; row++)
                {
                    if (row == column)
                        continue;
                    Complex factor = a[row, column];
                    for (int j = 0; j < n; j++)
                    {
                        a[row, j] -= factor * a[column, j];
                        result._Values[row, j] -= factor * result._Values[column, j];
                    }
                }
            }
            return result;
        }

        private bool Decompose(out Complex[,] lu, out int swaps)
        {
            int n = CheckSquare();
            lu = (Complex[,])_Values.Clone();
            swaps = 0;
            for (int column = 0; column < n; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < n; row++)
                    if (lu[row, column].Abs() > lu[pivot, column].Abs())
                        pivot = row;
                if (lu[pivot, column].Abs() == 0)
                    return false;
                if (pivot != column)
                {
                    SwapRows(lu, column, pivot);
                    swaps++;
                }
                for (int row = column + 1; row < n; row++)
                {
                    Complex factor = lu[row, column] / lu[column, column];
                    for (int j = column; j < n; j++)
                        lu[row, j] -= factor * lu[column, j];
                }
            }
            return true;
        }

        private int CheckSquare()
        {
            if (RowCount != ColumnCount)
                throw new InvalidOperationException("Matrix must be square.");
            return RowCount;
        }

        private static void SwapRows(Complex[,] values, int a, int b)
        {
            if (a == b)
                return;
            for (int j = 0; j < values.GetLength(1); j++)
            {
                Complex temp = values[a, j];
                values[a, j] = values[b, j];
                values[b, j] = temp;
            }
        }
    }
}
