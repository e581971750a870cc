namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// Represents an implementation of <see cref="Syntax"/> addressing
  /// the usage of data set formulas.
  /// </summary>
  public class FormulaSyntax : Syntax {

    /// <summary>
    /// Creates an instance of <see cref="FormulaSyntax"/>.
    /// </summary>
    /// <remarks>
    /// Inserts the following tokens for disambiguating scales:
    /// <ul>
    /// <li><c>Lin</c> or <c>Linear</c>.</li>
    /// <li><c>Log</c> or <c>Logarithmic</c>.</li>
    /// <li><c>Logicle</c>.</li>
    /// </ul>
    /// </remarks>
    public FormulaSyntax() {
      DefineLiteralName("Linear", LexicalTokenKind.Literal);
      DefineLiteralName("Lin", LexicalTokenKind.Literal);
      DefineLiteralName("Logarithmic", LexicalTokenKind.Literal);
      // Logarithm is read as a literal, but ScaleTokens has no entry for it.
      DefineLiteralName("Logarithm", LexicalTokenKind.Literal);
      DefineLiteralName("Log", LexicalTokenKind.Literal);
      DefineLiteralName("Logicle", LexicalTokenKind.Literal);
      // On and Off are reserved as literals so they are not read as names.
      DefineLiteralName("On", LexicalTokenKind.Literal);
      DefineLiteralName("Off", LexicalTokenKind.Literal);
    }
  }
}
