namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Which events a plot displays.
    /// </summary>
    public enum DisplayEventType
    {
        All,
        FixNumber,
        Percentage,
        DisplayAll,
        DisplayFirstNEvents,
        DisplayFirstPercentOfEvents,
        FixCount,
        FixPercentage,
        X1,
        X2,
    }
}
