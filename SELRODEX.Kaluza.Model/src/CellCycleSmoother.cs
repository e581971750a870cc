/*
 * Smooths histogram counts in two ways. Smooth applies an in-place 7-bin moving average. smooth
 * spreads each bin of m_UnSmoothFrequencyData over its neighbours with a Gaussian kernel whose
 * width shrinks as the count grows, then folds the spill at both edges back into the range. The
 * kernel weights are normalised to sum to 1, so each bin's count is redistributed rather than
 * scaled.
 */
using System;

namespace SELRODEX.Kaluza.Model
{
    internal class CellCycleSmoother
    {
        private double[] m_SmoothFrequencyData;
        private double[] m_UnSmoothFrequencyData;
        /// <summary>
        /// The width is odd, so the window is centred: 3 bins on each side.
        /// </summary>
        private int m_FilterWidth = 7;
        public CellCycleSmoother()
        {
        }
        /// <summary>
        /// The first and last 3 bins are left unchanged. Because the array is updated in place, the
        /// sum for bin i already includes the new values at i−3 to i−1.
        /// </summary>
        public void Smooth(ref double[] SmoothData)
        {
            int start = 0;
            int length = SmoothData.Length;
            for (int i = start + m_FilterWidth / 2; i < length - m_FilterWidth / 2; i++)
            {
                double sum = 0;
                for (int j = i - m_FilterWidth / 2; j <= i + m_FilterWidth / 2; j++)
                {
                    sum += SmoothData[j];
                }
                SmoothData[i] = sum / m_FilterWidth;
            }
        }



        /// <summary>
        /// Returns the smoothed values for the source bins from start up to, but not including,
        /// end. The work array is padded by 13 bins on each side so kernels near the edges have
        /// room to spill.
        /// </summary>
        public double[] smooth(int start, int end)
        {
            int length = m_UnSmoothFrequencyData.Length;
            int capa = end - start;
            int zeroPaddingLength = (int)this.maxRadius(length);
            int newlength = capa + 2 * zeroPaddingLength;
            double[] smoothData = new double[newlength + 2];
            for (int i = zeroPaddingLength; i < zeroPaddingLength + capa; i++)
            {
                double val_y = m_UnSmoothFrequencyData[i - zeroPaddingLength + start];
                // Zero bins add nothing, so they are skipped.
                if (val_y == 0)
                { continue; } //优化过
                else
                {
                    // Higher counts get narrower kernels.
                    int matrixsize = this.smoothingMatrixSize(val_y, length);
                    double[] matrix = this.smoothingMatrix(length, val_y, 2.4, matrixsize, i);
                    smoothData[i] += matrix[0] * val_y;
                    for (int j = 1; j <= matrixsize; j++)
                    {
                        double w1 = matrix[j] * val_y;
                        if ((i + j) < smoothData.Length) { smoothData[i + j] += w1; }
                        if ((i - j) >= 0) { smoothData[i - j] += w1; }
                    }
                }
            }
            // Mass that spilled into the padding is mirrored back. Left pad bin centerPos−k is
            // added to bin centerPos+k−1, and the right side is handled the same way.
            for (int k = 1; k <= zeroPaddingLength; k++)
            {
                int centerPos = zeroPaddingLength;
                int tailPos = zeroPaddingLength + capa;
                smoothData[centerPos + k - 1] += smoothData[centerPos - k];
                smoothData[tailPos - k] += smoothData[tailPos + k - 1];
            }
            double[] retArray = new double[capa];
            for (int j = 0; j < capa; j++)
            {
                retArray[j] = smoothData[j + zeroPaddingLength];
            }
            return retArray;
        }

        /// <summary>
        /// Returns the kernel half-width ceil(13 / y^¼). For y = 1 it is 13; for y = 16 it is
        /// ceil(6.5) = 7.
        /// </summary>
        private int smoothingMatrixSize(double y, int len)
        {
            double radius = maxRadius(len);
            double sqrtV = System.Math.Sqrt(y);
            double exactSize = radius / System.Math.Sqrt(sqrtV);
            int size = (int)exactSize;
            if ((exactSize - size) > 0)
            {
                size++;
            }
            return size;
        }

        /// <summary>
        /// The weights are exp(−0.5·√y·(2.4/13)²·i²) for i from 0 to matrixsize. The square root of
        /// the double sum equals the one-dimensional sum over −matrixsize…matrixsize, so after
        /// division the weights on both sides add up to 1.
        /// </summary>
        private double[] smoothingMatrix(int len, double y, double factor, int matrixsize, int x)
        {
            double[] weights = new double[matrixsize + 1];
            double radius = maxRadius(len);
            double sqrtY = System.Math.Sqrt(y);
            double exponentFactor = -0.5 * sqrtY * (factor / radius) * (factor / radius);
            for (int i = 0; i <= matrixsize; i++)
            {
                weights[i] = System.Math.Pow(System.Math.E, (exponentFactor * i * i));
            }
            double weightSum = 0.0;
            for (int i = -1 * matrixsize; i <= matrixsize; i++)
            {
                for (int j = -1 * matrixsize; j <= matrixsize; j++)
                {
                    weightSum += weights[System.Math.Abs(i)] * weights[System.Math.Abs(j)];
                }
            }
            weightSum = System.Math.Sqrt(weightSum);
            int k = matrixsize;
            int m = 0;
            while (k >= 0)
            {
                weights[m] /= weightSum;
                k--;
                m++;
            }
            return weights;
        }

        /// <summary>
        /// The radius is fixed at 13 bins whatever the length.
        /// </summary>
        private double maxRadius(int length)
        {
            return 13.0;
        }
    }
}
