namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The relation between two flexes; relations combine.
    /// </summary>
    [System.Flags]
    public enum FlexRelation
    {
        None = 0,
        Impeding = 1,
        Relying = 2,
        Lasso = 4,
        Lassoed = 8,
        Rapier = 16,
        Back = 32,
        Separate = 64,
        Equal = 128,
    }
}
