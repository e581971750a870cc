using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The logicle transform (Parks, Roederer and Moore 2006) with top of scale T, linearization
    /// width W and M decades, no extra negative decades. ToDisplayFraction maps a data value to its
    /// fraction of the display; FromDisplayFraction is its inverse. The six-argument forms rescale
    /// the fraction so that displayMin maps to 0 and displayMax to 1.
    /// </summary>
    internal sealed class LogicleTransform
    {
        private const int BisectionSteps = 100;

        private LogicleTransform()
        {
        }

        internal static float ToDisplayFraction(float value, float max, float width, float decades)
        {
            return (float)Fraction(value, max, width, decades);
        }

        internal static float FromDisplayFraction(float value, float max, float width, float decades)
        {
            return (float)Biexponential(value * decades, max, width, decades, Shape(width));
        }

        internal static float ToDisplayFraction(float value, float max, float width, float decades, float displayMin, float displayMax)
        {
            double low = Fraction(displayMin, max, width, decades);
            double high = Fraction(displayMax, max, width, decades);
            return (float)((Fraction(value, max, width, decades) - low) / (high - low));
        }

        internal static float FromDisplayFraction(float value, float max, float width, float decades, float displayMin, float displayMax)
        {
            double low = Fraction(displayMin, max, width, decades);
            double high = Fraction(displayMax, max, width, decades);
            return (float)Biexponential((low + value * (high - low)) * decades, max, width, decades, Shape(width));
        }

        /// <summary>
        /// Solves W ln 10 = 2 p ln p / (p + 1) for p by bisection.
        /// </summary>
        private static double Shape(double width)
        {
            double target = width * Math.Log(10);
            if (target <= 0)
            {
                return 1;
            }

            double low = 1, high = 2;
            while (2 * high * Math.Log(high) / (high + 1) < target)
            {
                high *= 2;
            }

            for (int i = 0; i < BisectionSteps; i++)
            {
                double middle = (low + high) / 2;
                if (2 * middle * Math.Log(middle) / (middle + 1) < target)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            return (low + high) / 2;
        }

        /// <summary>
        /// The data value at display position y, in decades from the bottom of the scale.
        /// </summary>
        private static double Biexponential(double y, double top, double width, double decades, double p)
        {
            if (y < width)
            {
                return -Biexponential(2 * width - y, top, width, decades, p);
            }

            return top * Math.Pow(10, -(decades - width))
                * (Math.Pow(10, y - width) - p * p * Math.Pow(10, -(y - width) / p) + p * p - 1);
        }

        private static double Fraction(double value, double top, double width, double decades)
        {
            double p = Shape(width);
            double low = 0, high = decades;
            for (int i = 0; Biexponential(low, top, width, decades, p) > value; i++)
            {
                if (i == BisectionSteps)
                {
                    throw new ComputeEngineException(DeviceError.BisectionFindingBracketsFailed);
                }

                low -= decades;
            }

            for (int i = 0; Biexponential(high, top, width, decades, p) < value; i++)
            {
                if (i == BisectionSteps)
                {
                    throw new ComputeEngineException(DeviceError.BisectionFindingBracketsFailed);
                }

                high += decades;
            }

            for (int i = 0; i < BisectionSteps; i++)
            {
                double middle = (low + high) / 2;
                if (Biexponential(middle, top, width, decades, p) < value)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            return (low + high) / 2 / decades;
        }
    }
}
