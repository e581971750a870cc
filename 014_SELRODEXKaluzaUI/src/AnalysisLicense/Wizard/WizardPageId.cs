namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard
{
    /// <summary>
    /// The pages of the licence wizard.
    /// </summary>
    public enum WizardPageId
    {
        PageCurrentLicense,
        PageSelectLicenseOption,
        PageInputProductKey,
        PageSelectActivationMode,
        PageOfflineActivationSelectMode,
        PageOfflineGenerateFingerprint,
        PageOfflineActivationExportFingerprint,
        PageOfflineImportLicenseFile,
        PageOfflineActivationImportLicenseFile,
        PageConfigSiteLicense,
        PageConfigNlccAccount,
        PageSaveLicense,
        PageFinish,
    }
}
