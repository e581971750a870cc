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
        // The names the views and actions give the three displays the analysis file saves.
        DisplayAll = All,
        DisplayFirstNEvents = FixNumber,
        FixCount = FixNumber,
        X1 = FixNumber,
        DisplayFirstPercentOfEvents = Percentage,
        FixPercentage = Percentage,
        X2 = Percentage,
    }
}
