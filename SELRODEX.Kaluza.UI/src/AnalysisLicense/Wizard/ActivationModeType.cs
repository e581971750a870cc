namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard
{
    /// <summary>
    /// How a licence is activated.
    /// </summary>
    public enum ActivationModeType
    {
        OnlineActivation,
        OfflineActivation,
    }
}
