namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard
{
    /// <summary>
    /// The buttons of the licence wizard.
    /// </summary>
    public enum WizardButtonId
    {
        ButtonBack,
        ButtonNext,
        ButtonChange,
        ButtonFinish,
        ButtonCancel,
    }
}
