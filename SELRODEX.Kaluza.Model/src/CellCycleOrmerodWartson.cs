/*
 * Splits a DNA-content histogram into G1, S and G2 parts. It fits one Gaussian to each peak and
 * then estimates the S phase between the two peak means. Compute runs the steps in a fixed order.
 * The G1 and G2 fits overwrite m_G1Mean/Stdev/Amp and m_G2Mean/Stdev/Amp with floored fitted
 * values. ComputeS, ComputeG1 and ComputeG2 then read those values. ComputeS takes the S-phase
 * edge near each peak from a straight line regressed on the histogram minus the fitted Gaussian,
 * and uses raw counts in the middle.
 */
using System;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    public class CellCycleOrmerodWartson : CellCycleAnalysis
    {
        #region Constructor
        /// <summary>
        /// Holds the latest G1 fit result from GaussDistributionFit; only its floored mean, SD and
        /// amplitude are copied into the shared fields.
        /// </summary>
        private GaussDistribution m_G1GuassDistribution;
        private GaussDistribution m_G2GuassDistribution;

        /// <summary>
        /// The histogram data and its raw/processed flag go to the base class unchanged.
        /// </summary>
        public CellCycleOrmerodWartson(double[] data, bool isRawData)
            : base(data, isRawData)
        {
        }
        /// <summary>
        /// The order matters: ComputeS reads the fitted means and SDs. A failed fit or a rejected S
        /// estimate stops the chain and leaves the G1/G2 curves unbuilt.
        /// </summary>
        protected override bool Compute()
        {
            bool retval = true;
            retval = GaussFitG1();
            if (retval == false) { return false; }

            retval = GaussFitG2();
            if (retval == false) { return false; }

            retval = ComputeS();
            if (retval == false) { return false; }

            ComputeG1();
            ComputeG2();
            return true;
        }

        protected override void ComputeG1()
        {

            int length = m_FrequencyData.Length;
            if (m_G1 == null)
            {
                m_G1 = new double[length];
            }
            // G1 is drawn over the whole span from the G1 mean minus 3 SD to the G2 mean plus 3
            // SD, clipped to the array. If m_G1 already exists, bins outside that span keep their
            // old values.
            int low = (int)System.Math.Max(0, m_G1Mean - 3 * m_G1Stdev);
            int high = (int)System.Math.Min(length, m_G2Mean + 3 * m_G2Stdev);

            for (int i = low; i < high; i++)
            {
                m_G1[i] = this.GetGaussValue(m_G1Mean, m_G1Stdev, m_G1Amp, i);
                // The event count is the sum of the curve values across the span, so fractional
                // heights add up.
                m_G1EventCount += m_G1[i];
            }
        }

        protected override void ComputeG2()
        {

            int length = m_FrequencyData.Length;
            if (m_G2 == null)
            {
                m_G2 = new double[length];
            }
            // This uses the same span as ComputeG1, so both curves cover identical bins.
            int low = (int)System.Math.Max(0, m_G1Mean - 3 * m_G1Stdev);
            int high = (int)System.Math.Min(length, m_G2Mean + 3 * m_G2Stdev);
            for (int i = low; i < high; i++)
            {
                m_G2[i] = this.GetGaussValue(m_G2Mean, m_G2Stdev, m_G2Amp, i);
                m_G2EventCount += m_G2[i];
            }
        }


        protected override bool ComputeS()
        {
            Point g1LineRegressionCoeff;
            Point g2LineRegressionCoeff;			// this returns 'a' = x slope and 'b' = y intercept

            // Each Point holds X as slope and Y as intercept. A false result means the peaks
            // overlap while both are tall, and no S estimate is produced.
            bool retVal = this.CalculateSlopeAndIntercept((int)m_G1Mean, m_G1Stdev, (int)m_G2Mean, m_G2Stdev, out g1LineRegressionCoeff, out g2LineRegressionCoeff);
            if (retVal == false)
            {
                return false;
            }
            m_S = new double[BINNUM];
            m_G1G2 = new double[BINNUM];


            // S is filled only for bins from the truncated G1 mean up to, but not including, the
            // truncated G2 mean.
            int low = (int)m_G1Mean;
            int high = (int)m_G2Mean;

            for (int i = low; i < high; i++)
            {
                // This splits the bins into three zones. Example with G1 at 50 (SD 5) and G2 at
                // 100 (SD 8): bins 50–64 use the G1 shoulder line, bins 65–76 copy the raw counts,
                // and bins 77–99 use the G2 shoulder line.
                if (i < m_G1Mean + 3 * m_G1Stdev)
                {
                    // erf here returns the standard normal density at z. The line value is
                    // therefore scaled by about 0.399 at the G1 mean and about 0.242 one SD above
                    // it. The cast to int truncates toward zero.
                    int val = (int)((g1LineRegressionCoeff.X * i + g1LineRegressionCoeff.Y) * this.erf((i - m_G1Mean) / m_G1Stdev));
                    double d = GetGaussValue(m_G1Mean, m_G1Stdev, m_G1Amp, i);
                    // S is capped at the counts left after removing the G1 curve, and floored at
                    // 0.
                    m_S[i] = System.Math.Max(System.Math.Min(val, m_FrequencyData[i] - d), 0);
                }
                else if (i > m_G2Mean - 3 * m_G2Stdev)
                {
                    // The factor is 1 minus the density, so it goes from about 0.996 at 3 SD below
                    // the G2 mean to about 0.601 at the mean.
                    int val = (int)((g2LineRegressionCoeff.X * i + g2LineRegressionCoeff.Y) * (1 - this.erf((i - m_G2Mean) / m_G2Stdev)));
                    double d = GetGaussValue(m_G2Mean, m_G2Stdev, m_G2Amp, i);
                    m_S[i] = System.Math.Max(System.Math.Min(val, m_FrequencyData[i] - d), 0);
                }
                else
                {
                    m_S[i] = m_FrequencyData[i];
                }
                m_SEventCount += m_S[i];
            }


            return true;
        }
        #endregion

        #region private functions
        /// <summary>
        /// Computes amp·exp(−(x−mean)²/(2·sd²)). With sd 0 the result is NaN at x equal to the mean
        /// and 0 elsewhere.
        /// </summary>
        private double GetGaussValue(double mean, double sd, double amp, double x)
        {
            double ret = 0;
            double xsubm = (x - mean);
            double pow = -1 * System.Math.Pow(xsubm, 2) / (2 * System.Math.Pow(sd, 2));
            ret = amp * System.Math.Pow(System.Math.E, pow);
            return ret;
        }

        private bool GaussFitG1()
        {
            // G1 fit 
            int length = m_FrequencyData.Length;
            // By default the window is the current mean ±3 SD. A range constraint replaces it with
            // G1Min–G1Max, clamped to the array.
            int low = (int)System.Math.Max(0, m_G1Mean - 3 * m_G1Stdev);
            int high = (int)(m_G1Mean + 3 * m_G1Stdev);
            if (m_Constraints.Type == ConstraintsType.range)
            {
                low = (int)System.Math.Max(0, m_Constraints.G1Min);
                high = (int)System.Math.Min(length, m_Constraints.G1Max);
            }
            bool retval = this.GaussDistributionFit(m_G1Mean, m_G1Stdev, low, high, out m_G1GuassDistribution);
            if (retval == false)
            {
                return false;
            }
            // Flooring to whole numbers matters because later steps index arrays with (int) of
            // these values.
            m_G1Mean = System.Math.Floor(m_G1GuassDistribution.Mean);
            m_G1Stdev = System.Math.Floor(m_G1GuassDistribution.SDev);
            m_G1Amp = System.Math.Floor(m_G1GuassDistribution.Amplitude);
            return true;
        }

        private bool GaussFitG2()
        {
            // G2 fit 
            int length = m_FrequencyData.Length;
            // A range constraint replaces this default window with G2Min–G2Max, clamped to the
            // array.
            int low = (int)(m_G2Mean - 3 * m_G2Stdev);
            int high = (int)System.Math.Min(length, m_G2Mean + 3 * m_G2Stdev);
            if (m_Constraints.Type == ConstraintsType.range)
            {
                low = (int)System.Math.Max(0, m_Constraints.G2Min);
                high = (int)System.Math.Min(length, m_Constraints.G2Max);
            }
            bool retval = GaussDistributionFit(m_G2Mean, m_G2Stdev, low, high, out m_G2GuassDistribution);
            if (retval == false)
            {
                return false;
            }
            m_G2Mean = System.Math.Floor(m_G2GuassDistribution.Mean);
            m_G2Stdev = System.Math.Floor(m_G2GuassDistribution.SDev);
            m_G2Amp = System.Math.Floor(m_G2GuassDistribution.Amplitude);
            return true;
        }

        /// <summary>
        /// Fits a Gaussian to the bins from 'from' up to, but not including, 'to', starting from
        /// the given mean and SD. The initial amplitude is read from the bin at the truncated mean.
        /// </summary>
        private bool GaussDistributionFit(double mean, double sd, int from, int to, out GaussDistribution gauss)
        {
            // Get the samples
            int S = this.GetEventsInterval(from, to);
            Point[] data = new Point[S];
            for (int i = from; i < to; i++)
            {
                data[i - from] = new Point(i, m_FrequencyData[i]);
            }

            // Make the fit
            GaussDistribution g = new GaussDistribution(mean, sd, m_FrequencyData[(int)mean]);
            bool converged = GaussDistribution.fitToPoints(data, g, out gauss);
            if (converged == false)
            {
                return false;
            }
            // A converged fit is still rejected if it drifts too far. For a start of mean 100 and
            // SD 10, the accepted mean lies in 50–200 and the accepted SD in 1–100.
            if (gauss.Mean > (2 * mean) || gauss.Mean < (mean / 2) || gauss.SDev > (10 * sd) || gauss.SDev < (sd / 10))
                return false;
            return true;
        }

        private bool CalculateSlopeAndIntercept(int g1Mean, double g1SD, int g2Mean, double g2SD, out Point g1LineRegressionCoeff, out Point g2LineRegressionCoeff)
        {
            g1LineRegressionCoeff = new Point(0, 0);
            g2LineRegressionCoeff = new Point(0, 0);
            // This tests whether the peaks overlap: 3.3 times the sum of the SDs is compared with
            // the distance between the means. For SDs 5 and 8, 42.9 is less than 50, so the
            // sliding-window search runs. When the peaks overlap, a shared middle-third line is
            // used only if either peak bin holds under 5% of all events; otherwise the method
            // returns false.
            if (((g1SD + g2SD) * 3.3) > g2Mean - g1Mean)
            {
                if ((m_FrequencyData[g1Mean] < 0.05 * m_AllEvents) || (m_FrequencyData[g2Mean] < 0.05 * m_AllEvents))
                {
                    this.BadHistogram(out g1LineRegressionCoeff, out g2LineRegressionCoeff);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The G1 window starts just below 3.2 SD above the mean and is 0.42 SD wide. It
                // steps one bin toward the mean until a line passes GiveAppreciatedValue, or until
                // it reaches 1.7 SD. Example with mean 100 and SD 10: up is 132, low is 127.8, the
                // window covers bins 127–131, and the loop stops once up reaches 117. If no window
                // passes, the last line tried is kept.
                double up = g1Mean + 3.2 * m_G1Stdev;
                double low = up - 3 * 0.14 * m_G1Stdev;
                while (up > g1Mean + 1.7 * m_G1Stdev)
                {
                    int binCount = 0;
                    // binCount works out to ceil(up - low), the number of bins in the window.
                    while (low + binCount < up)
                    {
                        binCount++;
                    }
                    Point[] pt = new Point[binCount];
                    int begin = (int)low;
                    for (int i = begin; i < begin + binCount; i++)
                    {
                        double val = GetGaussValue(m_G1Mean, m_G1Stdev, m_G1Amp, i);
                        // The regression uses the residual after removing the fitted G1 curve,
                        // clipped at 0.
                        double pointy = m_FrequencyData[i] - val;
                        pointy = System.Math.Max(0, pointy);
                        pt[i - begin] = new Point(i, pointy);
                    }
                    g1LineRegressionCoeff = LinearRegression.calculateLinearRegression(pt);
                    if (this.GiveAppreciatedValue(g1Mean, up, g1LineRegressionCoeff))
                    {
                        break;
                    }
                    up--;
                    low = up - 3 * 0.14 * m_G1Stdev;
                }
                // The G2 window mirrors the G1 one: it starts 3.2 SD below the G2 mean, spans 0.42
                // SD, and moves one bin toward the mean while staying below mean minus 1.7 SD.
                double bottom = g2Mean - 3.2 * m_G2Stdev;
                double limit = bottom + 3 * m_G2Stdev * 0.14;
                while (bottom < g2Mean - 1.7 * m_G2Stdev)
                {
                    int binCount = 0;
                    // This leaves binCount equal to ceil(limit − bottom).
                    while (bottom + binCount - limit < 0)
                    {
                        binCount++;
                    }
                    Point[] pt = new Point[binCount];
                    int begin = (int)bottom;
                    for (int i = begin; i < begin + binCount; i++)
                    {
                        double val = GetGaussValue(m_G2Mean, m_G2Stdev, m_G2Amp, i);
                        double pointy = m_FrequencyData[i] - val;
                        pointy = System.Math.Max(0, pointy);
                        pt[i - begin] = new Point(i, pointy);
                    }
                    g2LineRegressionCoeff = LinearRegression.calculateLinearRegression(pt);
                    if (this.GiveAppreciatedValue(g2Mean, bottom, g2LineRegressionCoeff))
                    {
                        break;
                    }
                    bottom++;
                    limit = bottom + 3 * m_G2Stdev * 0.14;
                }
            }
            return true;
        }
        /// <summary>
        /// Accepts a line only when it is non-negative at both the window edge and the peak mean,
        /// and is no higher at the edge than at the mean.
        /// </summary>
        private bool GiveAppreciatedValue(double mean, double up, Point RegressionCoeff)
        {
            double upup = up * RegressionCoeff.X + RegressionCoeff.Y;
            if (upup < 0)
            {
                return false;
            }
            double meanval = mean * RegressionCoeff.X + RegressionCoeff.Y;
            if (meanval < 0)
            {
                return false;
            }
            if (upup > meanval)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used for overlapping peaks. It fits one line to the raw counts in the middle third of
        /// the span from the G1 mean minus 3 SD to the G2 mean plus 3 SD. Example: with start 40
        /// and finish 190, pointNum is 50 and the line uses bins 90–139.
        /// </summary>
        private void BadHistogram(out Point g1LineRegressionCoeff, out Point g2LineRegressionCoeff)
        {
            int length = m_FrequencyData.Length;
            int count = 0;
            int start = (int)System.Math.Max(0, m_G1Mean - 3 * m_G1Stdev);
            int finish = (int)System.Math.Min(length, m_G2Mean + 3 * m_G2Stdev);
            // The division truncates, so a span of 152 gives 50 bins per third.
            int pointNum = (int)((decimal)(finish - start) / 3);
            int mididle = start + pointNum;
            while (mididle < start + 2 * pointNum)
            {
                count++;
                mididle++;
            }
            Point[] pt = new Point[count];
            for (int i = start + pointNum; i < start + pointNum + count; i++)
            {
                pt[i - start - pointNum] = new Point(i, m_FrequencyData[i]);
            }
            g1LineRegressionCoeff = LinearRegression.calculateLinearRegression(pt);			// same regression used for 'bad' graphs
            g2LineRegressionCoeff = LinearRegression.calculateLinearRegression(pt);			// avoid confusing polynomial fitting
        }

        /// <summary>
        /// Returns the standard normal probability density at x, which is 1/√(2π) ≈ 0.399 at 0.
        /// </summary>
        private double erf(double x)
        {
            return (1 / System.Math.Sqrt(2 * System.Math.PI) * System.Math.Pow(System.Math.E, -1 * System.Math.Pow(x, 2) / 2));
        }
        #endregion
    }
}
