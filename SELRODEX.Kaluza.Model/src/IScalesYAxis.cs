namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item whose Y axis counts events in bins.
    /// </summary>
    public interface IScalesYAxis
    {
        bool ComputeYAxisMaximum { get; set; }
        BinScale YAxisScale { get; set; }
        double YAxisMaximum { get; set; }
        double YAxisMinimum { get; set; }
    }
}
