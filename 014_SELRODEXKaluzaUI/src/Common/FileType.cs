namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The kinds of file the program opens and saves.
    /// </summary>
    public enum FileType
    {
        Analysis,
        AnalysisList,
        Protocol,
        Compensation,
        Composite,
        Worklist,
        FCS,
        LMD,
        Pro,
        NaviosPRO,
        QCP,
        QCR,
        CSV,
        TXT,
        PDF,
        BMP,
        GIF,
        JPG,
        PNG,
        TIFF,
        WDP,
        Icon,
        License,
        C2V,
    }
}
