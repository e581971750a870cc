namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// The standard deviation bound that raises a Levey-Jennings alarm.
    /// </summary>
    public enum AlarmSDBoundary
    {
        OneS,
        TwoS,
        ThreeS,
    }
}
