namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of container a model item lives in.
    /// </summary>
    public enum ContainerType
    {
        None,
        Protocol,
        Composite,
        Compensation,
        ACS_Composite,
        Analysis,
        Batch,
        Child,
        CompensationMatrix,
        Container,
        DataSet,
        DataSetCollection,
        Description,
        Everything,
        FCS_Composite,
        File,
        Folder,
        Group,
        Matrix,
        Overlay,
        Plate,
        QCReport,
        Ram,
        RulesGate,
        RunningList,
        Sample,
        Sheet,
        Single,
        Singleton,
        Tube,
        WKML,
        WKMP,
        Worklist,
    }
}
