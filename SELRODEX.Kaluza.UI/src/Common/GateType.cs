namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The kinds of gate.
    /// </summary>
    public enum GateType
    {
        Common,
        Boolean,
        Quadrant,
        Tree,
    }
}
