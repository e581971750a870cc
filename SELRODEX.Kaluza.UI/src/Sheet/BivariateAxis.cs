namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// One axis of a two-parameter plot.
    /// </summary>
    public enum BivariateAxis
    {
        X,
        Y,
    }
}
