namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The type of an item on the syntactic analyzer's stack.
    /// </summary>
    public enum SyntacticAnalyzerStackItemType
    {
        UnaryOperator,
        BinaryOperator,
        Open,
        Function,
        Text,
    }
}
