/*
 * Converts axis values between world units and other scales: a logical scale ending at
 * MaximumLogicalValue, an Astrios scale ending at MaximumAstriosValue, and legacy values
 * proportional to a range. Each conversion pairs a WorldToX method with an XToWorld method that
 * undoes it for the same limits, decades, width and range. The Line, Log, Logicle and Linear
 * conversions back to world clamp their results to the parameter limits in
 * SELRODEX.Kaluza.Core.Constants. The time, legacy and plain Astrios conversions back to world,
 * and every conversion away from world, do not clamp. The class holds no state.
 */
namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Compute;
    using System;

    public class CoordinateTransform
    {
        /// <summary>
        /// world = dMin + logical * (dMax - dMin) / MaximumLogicalValue, so with dMin 0 and dMax
        /// 100, half of MaximumLogicalValue gives 50; the result is then clamped to
        /// MinimumParamenterValue..MaximumParamenterValue.
        /// </summary>
        public static double LogicalToWorldLine(double logicalValue, double dMin, double dMax)
        {
            double worldValue = ((dMax - dMin) / SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue) * logicalValue + dMin;
            if (worldValue > SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue)
            {
                worldValue = SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue;
            }
            if (worldValue < SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue)
            {
                worldValue = SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue;
            }

            return worldValue;
        }

        /// <summary>
        /// Uses the same formula as LogicalToWorldLine, but time values are not clamped to the
        /// parameter limits.
        /// </summary>
        public static double LogicalToWorldTime(double logicalValue, double dMin, double dMax)
        {
            double worldValue = ((dMax - dMin) / SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue) * logicalValue + dMin;
            return worldValue;
        }

        /// <summary>
        /// sN normalizes by dMin, so a is zero up to rounding and the result reduces to dMin *
        /// 10^((logical / MaximumLogicalValue) * log10(dMax / dMin)); with dMin 1 and dMax 1000, a
        /// third of MaximumLogicalValue gives 10. dMin must be positive for the logarithms to be
        /// defined.
        /// </summary>
        public static double LogicalToWorldLog(double logicalValue, double dMin, double dMax, double dDecades, double dRange)
        {
            double sN = 1.0 / dMin;
            double e = SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue / dDecades;
            double a = e * Math.Log10(sN * dMin);
            double b = e * Math.Log10(sN * dMax) - a;

            double worldValue = Math.Pow(10.0, (((logicalValue * b) / SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue) + a) / e) / sN;

            if (worldValue > SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue)
            {
                worldValue = SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue;
            }
            // The floor is dRange / 10^MaximumLogDecades instead of MinimumParamenterValue, so the
            // lower limit scales with dRange.
            if (worldValue < (dRange / Math.Pow(10.0, SELRODEX.Kaluza.Core.Constants.MaximumLogDecades)))
            {
                worldValue = dRange / Math.Pow(10.0, SELRODEX.Kaluza.Core.Constants.MaximumLogDecades);
            }

            return worldValue;
        }

        /// <summary>
        /// Turns the logical value into a fraction of MaximumLogicalValue, inverts
        /// KaluzaMath.Logicle on it with the same range, width, decades and limits, then clamps the
        /// result; WorldToLogicalLogicle reverses this.
        /// </summary>
        public static double LogicalToWorldLogicle(double logicalValue, double dMin, double dMax, double dDecades, double dWidth,double dRange)
        {
            double legacyValue =   logicalValue / SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            double workValue = KaluzaMath.InverseLogicle(legacyValue, dRange, dWidth, dDecades, dMin, dMax);
            if (workValue > SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue)
            {
                workValue = SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue;
            }
            if (workValue < SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue)
            {
                workValue = SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue;
            }
            return workValue;
        }

        /// <summary>
        /// Inverse of LogicalToWorldLine, without clamping: world 50 with dMin 0 and dMax 100 gives
        /// half of MaximumLogicalValue. When DoubleUtilities.IsZero judges the range to be zero,
        /// the code divides by 1 instead, giving (worldValue - dMin) * MaximumLogicalValue.
        /// </summary>
        public static double WorldToLogicalLine(double worldValue, double dMin, double dMax)
        {
            double dDiff = dMax - dMin;
            dDiff = SELRODEX.Kaluza.Core.DoubleUtilities.IsZero(dDiff) ? 1 : dDiff;
            double logicalValue = ((worldValue - dMin) / dDiff) * SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return logicalValue;
        }

        public static double WorldToLogicalTime(double worldValue, double dMin, double dMax)
        {
            double dDiff = dMax - dMin;
            dDiff = SELRODEX.Kaluza.Core.DoubleUtilities.IsZero(dDiff) ? 1 : dDiff;
            double logicalValue = ((worldValue - dMin) / dDiff) * SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return logicalValue;
        }

        /// <summary>
        /// Places worldValue by its share of the log10 span from dMin to dMax: with dMin 1 and dMax
        /// 1000, world 10 gives a third of MaximumLogicalValue. Math.Log10 yields NaN for negative
        /// input and negative infinity for zero, so worldValue and dMin must be positive.
        /// </summary>
        public static double WorldToLogicalLog(double worldValue, double dMin, double dMax , double dDecades, double dRange)
        {
            double dDiff = System.Math.Log10(worldValue) - System.Math.Log10(dMin);
            // A world value equal to dMin returns 0 directly.
            if (SELRODEX.Kaluza.Core.DoubleUtilities.IsZero(dDiff))
            {
                return 0.0;
            }
            double dDiffMinMax = System.Math.Log10(dMax) - System.Math.Log10(dMin);
            double value =  (dDiff / dDiffMinMax) * SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return value;
        }

        public static double WorldToLogicalLogicle(double worldValue, double dMin, double dMax, double dDecades, double dWidth, double dRange)
        {
            double legacyValue = KaluzaMath.Logicle(worldValue, dRange, dWidth, dDecades, dMin, dMax);
            double logicalValue = legacyValue * SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return logicalValue;
        }

        /// <summary>
        /// Legacy and world values are proportional through dRange, with no dMin offset and no
        /// clamping: a legacy value of MaximumLogicalValue maps to dRange. WorldToLegacy and the
        /// ForLog pair use the same scaling.
        /// </summary>
        public static double LegacyToWorld(double legacyValue, double dRange)
        {
            double worldValue = (legacyValue*dRange)/SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return worldValue;
        }

        public static double WorldToLegacy(double worldValue, double dRange)
        {
            double legacyValue = (worldValue / dRange) * SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return legacyValue;
        }

        public static double WorldToLegacyForLog(double worldValue, double decadesValue, double rangeValue)
        {
            double legacyValue = (worldValue / rangeValue) * SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue;
            return legacyValue;
        }

        public static double LegacyToWorldForLog(double legacyValue, double decadesValue, double rangeValue)
        {
            double worldValue = (legacyValue / SELRODEX.Kaluza.Core.Constants.MaximumLogicalValue) * rangeValue;
            return worldValue;
        }

        /// <summary>
        /// Applies the same proportional scaling against MaximumAstriosValue: rangeValue 1000 and
        /// world 250 give a quarter of MaximumAstriosValue. The ForLog pair uses the same formula.
        /// </summary>
        public static double WorldToAstrios(double worldValue, double rangeValue)
        {
            return (worldValue / rangeValue) * SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue;
        }

        public static double AstriosToWorld(double astriosValue, double rangeValue)
        {
            return (astriosValue * rangeValue) / SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue;
        }

        public static double WorldToAstriosForLog(double worldValue, double decadesValue, double rangeValue)
        {
            double astriosValue= (worldValue / rangeValue) * SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue;
            return astriosValue;
        }

        public static double AstriosToWorldForLog(double astriosValue, double decadesValue, double rangeValue)
        {
            double worldValue = (astriosValue / SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue) * rangeValue;
            return worldValue;
        }

        /// <summary>
        /// Works like WorldToLogicalLogicle, but scales the KaluzaMath.Logicle result by
        /// MaximumAstriosValue.
        /// </summary>
        public static double WorldToAstriosForLogicle(double worldValue, double dMin, double dMax, double dDecades, double dWidth, double dRange)
        { 
            double legacyValue     = KaluzaMath.Logicle(worldValue, dRange, dWidth, dDecades, dMin, dMax);
            double workAstriosValue = SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue;
            double workValue = legacyValue * workAstriosValue;

            return workValue;
        }

        /// <summary>
        /// Divides out MaximumAstriosValue before calling KaluzaMath.InverseLogicle, then clamps
        /// the result to the parameter limits.
        /// </summary>
        public static double AstriosToWorldForLogicle(double astriosValue, double dMin, double dMax, double dDecades, double dWidth, double dRange)
        {
            double legacyValue = astriosValue / SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue;
            double workValue    = KaluzaMath.InverseLogicle(legacyValue, dRange, dWidth, dDecades, dMin, dMax);
            if (workValue > SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue)
            {
                workValue = SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue;
            }
            if (workValue < SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue)
            {
                workValue = SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue;
            }
            return workValue;
        }

        /// <summary>
        /// Maps dMin..dMax linearly onto 0..MaximumAstriosValue, with the same divide-by-1 fallback
        /// for a zero range as WorldToLogicalLine.
        /// </summary>
        public static double WorldToAstriosForLinear(double worldValue, double dMin, double dMax)
        {
            double dDiff = dMax - dMin;
            dDiff = SELRODEX.Kaluza.Core.DoubleUtilities.IsZero(dDiff) ? 1 : dDiff;
            double astriosValue = ((worldValue - dMin) / dDiff) * SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue;
            return astriosValue;
        }
        /// <summary>
        /// Inverse of WorldToAstriosForLinear, clamped like LogicalToWorldLine.
        /// </summary>
        public static double AstriosToWorldForLinear(double astriosValue, double dMin, double dMax)
        {
            double worldValue = ((dMax - dMin) / SELRODEX.Kaluza.Core.Constants.MaximumAstriosValue) * astriosValue + dMin;
            if (worldValue > SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue)
            {
                worldValue = SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue;
            }
            if (worldValue < SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue)
            {
                worldValue = SELRODEX.Kaluza.Core.Constants.MinimumParamenterValue;
            }

            return worldValue;
        }
    }
}
