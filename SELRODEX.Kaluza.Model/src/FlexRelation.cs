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
        // Perpendicular flexes that do not touch; the staggered outline steps around the centre.
        Separate = None,
        Equal = 128,
    }
}
