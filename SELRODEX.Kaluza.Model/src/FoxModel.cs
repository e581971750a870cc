/*
 * Defines a nine-parameter curve for the Marquardt fitter: two Gaussian peaks plus a quadratic
 * that is added only between the two peak means. F evaluates the curve. DerivationForJacobian
 * gives the partial derivative for each parameter, indexed by the Parameter constants.
 * EstimateParameter supplies the starting values passed to the constructor.
 */
using System;

namespace SELRODEX.Kaluza.Model
{
    public class FoxModel : Function
    {
        private double[] EstimateParameters = new double[9];

        /// <summary>
        /// Estimates are copied by position. An array longer than nine throws
        /// IndexOutOfRangeException; a shorter one leaves the remaining parameters at 0.
        /// </summary>
        public FoxModel(double[] estimates)
        {
            for (int i = 0; i < estimates.Length; i++)
            {
                EstimateParameters[i] = estimates[i];
            }
        }

        #region Function Member


        public void EstimateParameter(ref double[] p)
        {
            // The caller's array must already have exactly nine slots. Otherwise it is left
            // untouched, which leaves the fitter starting from whatever the array holds.
            if (p == null || p.Length != 9)
            {
                return;
            }
            for (int i = 0; i < EstimateParameters.Length; i++)
            {
                p[i] = EstimateParameters[i];
            }
        }

        public double F(double x, double[] P)
        {
            double ret = 0;

            double xsubm = x - P[Parameter.G1Mean];
            // Peaks here use exp(−(x−mean)²/sd²), with no factor of 2. The Sd parameter is
            // therefore √2 times a standard deviation.
            double pow = -1 * (Math.Pow(xsubm, 2)) / (Math.Pow(P[Parameter.G1Sd], 2));
            double g1 = P[Parameter.G1Amp] * Math.Pow(Math.E, pow);

            xsubm = x - P[Parameter.G2Mean];
            pow = -1 * (Math.Pow(xsubm, 2)) / (Math.Pow(P[Parameter.G2Sd], 2));
            double g2 = P[Parameter.G2Amp] * Math.Pow(Math.E, pow);

            double temp1 = P[Parameter.A] + P[Parameter.B] * x + P[Parameter.C] * x * x;

            double s = temp1;

            ret = g1 + g2;

            // The quadratic only counts inclusively between the G1 and G2 means.
            if (x >= P[Parameter.G1Mean] && x <= P[Parameter.G2Mean])
            {
                ret += s;
            }

            return ret;
        }

        public double[] DerivationForJacobian(double x, double[] P)
        {
            // The array has twelve slots but only indices 0–8 are written. LVMarquardt copies its
            // first N entries.
            double[] ret = new double[12];

            double xsubm = x - P[Parameter.G1Mean];
            double pow = -1 * (Math.Pow(xsubm, 2)) / (Math.Pow(P[Parameter.G1Sd], 2));

            ret[Parameter.G1Amp] = Math.Pow(Math.E, pow);

            // The derivative with respect to the mean is amp·e^pow·2(x−mean)/sd², matching the sd²
            // form used in F.
            ret[Parameter.G1Mean] = P[Parameter.G1Amp] * Math.Pow(Math.E, pow) * 2 * xsubm / Math.Pow(P[Parameter.G1Sd], 2);

            ret[Parameter.G1Sd] = P[Parameter.G1Amp] * Math.Pow(Math.E, pow) * 2 * Math.Pow(xsubm, 2) / Math.Pow(P[Parameter.G1Sd], 3);
            
            xsubm = x - P[Parameter.G2Mean];
            pow = -1 * (Math.Pow(xsubm, 2)) / (Math.Pow(P[Parameter.G2Sd], 2));

            ret[Parameter.G2Amp] = Math.Pow(Math.E, pow);
            ret[Parameter.G2Mean] = P[Parameter.G2Amp] * Math.Pow(Math.E, pow) * 2 * xsubm / Math.Pow(P[Parameter.G2Sd], 2);
            ret[Parameter.G2Sd] = P[Parameter.G2Amp] * Math.Pow(Math.E, pow) * 2 * Math.Pow(xsubm, 2) / Math.Pow(P[Parameter.G2Sd], 3);
            
            // Outside the G1–G2 span the quadratic is absent, so its derivatives are zero there.
            // Inside, they are 1, x and x².
            if (x < P[Parameter.G1Mean] || x > P[Parameter.G2Mean])
            {
                ret[Parameter.A] = 0;
                ret[Parameter.B] = 0;
                ret[Parameter.C] = 0;

            }
            else
            {
                ret[Parameter.A] = 1;
                ret[Parameter.B] = x;
                ret[Parameter.C] = x * x;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// These indices define the layout of the nine-element parameter array shared by F, the
        /// derivatives and the estimates.
        /// </summary>
        public class Parameter
        {
            public const int G1Amp = 0;
            public const int G1Mean = 1;
            public const int G1Sd = 2;

            public const int A = 3;
            public const int B = 4;
            public const int C = 5;
            
            public const int G2Amp = 6;
            public const int G2Mean = 7;
            public const int G2Sd = 8;
        }
    }
}
