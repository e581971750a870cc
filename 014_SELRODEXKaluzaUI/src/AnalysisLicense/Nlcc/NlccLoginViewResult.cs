namespace SELRODEX.Kaluza.UI.AnalysisLicense.Nlcc
{
    /// <summary>
    /// How the online licence account login ended.
    /// </summary>
    public enum NlccLoginViewResult
    {
        Unknown,
        Success,
        ExitApp,
        ShouldResetApp,
    }
}
