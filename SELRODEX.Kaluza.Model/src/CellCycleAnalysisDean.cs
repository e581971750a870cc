/*
 * Completes the base pipeline by treating S as all counts in the gap between the two peak tails,
 * plus a fitted quadratic under the inner flanks of the peaks. ComputeS picks the gap bounds x1
 * and x2 and fits y = a0 + a1·i + a2·i² to the histogram there by least squares. It solves the 3×3
 * normal equations with Cramer's rule and a recursive determinant, then stores the counts that are
 * not S in m_G1G2. ComputeG1 and ComputeG2 cut that remainder to three standard deviations around
 * each mean.
 */
using System;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    public class CellCycleAnalysisDean : CellCycleAnalysis
    {
        public CellCycleAnalysisDean(double[] data, bool isRawData)
            : base(data, isRawData)
        {

        }
        /// <summary>
        /// Keeps the non-S counts within ±3 widths of the G1 mean; a mean of 200 with a width of 15
        /// keeps bins 155..245.
        /// </summary>
        protected override void ComputeG1()
        {
            int l = m_FrequencyData.Length;
            m_G1 = new double[l];
            for (int i = 0; i < l; i++)
            {
                if (i < m_G1Mean - 3 * m_G1Stdev || i > m_G1Mean + 3 * m_G1Stdev)
                {
                    m_G1[i] = 0;
                }
                else
                {
                    m_G1[i] = m_G1G2[i];
                }
                m_G1EventCount += m_G1[i];
            }
        }
        protected override void ComputeG2()
        {
            int l = m_FrequencyData.Length;
            m_G2 = new double[l];
            for (int i = 0; i < l; i++)
            {
                if (i > m_G2Mean + 3 * m_G2Stdev || i < m_G2Mean - 3 * m_G2Stdev)
                {
                    m_G2[i] = 0;
                }
                else
                {
                    m_G2[i] = m_G1G2[i];
                }
                m_G2EventCount += m_G2[i];
            }
        }
        protected override bool ComputeS()
        {
            // The gap runs from 4 widths right of G1 to 4 widths left of G2. For G1 at 200±15 and
            // G2 at 400±30 this gives x1 = 260 and x2 = 280, and the quadratic is fitted to bins
            // 260..280.
            double distanceBetweenX1X2 = 4 * m_G2Stdev;
            double x1 = (int)(m_G1Mean + 4 * m_G1Stdev);
            double x2 = (int)(m_G2Mean - distanceBetweenX1X2);

            // If the bounds are still crossed or the normal equations are singular, param stays
            // null and false is returned before any phase array is created.
            double[] param = null;
            AjustX1X2(ref x1, ref x2);
            ComputeCoefficientsForSPolynomial(x1, x2, out param);

            if (param == null)
            {
                return false;
            }
            double a0 = param[0];
            double a1 = param[1];
            double a2 = param[2];
            int length = m_FrequencyData.Length;
            m_S = new double[length];
            m_G1G2 = new double[length];
            for (int i = 0; i < CellCycleConst.BINNUM; i++)
            {
                m_S[i] = 0;
                // Between each mean and the gap, S is the fitted curve truncated to an integer and
                // clamped to the range 0 to the bin count. Inside the gap, S takes the whole bin.
                // Outside both regions it is 0.
                if ((i > this.m_G1Mean && i < x1) || (i > x2 && i < m_G2Mean))
                {
                    m_S[i] = (int)(a0 + a1 * i + a2 * Pow(i, 2));
                    m_S[i] = Math.Min(m_FrequencyData[i], Math.Max(0, m_S[i]));
                }
                if (i >= x1 && i <= x2)
                {
                    m_S[i] = m_FrequencyData[i];
                }
                // The remainder, not the raw histogram, is what ComputeG1 and ComputeG2 cut into
                // peaks.
                m_G1G2[i] = m_FrequencyData[i] - m_S[i];
                m_SEventCount += m_S[i];
            }
            return true;
        }

        /// <summary>
        /// When the 4-width bounds cross, they are retried at 3, 2, 1 and 0 widths. After 0 the
        /// method returns even if x1 is still above x2. The retried bounds are not truncated to
        /// whole bins.
        /// </summary>
        private void AjustX1X2(ref double x1, ref double x2)
        {
            int numOfSigma = 3;
            while (x1 > x2)
            {
                x2 = m_G2Mean - numOfSigma * m_G2Stdev;
                x1 = m_G1Mean + numOfSigma * m_G1Stdev;
                numOfSigma--;
                if (numOfSigma < 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Cramer's rule: coefficient i is the determinant of the matrix with column i replaced by
        /// the constants, divided by the main determinant. A zero main determinant leaves ans null.
        /// </summary>
        private void ComputeCoefficientsForSPolynomial(double x1, double x2, out double[] ans)
        {
            ans = null;
            if (x1 > x2)
            {
                return;
            }
            double[] det_main;
            double[] det_con;
            int detrank = 3;
            int conrank = 3;
            int length = detrank * conrank;
            ConstructDet(out det_main, out det_con, x1, x2);
            double detans = ValDet(det_main, detrank);
            double[] origcon = new double[length];
            if (detans == 0)
            {
                return;
            }
            ans = new double[detrank];
            double rans = 0;
            for (int i = 0; i < conrank; i++)
            {
                for (int k = 0; k < length; k++)
                {
                    origcon[k] = det_main[k];
                }
                for (int j = 0; j < detrank; j++)
                {
                    // det_con[j] is written into row j, column i of the row-major copy.
                    origcon[i + j * detrank] = det_con[j];
                }
                rans = ValDet(origcon, detrank);
                ans[i] = rans / detans;
            }
        }

        /// <summary>
        /// Builds the least-squares normal equations for a quadratic over integer bins (int)x1..x2.
        /// The matrix holds the count and the sums of i, i², i³ and i⁴; the constants are the sums
        /// of y, i·y and i²·y.
        /// </summary>
        private void ConstructDet(out double[] Det, out double[] Con, double x1, double x2)
        {
            double n = 0;
            double s = 0;
            double sx = 0;
            double ssq = 0;
            double scu = 0;
            double squ = 0;
            double sy = 0;
            double sxy = 0;
            double ssqy = 0;
            for (int i = (int)x1; i <= x2; i++)    //计算平方和
            {
                s += i;
                ssq += Pow(i, 2);
                scu += Pow(i, 3);
                squ += Pow(i, 4);
                sy += this.m_FrequencyData[i];
                sxy += i * this.m_FrequencyData[i];
                ssqy += Pow(i, 2) * this.m_FrequencyData[i];
                n++;
            }
            Det = new double[9] { n, s, ssq,
                                  s, ssq, scu,
                                  ssq, scu, squ };
            Con = new double[3] { sy, sxy, ssqy };
        }

        /// <summary>
        /// The integer exponent must be 0 or more; Pow(-1, i) yields the alternating ±1 sign used
        /// by ValDet.
        /// </summary>
        private double Pow(int x, int n)
        {
            double ret = 1;
            for (int i = 0; i < n; i++)
            {
                ret *= x;
            }
            return ret;
        }

        /// <summary>
        /// Laplace expansion along the first row of a row-major rank×rank array: each minor drops
        /// row 0 and column i. For a 2×2 array [a, b, c, d] this gives a·d − b·c.
        /// </summary>
        private double ValDet(double[] det, int rank)//grank>=1
        {
            double d = 0, mid;
            if (rank == 1)
                return det[0];
            for (int i = 0; i < rank; i++)
            {
                double[] s = new double[(rank - 1) * (rank - 1)];
                for (int j = 0; j < rank - 1; j++)
                {
                    for (int k = 0; k < i; k++)
                    {
                        s[j * (rank - 1) + k] = det[(j + 1) * rank + k];
                    }
                }
                for (int x = 0; x < rank - 1; x++)
                {
                    for (int y = i; y < rank - 1; y++)
                    {
                        s[x * (rank - 1) + y] = det[(x + 1) * rank + y + 1];
                    }
                }
                mid = ValDet(s, rank - 1);
                d += det[i] * mid * Pow(-1, i);
            }
            return d;
        }

    
    }
}
