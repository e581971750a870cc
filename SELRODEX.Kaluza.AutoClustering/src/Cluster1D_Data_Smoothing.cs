/*
 * Smooths a histogram of integer counts in place with a recursive filter whose width is set by
 * sigma. Cluster1DSmoother takes sigma in its constructor, and Execute copies the counts to
 * doubles. It then derives the filter weights through the base-class chain CalculateCoef,
 * CalcTemplateArray and CalcCore, runs a forward and then a backward recurrence, and truncates the
 * result back into the caller's array. The forward pass fills a scratch array that the backward
 * pass reads while it overwrites the working copy, so the two passes must run in that order.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
    using System;

    //***************************************************************************
    /// <summary>
    /// Description : Cluster1D_Data_Smoothing
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    internal class SmootherBase
    {
        //===========================================================================
        // Fnction_Source  :SmootherBase
        //---------------------------------------------------------------------------
        public SmootherBase()
        {
        }

        //===========================================================================
        // Fnction_Source  :m_sigma
        //---------------------------------------------------------------------------
        protected Double m_sigma;

        //===========================================================================
        // Fnction_Source  :CalculateCoef
        //---------------------------------------------------------------------------
        protected double CalculateCoef(double sigma)
        {
            // Maps sigma to the coefficient the weights are built from. Sigma 1 gives 3.97156 -
            // 4.14554 * sqrt(0.73109), about 0.427, and sigma 3 gives 0.98711 * 3 - 0.96330, about
            // 1.998. The square-root argument stays positive for every sigma this branch takes.
            double coef;
            if (sigma < 2.5)
            {
                // Below sigma 2.5 the coefficient comes from the square-root branch; the two
                // branches meet close to 2.5.
                coef = 3.97156 - 4.14554 * Math.Sqrt(1.0 - 0.26891 * sigma);
            }
            else
            {
                // Above 2.5, coef grows about one for one with sigma, so a larger sigma puts
                // larger weights on earlier outputs.
                coef = 0.98711 * sigma - 0.96330;
            }
            return coef;
        }

        //===========================================================================
        // Fnction_Source  :CalcTemplateArray
        //---------------------------------------------------------------------------
        protected double[] CalcTemplateArray(double coef)
        {
            // Index 0 is the divisor of every recurrence step, and indexes 1 to 3 weight the
            // outputs one, two and three bins back. For coef 2 the entries are about 15.557,
            // 26.446, -15.845 and 3.378.
            var array = new double[4];

            var coef2 = Math.Pow(coef, 2);
            var coef3 = Math.Pow(coef, 3);

            // Index 0 exceeds the sum of the other three by exactly 1.57825, so it stays positive
            // for positive coef. CalcCore's gain therefore equals 1.57825 / array[0], about 0.101
            // for coef 2.
            array[0] = 1.57825 + 2.44413 * coef + 1.4281 * coef2 + 0.422205 * coef3;
            array[1] = 2.44413 * coef + 2.85619 * coef2 + 1.26661 * coef3;
            array[2] = -(1.4281 * coef2 + 1.26661 * coef3);
            array[3] = 0.422205 * coef3;

            return array;
        }

        //===========================================================================
        // Fnction_Source  :CalcCore
        //---------------------------------------------------------------------------
        protected double CalcCore(double[] templateArray)
        {
            // Gain that makes the weights add up to 1, so the total level of the counts is kept.
            return 1.0 - (templateArray[1] + templateArray[2] + templateArray[3]) / templateArray[0];
        }
    }

    //***************************************************************************
    /// <summary>
    /// Description : Cluster1DSmoother
    /// Status      : class
    /// Note        :
    /// </summary>
    //***************************************************************************
    internal class Cluster1DSmoother : SmootherBase
    {
        //===========================================================================
        // Fnction_Source  :Cluster1DSmoother
        //---------------------------------------------------------------------------
        public Cluster1DSmoother(double sigma)
        {
            // Sigmas under 0.5 are rejected; UpdateSigma never goes below 0.6.
            if (sigma < 0.5)
            {
                throw new Exception();
            }
            // Stored once; the weights are derived from it again on each Execute call.
            m_sigma = sigma;
        }

        //===========================================================================
        // Fnction_Source  :m_binCount
        //---------------------------------------------------------------------------
        private int m_binCount;

        //===========================================================================
        // Fnction_Source  :Execute
        //---------------------------------------------------------------------------
        public void Execute(int[] bins)
        {
            // GetLength(0) is the array length; an empty array returns at once with nothing
            // changed.
            m_binCount = bins.GetLength(0);
            if (m_binCount < 1)
            {
                return;
            }

            // The working copy is double so the recurrences keep fractions between steps; the int
            // array is written only at the end.
            var doubleBins = new double[m_binCount];
            for (var i = 0; i < m_binCount; i++)
            {
                doubleBins[i] = bins[i];
            }

            // The smoothed result comes back in doubleBins, which then replaces the caller's
            // counts in place.
            SmoothFilterForXAxis(doubleBins);

            // 整数型に戻す
            for (var i = 0; i < m_binCount; i++)
            {
                // Truncating toward zero drops fractions, which is why counts are scaled up before
                // smoothing.
                bins[i] = (Int32)doubleBins[i];
            }

            return;
        }

        //===========================================================================
        // Fnction_Source  :SmoothFilterForXAxis
        //---------------------------------------------------------------------------
        private void SmoothFilterForXAxis(double[] doubleBins)
        {
            // Scratch buffer for the forward output, the same length as the input, which the
            // backward pass reads.
            var midBins = new double[doubleBins.GetLength(0)];

            var coef = this.CalculateCoef(this.m_sigma);
            var templateArray = this.CalcTemplateArray(coef);
            var core = this.CalcCore(templateArray);

            // A causal pass and then an anti-causal pass over the same data give a symmetric
            // smoothing with no shift of the peaks.
            this.ForwardFilter(doubleBins, templateArray, core, midBins);
            // Must follow ForwardFilter, since it reads the midBins that ForwardFilter fills and
            // overwrites doubleBins as it goes.
            this.BackwardFilter(doubleBins, templateArray, core, midBins);
        }

        //===========================================================================
        // Fnction_Source  :ForwardFilter
        //---------------------------------------------------------------------------
        private void ForwardFilter(double[] srcBins, double[] templateArray, double core, double[] midBins)
        {
            // The first three outputs use only the history that exists; the array needs at least
            // three bins.
            midBins[0] = core * srcBins[0];
            // Bins before index 0 count as zero, so the edge outputs are damped: with coef 2, a
            // run of ones starts at about 0.101 and then 0.274 instead of 1.
            midBins[1] = core * srcBins[1] + templateArray[1] * midBins[0] / templateArray[0];
            midBins[2] = core * srcBins[2] + (templateArray[1] * midBins[1] + templateArray[2] * midBins[0])
                    / templateArray[0];

            // Each step computes mid[i] = core * src[i] + (a1 * mid[i-1] + a2 * mid[i-2] + a3 *
            // mid[i-3]) / a0. Because core plus the three weights over a0 sum to 1, a long
            // constant input settles at its own value.
            for (var i = 3; i < srcBins.GetLength(0); i++)
            {
                midBins[i] = 0d;
                for (var j = 1; j <= 3; j++)
                {
                    midBins[i] += templateArray[j] * midBins[i - j];
                }
                midBins[i] = core * srcBins[i] + midBins[i] / templateArray[0];
            }
        }

        //===========================================================================
        // Fnction_Source  :BackwardFilter
        //---------------------------------------------------------------------------
        private void BackwardFilter(double[] srcBins, double[] templateArray, double core, double[] midBins)
        {
            // The backward pass writes over the source array with the final result.
            srcBins[(srcBins.GetLength(0) - 1)] = core * midBins[(srcBins.GetLength(0) - 1)];
            // This mirrors the forward start: positions past the last bin count as zero.
            srcBins[(srcBins.GetLength(0) - 2)] = core * midBins[(srcBins.GetLength(0) - 2)]
                    + templateArray[1] * srcBins[(srcBins.GetLength(0) - 1)] / templateArray[0];
            srcBins[(srcBins.GetLength(0) - 3)] = core * midBins[(srcBins.GetLength(0) - 3)]
                    + (templateArray[1] * srcBins[(srcBins.GetLength(0) - 2)] + templateArray[2]
                            * srcBins[(srcBins.GetLength(0) - 1)]) / templateArray[0];

            // Runs from the end toward index 0. srcBins[i+1] to srcBins[i+3] already hold final
            // values, so each step feeds on results just written, the mirror of the forward
            // recurrence.
            for (var i = (srcBins.GetLength(0) - 4); i >= 0; i--)
            {
                var work = 0d;
                for (var j = 1; j <= 3; j++)
                {
                    work += templateArray[j] * srcBins[(i + j)];
                }
                // midBins is only read here, so the forward output is still whole when each bin is
                // finished.
                srcBins[i] = core * midBins[i] + work / templateArray[0];
            }
        }
    }
}
