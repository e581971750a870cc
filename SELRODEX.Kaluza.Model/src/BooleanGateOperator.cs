namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The operator of a boolean gate expression.
    /// </summary>
    public enum BooleanGateOperator
    {
        None,
        Not,
        And,
        Or,
        Xor,
    }
}
