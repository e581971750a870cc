/*
 * Fits the line y = a·x + b by least squares. The slope is the sum of products about the means
 * divided by the sum of squares about the mean of x. The intercept then passes the line through
 * the mean point (x̄, ȳ). Each helper walks the whole array again, so one fit makes several passes
 * over the points. fx evaluates a line from the same slope and intercept pair.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// An ordinary least-squares straight line. The result is packed as Point(X = slope, Y =
    /// intercept).
    /// </summary>
    public class LinearRegression
    {
        // finds slope and intrecept of 1st degree polynomial
        public static Point calculateLinearRegression(Point[] points)
        {
            // The intercept is derived from the slope, so the slope must be computed first.
            double slope = a(points);
            double intercept = b(points, slope);
            return new Point(slope, intercept);
        }
        static double a(Point[] points)
        {
            double n = points.Length;
            // This is Σxy − n·x̄·ȳ. Example: the points (0,1), (1,3), (2,5) give 13 − 3·1·3 = 4.
            double sumXY_nAvX_sumY = sumXY(points) - n * AverageX(points) * AverageY(points);
            // With one point, or with all X values equal, this is zero, which makes the slope NaN
            // or infinite.
            double sumX2_n_avX_avX = sumX2(points) - n * AverageX(points) * AverageX(points);
            // In the example the denominator is 5 − 3·1·1 = 2, so the slope is 4 / 2 = 2.
            return sumXY_nAvX_sumY / sumX2_n_avX_avX;
        }
        static double b(Point[] points, double a)
        {
            // Continuing the example: 3 − 2·1 = 1, which gives the line y = 2x + 1.
            return AverageY(points) - a * AverageX(points);
        }
        public static double fx(double a, double b, double x)
        {
            // Slope comes first and intercept second, the same order as Point.X and Point.Y above.
            double y = a * x + b;
            return y;
        }
        static double sumY(Point[] points)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += points[i].Y;
            }

            return sum;
        }
        static double sumX(Point[] points)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += points[i].X;
            }
            return sum;
        }
        static double sumX2(Point[] points)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += points[i].X * points[i].X;
            }
            return sum;
        }
        static double sumXY(Point[] points)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += points[i].X * points[i].Y;
            }
            return sum;
        }
        static double AverageX(Point[] points)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += points[i].X;
            }
            // An empty array gives 0.0 / 0, which is NaN for doubles rather than an exception.
            sum /= points.Length;
            return sum;
        }
        static double AverageY(Point[] points)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += points[i].Y;
            }
            sum /= points.Length;
            return sum;
        }
    }
}
