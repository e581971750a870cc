namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// What an application menu command works on.
    /// </summary>
    public enum ApplicationMenuParameter
    {
        Analysis,
        AnalysisList,
        Protocol,
        Compensation,
        Composite,
        Convert,
    }
}
