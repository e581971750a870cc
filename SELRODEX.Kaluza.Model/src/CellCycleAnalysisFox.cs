/*
 * Models a DNA histogram as two Gaussian peaks plus a quadratic S phase. Prepare seeds each peak's
 * mean, width and height from the base-class searches and seeds the parabola from those means.
 * Compute then fits G1 to histogram points near its peak, re-estimates and fits G2, and finally
 * fits the parabola to the histogram minus both Gaussians. Each fit overwrites the shared mean,
 * width, height and A, B, C fields, so every later step reads the previous step's result. Each
 * phase curve is sampled once per bin, and the sum of its samples becomes that phase's event
 * count.
 */
using System;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Gaussian method: G1 and G2 are Gaussians fitted near each peak. S is a parabola that is zero
    /// at both means, refined by Levenberg–Marquardt on what the Gaussians leave.
    /// </summary>
    public class CellCycleAnalysisFox : CellCycleAnalysis
    {
        public const double PI = 3.1415926;
        public const double E = 2.718281828459045;
        /// <summary>
        /// Results of fitToPoints for each peak; their Mean, SDev and Amplitude are copied into the
        /// shared base fields.
        /// </summary>
        private GaussDistribution m_G1GuassDistribution;
        private GaussDistribution m_G2GuassDistribution;
        public CellCycleAnalysisFox(double[] data, bool isRawData)
            : base(data, isRawData)
        {
        }
        /// <summary>
        /// 复写父类方法
        /// </summary>
        /// <returns></returns>
        protected override bool Prepare()
        {
            // Order matters: G2's mean and width may be derived from G1's, and the S seed needs
            // both means.
            bool isDone = EstimateG1();
            if (isDone)
            {
                isDone = EstimateG2();
            }
            if (isDone)
            {
                isDone = EstimateS();
            }
            return isDone;
        }
        protected override bool Compute()
        {
            this.ComputeG1();
            // G2 is re-estimated after the G1 fit because a ratio constraint derives the G2 mean
            // and width from G1.
            this.EstimateG2();
            // EstimateG2's result is ignored here, and it also resets m_G2Amp to the histogram
            // value at the new G2 mean, which seeds the G2 fit.
            this.ComputeG2();
            // S is fitted last because its data is the histogram minus both fitted Gaussians.
            if (!this.ComputeS())
            {
                return false;
            }
            // Rejects fits whose G2/G1 ratio falls outside 1.5..3, or where any phase count is
            // negative, since the S parabola can go below zero.
            if (m_G2Mean / m_G1Mean < 1.5 || m_G2Mean / m_G1Mean > 3)
	       {
                   return false;
            }
            if (m_SEventCount<0 || m_G1EventCount<0 || m_G2EventCount<0)
            {
                return false;
            }
            return true;
        }

        protected override void ComputeG1()
        {
            // This holds the array length, not the last index, and is used as an exclusive end.
            int mBinMaxIndex = m_FrequencyData.Length;
            int start = Math.Max(0, (int)(m_G1Mean - 3 * m_G1Stdev));
            // The fit window is ±3 standard deviations around the estimate, or the constraint
            // range, clamped to the histogram.
            int end = Math.Min(mBinMaxIndex, (int)(m_G1Mean + 3 * m_G1Stdev));
            if (m_Constraints.Type == ConstraintsType.range)
            {
                start = Math.Max(0, (int)m_Constraints.G1Min);
                end = Math.Min(mBinMaxIndex, (int)m_Constraints.G1Max);
            }
            // If the window is reversed, for example a constraint with G1Max below G1Min, the
            // count is negative, the allocation throws, and GenerateDNAHistogram reports a
            // failure.
            int itemCount = end - start;
            Point[] points = new Point[itemCount];//FitToPoints method requres point.
            // Fills exactly itemCount points, placing bin i at position i − start.
            GetGaussFitPoints(start, end, ref points);

            // The current estimate is the starting guess. The fitted mean, width and height then
            // replace it.
            GaussDistribution.fitToPoints(points, new GaussDistribution(m_G1Mean, m_G1Stdev, m_G1Amp), out m_G1GuassDistribution);
            m_G1Mean = m_G1GuassDistribution.Mean;
            m_G1Stdev = m_G1GuassDistribution.SDev;
            m_G1Amp = m_G1GuassDistribution.Amplitude;

            // The fitted curve spans the whole histogram, so its tails outside the fit window
            // still count toward G1 events.
            m_G1 = new double[mBinMaxIndex];
            for (int i = 0; i < mBinMaxIndex; i++)
            {
                double y = getG1(i);
                // The count is added to without being reset, so it is correct only for a single
                // run of Compute.
                m_G1EventCount += y;
                m_G1[i] = y;
            }
        }

        private void GetGaussFitPoints(int from, int to, ref Point[] GaussPoint)
        {
            for (int i = from; i < to; i++)
            {
                GaussPoint[i - from] = new Point(i, m_FrequencyData[i]);
            }
        }
        protected override void ComputeG2()
        {
            // G2
            int mBinMaxIndex = m_FrequencyData.Length;
            m_G2 = new double[mBinMaxIndex];
            // Same windowing as G1, but it uses the G2 mean and width that EstimateG2 has just
            // recomputed from the fitted G1.
            int start = Math.Max(0, (int)(m_G2Mean - 3 * m_G2Stdev));
            int end = Math.Min(mBinMaxIndex, (int)(m_G2Mean + 3 * m_G2Stdev));
            if (m_Constraints.Type == ConstraintsType.range)
            {
                start = Math.Max(0, (int)m_Constraints.G2Min);
                end = Math.Min(mBinMaxIndex, (int)m_Constraints.G2Max);
            }
            int itemCount = end - start;
            Point[] points = new Point[itemCount];//FitToPoints method requres point.
            GetGaussFitPoints(start, end, ref points);
            GaussDistribution.fitToPoints(points, new GaussDistribution(m_G2Mean, m_G2Stdev, m_G2Amp), out m_G2GuassDistribution);

            m_G2Mean = m_G2GuassDistribution.Mean;
            m_G2Stdev = m_G2GuassDistribution.SDev;
            m_G2Amp = m_G2GuassDistribution.Amplitude;
            // m_G2 is allocated before the fit; it is filled here with the fitted curve over every
            // bin.
            for (int i = 0; i < mBinMaxIndex; i++)
            {
                double y = getG2(i);
                m_G2EventCount += y;
                m_G2[i] = y;
            }
        }
        protected override bool ComputeS()
        {
            bool ret = fitPolynomial();
            if (!ret)
            {
                return false;
            }
             
            
            int mBinMaxIndex = m_FrequencyData.Length;
            int from = (int)m_G1Mean;
            int to = (int)m_G2Mean;
            m_S = new double[mBinMaxIndex];
            // With fitted coefficients the parabola need not be zero at these ends, so samples
            // here may be negative.
            for (int i = from; i < to; i++)
            {
                double y = 0;
                y = getSP(i);
                // S is nonzero only between the truncated G1 and G2 means.
                m_S[i] = y;
                m_SEventCount += y;
            }


            return true;
        }
        private bool EstimateG1()
        {
            bool result = ComputeG1Mean();
            if (result)
                result = ComputeG1Stdev();
            else
                return false;
            if (!result)
                return false;
            // The height estimate is the histogram value at the truncated mean; a mean at or past
            // the end fails instead of indexing out of range.
            int m = (int)m_G1Mean;
            if (m >= m_FrequencyData.Length)
            {
                return false;
            }
            else
            {
                m_G1Amp = m_FrequencyData[m];
            }

            return true;
        }

        private bool EstimateG2()
        {
            bool result = ComputeG2Mean();
            if (result)
                result = ComputeG2Stdev();
            else
                return false;
            if (!result)
                return false;
            int m = (int)m_G2Mean;

            if (m >= m_FrequencyData.Length)
            {
                return false;
            }
            else
            {
                m_G2Amp = m_FrequencyData[m];
            }
            return true;
        }
        private bool EstimateS()
        {
            double y;
            double x;
            // Seeds S as a downward parabola with roots at both means and vertex height equal to
            // the midpoint bin, e.g. means 200 and 400 with 50 at bin 300 give C = -4·50/200² =
            // -0.005.
            x = (m_G1Mean + m_G2Mean) / 2;
            // Truncates the midpoint to a bin index, e.g. means 200 and 401 read bin 300.
            y = m_FrequencyData[(int)x];
            m_C = -4 * y / (Math.Pow((m_G2Mean - m_G1Mean), 2));
            // Expanding C·(x − G1)(x − G2) gives these B and A, so getSP is zero at both means
            // before fitting.
            m_B = -1 * m_C * (m_G1Mean + m_G2Mean);
            m_A = m_C * m_G1Mean * m_G2Mean;
            return true;
        }
        private double getG1(double x)
        {
            double yg1 = 0;
            double xd = x - m_G1Mean;
            double xdp = -1 * Math.Pow(xd, 2) / (2 * Math.Pow(m_G1Stdev, 2));
            // At one standard deviation from the mean this gives amp·e^−0.5, about 0.61 of the
            // peak height.
            yg1 = m_G1Amp * Math.Pow(CellCycleAnalysisFox.E, xdp);
            return yg1;
        }
        private double getG2(double x)
        {
            double yg2 = 0;
            double xd = x - m_G2Mean;
            double xdp = -1 * Math.Pow(xd, 2) / (2 * Math.Pow(m_G2Stdev, 2));
            yg2 = m_G2Amp * Math.Pow(CellCycleAnalysisFox.E, xdp);
            return yg2;
        }
        private double getSP(double x)
        {
            double ys = 0;
            // Coefficients are indexed A, B, C for the constant, linear and squared terms,
            // matching the order of the Polynomial parameter array.
            ys = m_A + m_B * x + m_C * x * x;
            return ys;
        }
        private bool fitPolynomial()
        {
            double[] EstimateParameter = new double[3];
            GetPolynomialParameter(ref EstimateParameter);  //EstimaterParameter=A,B,C
            Function pol = new Polynomial(EstimateParameter);
            // These truncated bounds match ComputeS, so the parabola is fitted over the same bins
            // it is later drawn on.
            int from = (int)m_G1Mean;
            int to = (int)m_G2Mean;

            // Equal means leave an empty data set; only a reversed order is rejected here.
            if (from > to)
            {
                return false;
            }
            int InputDataCount = to - from;

            double[] obsY = new double[InputDataCount];
            double[] datax = new double[InputDataCount];
            GetSPhaseFitData(ref obsY, ref datax, from, to);
            // The parabola seed from EstimateS is the starting point, and three parameters are
            // fitted to InputDataCount residual points.
            LVMarquardt lvm = new LVMarquardt(datax, obsY, InputDataCount, pol, 3);
            bool fitIsDone = lvm.Fit();
            if (!fitIsDone)
            {
                return false;
            }
            // Replaces A, B and C only when the fit succeeds; on failure the seed values stay and
            // ComputeS fails.
            UpdatePolynomialParameter(lvm.Param);
            return true;
        }
        private void GetPolynomialParameter(ref double[] EstimateParameter)
        {
            EstimateParameter[0] = m_A;
            EstimateParameter[1] = m_B;
            EstimateParameter[2] = m_C;
        }
        private void UpdatePolynomialParameter(double[] EstimateParameter)
        {
            m_A = EstimateParameter[0];
            m_B = EstimateParameter[1];
            m_C = EstimateParameter[2];
        }
        /// <summary>
        /// Packs bins whose count is above the threshold at the front of both arrays; they must be
        /// sized at least GetFitDataCount with the same threshold.
        /// </summary>
        private void GetFitData(ref double[] obsY, ref double[] datax, double fitterValue)
        {
            int i = 0;
            for (int j = 0; j < m_FrequencyData.Length; j++)
            {
                if (m_FrequencyData[j] > fitterValue)
                {
                    obsY[i] = m_FrequencyData[j];
                    datax[i] = j;
                    i++;
                }
            }
        }

        /// <summary>
        /// Counts bins strictly above the threshold, the same test GetFitData uses to decide which
        /// bins to copy.
        /// </summary>
        private int GetFitDataCount(double fitValue)
        {
            int count = 0;
            for (int j = 0; j < m_FrequencyData.Length; j++)
            {
                if (m_FrequencyData[j] > fitValue)
                {
                    count++;
                }
            }
            return count;
        }

        private void GetFitData(ref double[] obsY, ref double[] datax, double fitterValue, int from, int to)
        {
            // Same packing as the full-range overload, limited to bins from, up to but not
            // including to.
            int index = 0;
            for (int j = from; j < to; j++)
            {
                if (m_FrequencyData[j] > fitterValue)
                {
                    obsY[index] = m_FrequencyData[j];
                    datax[index] = j;
                    index++;
                }
            }
        }

        private void GetSPhaseFitData(ref double[] obsY, ref double[] datax, int from, int to)
        {
            for (int j = from; j < to; j++)
            {
                    // Residual after removing both Gaussians; this may be negative.
                    obsY[j-from] = m_FrequencyData[j] - getG1(j) - getG2(j);
                    // The bin index is the x value, so datax holds from, from+1, and so on.
                    datax[j-from] = j;
            }
        }

        /// <summary>
        /// The count for the ranged GetFitData, using the same strict threshold and the same
        /// half-open range.
        /// </summary>
        private int GetFitDataCount(double fitValue, int from, int to)
        {
            int count = 0;
            for (int j = from; j < to; j++)
            {
                if (m_FrequencyData[j] > fitValue)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
