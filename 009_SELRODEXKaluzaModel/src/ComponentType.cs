namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The role of a data set in a compensation.
    /// </summary>
    public enum ComponentType
    {
        None,
        Control,
        Autofluorescence,
        Verification,
        AutofluorescenceControl,
        Comp,
        CompensationControl,
        Detector,
        Protocol,
        Retained,
        Sample,
        SampleControl,
        SampleSlide,
        Secondary,
        ShotSetControl,
        SingleComponent,
        SingleControl,
        Unknown,
        VerificationControl,
    }
}
