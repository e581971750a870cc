namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item on which gates are drawn.
    /// </summary>
    public interface IDefinesGates
    {
        IPlotGateList VisibleGates { get; }
    }
}
