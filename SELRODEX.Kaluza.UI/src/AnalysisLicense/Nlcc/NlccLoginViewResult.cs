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
        // A new licence was configured: the software exits, as for every result but Success.
        ShouldResetApp = ExitApp,
    }
}
