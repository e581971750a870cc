namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// The axes of the gates held for pasting.
    /// </summary>
    public enum GateAxesType
    {
        None,
        Univariate,
        Bivariate,
        Multivariate,
    }
}
