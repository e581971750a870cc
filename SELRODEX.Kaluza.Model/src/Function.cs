namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A function of x with parameters p that <see cref="LVMarquardt"/> fits to observed points.
    /// </summary>
    public interface Function
    {
        /// <summary>
        /// Gets the value of the function at x.
        /// </summary>
        double F(double x, double[] p);

        /// <summary>
        /// Gets the partial derivatives of the function at x, one per parameter: a row of the
        /// Jacobian.
        /// </summary>
        double[] DerivationForJacobian(double x, double[] p);

        /// <summary>
        /// Fills p with the starting values of the parameters.
        /// </summary>
        void EstimateParameter(ref double[] p);
    }
}
