namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The syntactic classification of a lexical token.
    /// </summary>
    public enum SyntaxClassification
    {
        Literal,
        UnaryOperator,
        BinaryOperator,
        OpenGroup,
        CloseGroup,
        Delimiter,
    }
}
