/*
 * Implements Levenberg–Marquardt least squares for any Function: it minimises the squared
 * difference between ObsY and F(X, P). Prepare sizes the buffers and gets the starting parameters
 * from the function. Each iteration solves (JᵀJ + λI)Δp = Jᵀe and accepts the trial parameters
 * only if the squared error does not rise. λ shrinks tenfold after an accepted step and grows
 * tenfold after a rejected one. Without a supplied function it fits a quadratic.
 */
using System;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    public class DefaultFunction : Function
    {
        #region Function Member
        public double F(double x, double[] p)
        {
            // Fewer than three parameters give 0 instead of an index error.
            if (p == null || p.Length < 3)
            {
                return 0;
            }
            return p[0] + p[1] * x + p[2] * x * x;
        }

        public double[] DerivationForJacobian(double xi, double[] p)
        {
            // The derivatives of the quadratic with respect to p0, p1 and p2.
            return new double[] { 1, xi, xi * xi };
        }

        public void EstimateParameter(ref double[] p)
        {
            // Creates a three-slot array when given null. An existing array is written in its
            // first three slots, so it must have at least three.
            if (p == null)
            {
                p = new double[3];
            }
            p[0] = 0.434;
            p[1] = 0.0124;
            p[2] = 0.942;
	    }

	    #endregion
    }

    public class LVMarquardt
    {
        private const double E = 0.001;

        #region protected variables
        /// <summary>
        /// Reset to X.Length by Prepare when the two differ.
        /// </summary>
        private int M;							//	The size of data point
        private int N;							//	The size of parameter
        private double[,] Jacobian;					//	The Jacobian Matrix, it is a M x N matrix
        private double[,] Hessian;					//	The Hessian Matrix, it is a N x N matrix 
        /// <summary>
        /// A working copy of the Hessian with λ added to the diagonal, rebuilt on every iteration.
        /// </summary>
        private double[,] H;			                        //	The matrix of (jtj+a*I) ( N x N matices )
        private double[] P;						//	Nx1 array for the parameters that we need to estimate
        private double[] PEv;						//	Nx1 array for the new parameters that is used in calculating
        private double[] X;						//	Mx1 array, the X values
        private double[] Y;						//	Mx1 array, the Y values, 
        private double[] ObsY;						//	Mx1 array, the observed Y values 
        private double[] Ev;						//	Errors
        private double[] Ep;						//	New errors resulted from parameters P+Dp
        private double[] Dp;						//	Nx1 array, the increment of parameters
        private Function Fx;
        #endregion

        #region public property

        /// <summary>
        /// Reads the parameter array after Fit. A value set before Fit is replaced, because Prepare
        /// allocates a new P.
        /// </summary>
        public double[] Param
        {
            get
            {
                return P;
            }
            set
            {
                P = value;
            }
        }

        #endregion


        private int ItTimes = 20;		            		//	The max iterable times
        /// <summary>
        /// This is not reset by Prepare, so a repeated Fit starts from the λ left by the previous
        /// run.
        /// </summary>
        private double Lamda = 0.001;
        #region constructor

        public LVMarquardt(double[] data, double[] obs, int m, Function f, int n)
        {
            M = m;
            N = n;
            X = data;
            ObsY = obs;
            Fx = f;

        }

        /// <summary>
        /// With this constructor Fx stays null, so Prepare falls back to the quadratic
        /// DefaultFunction with three parameters.
        /// </summary>
        public LVMarquardt(double[] data, double[] obs, int m)
        {
            M = m;
            N = 3;
            X = data;
            ObsY = obs;
        }

        #endregion

        #region Prepare the Jacobian and Hessian matices, initilize the parameters

        /// <summary>
        /// Fails on a zero M or on X and ObsY lengths that differ. Otherwise it trusts X.Length as
        /// the point count.
        /// </summary>
        private bool Prepare()
        {
            if (M == 0)
            {
                return false;
            }

            if (X.Length != ObsY.Length)
            {

                return false;
            }

            if (M != X.Length)
            {
                M = X.Length;
            }

            //-- Allocate memory
            Y = new double[M];
            Ev = new double[M];
            Ep = new double[M];
            P = new double[N];
            Dp = new double[N];
            PEv = new double[N];

            if (Fx == null)
            {
                Fx = new DefaultFunction();
            }

            // The matrices are allocated only once. Later calls reuse them and assume M and N are
            // unchanged.
            if (Jacobian == null)
            {
                Jacobian = new double[M, N];
            }

            if (Hessian == null)
            {
                Hessian = new double[N, N];
            }

            if (H == null)
            {
                H = new double[N, N];
            }


            // P has N slots here. FoxModel fills it only when N is 9, so a different N leaves all
            // its parameters at zero.
            Fx.EstimateParameter(ref P);

            return true;
        }

        #endregion

        #region Fit function
        /// <summary>
        /// Returns false only if setup fails or a singular matrix is hit. Reaching the 20-iteration
        /// limit still returns true.
        /// </summary>
        public bool Fit()
        {
            if (!Prepare())
            {
                return false;
            }
            bool converged = StartIteration();
            return converged;
        }

        // Calculate the Jacobian matrix for the singal point point
        private void CalculateJacobian()
        {
            double[] temp = null;
            for (int i = 0; i < X.Length; i++)
            {
                temp = Fx.DerivationForJacobian(X[i], P);
                for (int j = 0; j < N; j++)
                {
                    Jacobian[i, j] = temp[j];
                }
            }
        }

        // Calculate the Hessian matrix for the singal point point
        private void CalculateHessian()
        {
            CSML.Matrix jMatrix = new CSML.Matrix(Jacobian);
            CSML.Matrix transjMatrix = jMatrix.Transpose();
            CSML.Matrix h = transjMatrix * jMatrix;

            for (int i = 1; i <= N; i++)
            {
                for (int j = 1; j <= N; j++)
                {
                    CSML.Complex temp = h[i, j];
                    Hessian[i - 1, j - 1] = temp.Re;
                }
            }
        }

        /// <summary>
        /// Ev first holds the residuals at the starting parameters, and innerE is their squared
        /// norm, the error to beat.
        /// </summary>
        private bool StartIteration()
        {
            bool firstEntry = true;

            //	The first initialization
            UpdateE(Ev, P);
            double innerE = CalculateInnerProduct(Ev);

            //	The second iteration
            for (int iterativeLimit = 0; iterativeLimit < ItTimes; iterativeLimit++)
            {
                // J and JᵀJ are recomputed only after an accepted step. After a rejection the same
                // linearisation is solved again with a larger λ.
                if (firstEntry)
                {
                    CalculateJacobian();
                    CalculateHessian();
                }
                UpdateE(Ep, P);

                CalculateNMatrix();
                bool hasSolvedEq = FindDpForEquation();
                if (!hasSolvedEq)
                {
                    return false;
                }
                // The trial parameters are built in PEv, so a rejected step leaves P unchanged.
                System.Array.Copy(P, PEv, N);
                UpdateParameterVector(PEv);
                UpdateE(Ev, PEv);
                double innerE2 = CalculateInnerProduct(Ev);
                // Example: if λ is 0.001 and the trial error is higher, λ becomes 0.01 and the
                // next pass takes a shorter, more gradient-like step.
                if (innerE2 > innerE)
                {
                    firstEntry = false;
                    Lamda *= 10;
                }
                else
                {
                    Lamda /= 10;
                    innerE = innerE2;
                    System.Array.Copy(PEv, P, N);
                    if (Convergence(innerE2))
                    {
                        break;
                    }
                    firstEntry = true;
                }


            }
            return true;
        }

        #region private methods, supporting following calculations

        /// <summary>
        /// Array.Copy copies the whole two-dimensional array in row-major order. λ is then added to
        /// each diagonal element, replacing rather than accumulating the previous λ.
        /// </summary>
        private void CalculateNMatrix()
        {
            System.Array.Copy(Hessian, H, Hessian.Length);
            for (int i = 0; i < N; i++)
            {
                H[i, i] = Hessian[i, i] + Lamda;
            }
        }
        /// <summary>
        /// Also overwrites Y with the model values as a side effect. e receives observed minus
        /// model.
        /// </summary>
        private void UpdateE(double[] e, double[] P)
        {
            for (int i = 0; i < X.Length; i++)
            {
                Y[i] = Fx.F(X[i], P);
                e[i] = ObsY[i] - Y[i];
            }
        }
        /// <summary>
        /// Solves Dp = (JᵀJ + λI)⁻¹·Jᵀ·Ep. Row i+1 of the CSML result maps to Dp[i].
        /// </summary>
        private bool FindDpForEquation()
        {
            CSML.Matrix jMatrix = new CSML.Matrix(Jacobian);
            CSML.Matrix transjMatrix = jMatrix.Transpose();
            CSML.Matrix NMatrix = new CSML.Matrix(H);
            if (this.IsSingularMatrix(NMatrix))
            {
                return false;
            }
            CSML.Matrix NMatrixInverse = NMatrix.Inverse();
            CSML.Matrix EpMatrix = new CSML.Matrix(Ep);
            CSML.Matrix b = transjMatrix * EpMatrix;
            CSML.Matrix c = NMatrixInverse * b;
            for (int i = 0; i < N; i++)
            {
                Dp[i] = c[i + 1, 1].Re;
            }
            return true;
        }
        private bool IsSingularMatrix(CSML.Matrix m)
        {
            CSML.Complex det = m.Determinant();
            // A NaN determinant or one exactly equal to 0 counts as singular. Very small non-zero
            // determinants are still inverted.
            if (Double.IsNaN(det.Re) || det.Re == 0)
            {
                return true;
            }
            return false;
        }
        private void UpdateParameterVector(double[] P)
        {
            for (int i = 0; i < N; i++)
            {
                P[i] = P[i] + Dp[i];
            }
        }
        private double CalculateInnerProduct(double[] v)
        {
            double ret = 0;
            CSML.Matrix m = new CSML.Matrix(v);
            CSML.Complex temp = CSML.Matrix.Dot(m, m);
            ret = temp.Re;
            return ret;
        }
        /// <summary>
        /// Stops when the squared step or the squared residual falls below 0.001.
        /// </summary>
        private bool Convergence( double e)
        {
            double d = this.CalculateInnerProduct(Dp);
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
        #endregion
        #endregion

    }
}
