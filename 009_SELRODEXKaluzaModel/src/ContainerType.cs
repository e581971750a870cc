namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of container a model item lives in.
    /// </summary>
    public enum ContainerType
    {
        Protocol,
        Composite,
        Compensation,
        Batch,
        Container,
        DataSet,
        DataSetCollection,
        Group,
        Overlay,
        Plate,
        QCReport,
        RunningList,
        Tube,
        WKML,
        WKMP,
        Worklist,
        // The names the views give the three kinds the analysis file saves: the plain entry of one
        // data set (None, which the views test for a single file, and the single entry a file,
        // a batch or a QC list counts as one), the composite the description calls Sheet and the
        // batch's FCS composite, and the compensation (the matrix the container is built as and
        // described as, the folder whose single-stain controls show sliders, and the third kind
        // the batch switches name beside Protocol and Composite).
        None = Protocol,
        Single = Protocol,
        Singleton = Protocol,
        Sample = Protocol,
        Ram = Protocol,
        Child = Protocol,
        Everything = Protocol,
        File = Protocol,
        Analysis = Protocol,
        Sheet = Composite,
        FCS_Composite = Composite,
        Matrix = Compensation,
        CompensationMatrix = Compensation,
        Folder = Compensation,
        ACS_Composite = Compensation,
        RulesGate = Compensation,
    }
}
