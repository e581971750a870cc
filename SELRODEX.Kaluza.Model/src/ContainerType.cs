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
        // The pairs the batch, QC, export and print switches name beside the plain entry, both
        // for an entry with children. The QC list's container is the composite (built as QCReport
        // and given a composite's children, saved as a QC report only when composite), so Batch
        // is the compensation. The batch template's DataSet, whose worklist label is edited on the
        // entry as a whole as the worklist commands treat a compensation, is the compensation and
        // DataSetCollection the composite. The other pairs share one case and keep the enum's
        // order: Container, Group and Plate are the composite, Overlay, RunningList and Tube the
        // compensation.
        Batch = Compensation,
        Container = Composite,
        DataSet = Compensation,
        DataSetCollection = Composite,
        Group = Composite,
        Overlay = Compensation,
        Plate = Composite,
        QCReport = Composite,
        RunningList = Compensation,
        Tube = Compensation,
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
