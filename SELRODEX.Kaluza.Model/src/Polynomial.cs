/*
 * Supplies the quadratic model used by LVMarquardt. F evaluates it, DerivationForJacobian returns
 * its partial derivatives, and EstimateParameter copies the constructor's estimates into the
 * parameter vector before iteration.
 */
namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The quadratic A + Bx + Cx². Starting values are given in the constructor.
    /// </summary>
    public class Polynomial : Function
    {
        /// <summary>
        /// If fewer than three estimates are given, the remaining starting values stay zero.
        /// </summary>
        private double[] EstimateParameters = new double[3];

        public Polynomial(double[] estimates)
        {
            for (int i = 0; i < estimates.Length; i++)
            {
                EstimateParameters[i] = estimates[i];
            }
        }

        #region Function Member

        public double F(double x, double[] P)
        {
            return P[Parameter.A] + P[Parameter.B] * x + P[Parameter.C] * x * x;
        }

        public double[] DerivationForJacobian(double xi, double[] p)
        {
            // These are the derivatives with respect to A, B and C. They ignore p because the
            // model is linear in its parameters.
            return new double[] { 1, xi, xi * xi };
        }

        /// <summary>
        /// Anything other than a 3-element array is left untouched.
        /// </summary>
        public void EstimateParameter(ref double[] p)
        {
            if (p == null || p.Length != 3)
            {
                return;
            }
            for (int i = 0; i < EstimateParameters.Length; i++)
            {
                p[i] = EstimateParameters[i];
            }
        }

        #endregion

        /// <summary>
        /// Fixed slot indices in the parameter array, used by F.
        /// </summary>
        public class Parameter
        {
            public const int A = 0;
            public const int B = 1;
            public const int C = 2;
        }
    }
}
