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
        Comp,
        Protocol,
        // The names the actions and views give the four roles the analysis file saves: a sample
        // with no control role (the one demoted, left unassigned or cleared, and the one the
        // master search skips), a single-stain control on a detector, the autofluorescence
        // control, and the verification sample the compensation is recalculated on.
        Sample = None,
        SampleControl = None,
        SampleSlide = None,
        Unknown = None,
        SingleControl = Control,
        ShotSetControl = Control,
        CompensationControl = Control,
        SingleComponent = Control,
        Detector = Control,
        AutofluorescenceControl = Autofluorescence,
        VerificationControl = Verification,
        Retained = Verification,
        Secondary = Verification,
    }
}
