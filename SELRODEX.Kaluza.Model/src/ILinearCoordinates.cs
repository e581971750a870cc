namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// An element placed on a histogram between two X positions at one height.
    /// </summary>
    public interface ILinearCoordinates
    {
        double X0 { get; set; }
        double X1 { get; set; }
        double Y { get; set; }
    }
}
