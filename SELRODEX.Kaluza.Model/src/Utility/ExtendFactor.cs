namespace SELRODEX.Kaluza.Model.Utility
{
    /// <summary>
    /// How many times a gate's rare events are enlarged when drawn.
    /// </summary>
    public enum ExtendFactor
    {
        Zero = 0,
        One = 1,
        X1 = One,
        X2 = 2,
    }
}
