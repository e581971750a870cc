namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// The axis ordinals that HitAxisRoutedEventArgs.Axis holds: X1 is the bottom axis, Y1 the
    /// left, X2 the top, as the plot surface's XAxis1, YAxis1 and XAxis2 stand.
    /// </summary>
    public static class PlotAxis
    {
        public const int X1 = 0;
        public const int Y1 = 1;
        public const int X2 = 2;
    }
}
