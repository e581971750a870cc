namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Mode in which the application runs, as the installer stores it.
    /// </summary>
    public enum KaluzaModes
    {
        Unknown,
        Analysis,
        Acquisition,
        Research,
        RESEARCH_MODE,
        NonSecure,
        DataManager,
        AnalysisModule,
        KaluzaA,
        KaluzaC,
        Standalone,
        Production,
        Offline,
        Normal,
        GeneralConfiguration,
        FreeTrial,
        Commercial,
        Clinical,
        CfbrClinical,
        CfbrAnalysis,
        AuditTrail,
        AuditReport
    }
}
