/*
 * Copies engine data into new float and int arrays, narrowing doubles and widening ints to float,
 * and cuts the row count of 2D float arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.Compute
{
    internal sealed class ComputeEngineUtilities
    {
        private ComputeEngineUtilities()
        {
        }

        public static float[] ToFloat(IList<double> values)
        {
            int count = values.Count;
            float[] newValues = new float[count];
            for (int i = 0; i < count; i++)
            {
                newValues[i] = (float)values[i];
            }

            return newValues;
        }

        /// <summary>
        /// Rows follow the collection's enumeration order, and each int[] needs at least columns
        /// items; any extra items are ignored.
        /// </summary>
        public static float[,] ToFloat(ICollection<int[]> values, int columns)
        {
            float[,] newValues = new float[values.Count, columns];

            int j = 0;
            foreach (int[] items in values)
            {
                for (int i = 0; i < columns; i++)
                {
                    newValues[j, i] = items[i];
                }

                j++;
            }

            return newValues;
        }

        /// <summary>
        /// Copies only the first rows rows, so rows must not exceed values.GetLength(0); the column
        /// count comes from the source.
        /// </summary>
        public static float[,] ToFloat(double[,] values, int rows)
        {
            int columns = values.GetLength(1);
            float[,] newValues = new float[rows, columns];

            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < columns; i++)
                {
                    // Narrowing keeps the nearest float value, and doubles beyond float's range
                    // become infinity.
                    newValues[j, i] = (float)values[j, i];
                }
            }

            return newValues;
        }

        public static float[,] ToFloat(double[,] values)
        {
            return ToFloat(values, values.GetLength(0));
        }

        public static int[] ToInt(IList<int> values)
        {
            int count = values.Count;
            int[] newValues = new int[count];
            for (int i = 0; i < count; i++)
            {
                newValues[i] = values[i];
            }

            return newValues;
        }

        public static float[,] Trim(int rows, float[,] values)
        {
            // No copy is made when nothing would be cut, so the caller may get back the same array
            // it passed in. For example, rows 10 on a 4-row array returns that array unchanged.
            if (rows >= values.GetLength(0))
            {
                return values;
            }

            int columns = values.GetLength(1);
            float[,] newValues = new float[rows, columns];

            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < columns; i++)
                {
                    newValues[j, i] = values[j, i];
                }
            }

            return newValues;
        }
    }
}
