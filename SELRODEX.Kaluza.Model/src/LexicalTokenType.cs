namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The type of a lexical token.
    /// </summary>
    public enum LexicalTokenType
    {
        Identifier,
        Literal,
        Operator,
        Space,
        Unterminated,
    }
}
