namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// What the colour picker offers: plain colours, or colours with patterns.
    /// </summary>
    public enum ColorMode
    {
        Colors,
        ColorPatterns,
    }
}
