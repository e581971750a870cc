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
        PageOfflineImportLicenseFile,
        PageConfigSiteLicense,
        PageConfigNlccAccount,
        PageSaveLicense,
        PageFinish,
        // The names the offline activation's mode page gives the pages the wizard frame creates.
        PageOfflineActivationExportFingerprint = PageOfflineGenerateFingerprint,
        PageOfflineActivationImportLicenseFile = PageOfflineImportLicenseFile,
    }
}
