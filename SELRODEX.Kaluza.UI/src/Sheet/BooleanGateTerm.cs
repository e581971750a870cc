namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// The operators and brackets of a boolean gate expression.
    /// </summary>
    public enum BooleanGateTerm
    {
        AND,
        OR,
        XOR,
        NOT,
        LParen,
        RParen,
    }
}
