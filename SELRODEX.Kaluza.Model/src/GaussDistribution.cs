/*
 * Represents a scaled Gaussian amp·exp(−(x−mean)²/(2·sd²)) and fits one to points with
 * Gauss–Newton steps. Each step builds the residuals and the partial-derivative matrix from the
 * current guess, then solves the normal equations with CSML matrices. The step is added through
 * operator +. Iteration stops early once the step or the residual becomes small.
 */
using System;
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    public class GaussDistribution
    {

        /// <summary>
        /// The stopping threshold, compared against squared norms.
        /// </summary>
        private const double E = 0.001;
        private double m_mean;
        private double m_sDev;
        private double m_amp;
        public double Mean
        {
            get { return m_mean; }
            set { m_mean = value; }
        }
        public double SDev
        {
            get { return m_sDev; }
            set { m_sDev = value; }
        }
        public double Amplitude
        {
            get { return m_amp; }
            set { m_amp = value; }
        }

        #region Constructor
        public GaussDistribution()
        {
        }
        public GaussDistribution(double mean, double sDev, double amplitude)
        {
            m_mean = mean;
            m_sDev = sDev;
            m_amp = amplitude;
        }

        #endregion
        /// <summary>
        /// Adds the components one by one; fitToPoints uses this to apply a step (Δmean, ΔSD, Δamp)
        /// to the guess.
        /// </summary>
        public static GaussDistribution operator +(GaussDistribution a, GaussDistribution b)
        {
            return new GaussDistribution(a.Mean + b.Mean, a.SDev + b.SDev, a.Amplitude + b.Amplitude);
        }

        public GaussDistribution clone()
        {
            return new GaussDistribution(this.Mean, this.SDev, this.Amplitude);
        }


        /// <summary>
        /// Runs up to 20 iterations. CSML matrices are indexed from 1, hence the i−1 offset into
        /// the points. Any exception, for example from inverting a singular matrix, gives null and
        /// false.
        /// </summary>
        public static bool fitToPoints(Point[] gaussPoints, GaussDistribution initGuess, out  GaussDistribution outgaussianDistribution)
        {
            GaussDistribution _currentGuess = initGuess.clone();
            double[] yParam = new double[gaussPoints.Length];
            CSML.Matrix omegaMatrix = new CSML.Matrix(gaussPoints.Length, 3);
            int iterations = 20;
            bool converged = true;
            try
            {
                for (int k = 0; k < iterations; k++)
                {
                    int i; for (i = 0; i < gaussPoints.Length; i++) { yParam[i] = gaussPoints[i].Y - _currentGuess.evaluate(gaussPoints[i].X); }

                    for (i = 1; i <= gaussPoints.Length; i++)
                    {
                        // Column 1 is ∂/∂mean, column 2 is ∂/∂SD and column 3 is ∂/∂amp. The rows
                        // of p below follow the same order.
                        omegaMatrix[i, 1] = partDiffMean(_currentGuess, gaussPoints[i - 1].X) * CSML.Complex.One;
                        omegaMatrix[i, 2] = partDiffSD(_currentGuess, gaussPoints[i - 1].X) * CSML.Complex.One;
                        omegaMatrix[i, 3] = partDiffAmp(_currentGuess, gaussPoints[i - 1].X) * CSML.Complex.One;
                    }

                    CSML.Matrix a = new CSML.Matrix(yParam);

                    CSML.Matrix transOmega = omegaMatrix.Transpose();
                    CSML.Matrix temp = transOmega * omegaMatrix;
                    CSML.Matrix c = transOmega * a;
                    // Solves (ΩᵀΩ)p = Ωᵀa for the parameter step.
                    CSML.Matrix p = temp.Inverse() * c;
                    double e = CalculateInnerProduct(a);  //e is the inner product
                    double d = CalculateInnerProduct(p);   // d is the inner product of p

                    // The loop stops when either the squared step or the squared residual falls
                    // below 0.001.
                    if (Convergence(e, d))
                    {
                        converged = false;
                        break;
                    }
                    GaussDistribution thisGuess = new GaussDistribution(p[1, 1].Re, p[2, 1].Re, p[3, 1].Re);
                    _currentGuess += thisGuess;
                }
            }
            catch (Exception)
            {
                outgaussianDistribution = null;
                return false;
            }
            // converged stays true only if all 20 iterations ran without meeting the threshold. In
            // that case a copy of the starting guess is returned; otherwise the refined guess is
            // returned.
            if (converged)
            {
                outgaussianDistribution = initGuess.clone();
            }
            else
            {
                outgaussianDistribution = _currentGuess;
            }
            return true;
        }

        private static double CalculateInnerProduct(CSML.Matrix m)
        {
            double ret = 0;
            CSML.Complex temp = CSML.Matrix.Dot(m, m);
            ret = temp.Re;
            return ret;
        }
        /// <summary>
        /// Returns true when either squared norm is below 0.001.
        /// </summary>
        private static bool Convergence(double e, double d)
        {
            if (d - E < 0)
            {
                return true;
            }
            if (e - E < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// At x = mean + sd this gives amp·e^−0.5 ≈ 0.607·amp.
        /// </summary>
        public double evaluate(double x)
        {
            double ret = 0;

            double temp = -1 * Math.Pow((x - m_mean), 2);
            double temp2 = temp / (2 * Math.Pow(m_sDev, 2));
            ret = m_amp * Math.Pow(Math.E, temp2);

            return ret;
        }

        private static double partDiffMean(GaussDistribution dist, double x)
        {
            double ret = 0;

            double temp = x - dist.m_mean;
            double pow = -1 * (Math.Pow(temp, 2) / (2 * Math.Pow(dist.m_sDev, 2)));
            // Computes amp·e^pow·(x−mean)/sd².
            ret = dist.m_amp * Math.Pow(Math.E, pow) * temp / Math.Pow(dist.m_sDev, 2);

            return ret;
        }

        private static double partDiffSD(GaussDistribution dist, double x)
        {
            double ret = 0;

            double temp = x - dist.m_mean;
            double pow = -1 * (Math.Pow(temp, 2) / (2 * Math.Pow(dist.m_sDev, 2)));
            // Computes amp·e^pow·(x−mean)²/sd³.
            ret = dist.m_amp * Math.Pow(Math.E, pow) * Math.Pow(temp, 2) / Math.Pow(dist.m_sDev, 3);

            return ret;
        }

        private static double partDiffAmp(GaussDistribution dist, double x)
        {
            double ret = 0;

            double temp = x - dist.m_mean;
            double pow = -1 * (Math.Pow(temp, 2) / (2 * Math.Pow(dist.SDev, 2)));
            ret = Math.Pow(Math.E, pow);

            return ret;


        }
    }
}
