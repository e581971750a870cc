using System;
using System.Globalization;

namespace SELRODEX.Kaluza.Model {

  /// <summary>
  /// An entry on the parser stack: a parse node with its kind and the operator precedence that
  /// built it, which is compared when reducing.
  /// </summary>
  internal class SyntacticAnalyzerStackItem {
    #region Constructor

    /// <summary>
    /// Creates an instance of <see cref="SyntacticAnalyzerStackItem"/>.
    /// </summary>
    /// <param name="type">
    /// The type of <see cref="SyntacticNode"/>.
    /// </param>
    /// <param name="node">The <c>node</c> of the parse tree.</param>
    /// <param name="precedence">
    /// The <see cref="LexicalToken.OperatorPrecedence"/> used to compute the
    /// <c>node</c>.
    /// </param>
    public SyntacticAnalyzerStackItem(
      SyntacticAnalyzerStackItemType type, SyntacticNode node,
      Int32 precedence) {

      _Node = node;
      _NodeType = type;
      _Precedence = precedence;
    }

    #endregion

    private SyntacticNode _Node;
    private SyntacticAnalyzerStackItemType _NodeType;
    private Int32 _Precedence;

    #region Properties

    public SyntacticNode Node {
      get {
        return _Node;
      }
    }

    public SyntacticAnalyzerStackItemType NodeType {
      get {
        return _NodeType;
      }
    }

    public Int32 Precedence {
      get {
        return _Precedence;
      }
    }

    #endregion

    #region Methods

    public override String ToString() {

      // Only for diagnostics; it throws if the node is null.
      return String.Format(
        CultureInfo.InvariantCulture, "{0} [{1}]", _Node.ToString(),
        _NodeType.ToString());
    }

    #endregion
  }
}
