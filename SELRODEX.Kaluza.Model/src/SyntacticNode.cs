/*
 * Parse tree node holding its token, an optional function name, an end token that starts out equal
 * to the start token, and a stack of children pushed by the parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model {

  /// <summary>
  /// Represents a node in a parse tree.
  /// </summary>
  public sealed class SyntacticNode {

    #region Main operations

    internal SyntacticNode Pop() {
      return _Children.Pop();
    }

    internal void Push(SyntacticNode child) {
      _Children.Push(child);
    }

    #endregion

    #region Constructor

    internal SyntacticNode(LexicalToken token, String function = null) {
      _Children = new Stack<SyntacticNode>();
      _EndToken = token;
      _FunctionName = function;
      _Token = token;
    }

    #endregion

    private Stack<SyntacticNode> _Children;
    private LexicalToken _EndToken;
    private String _FunctionName;
    private LexicalToken _Token;

    #region Properties

    /// <summary>
    /// Children enumerate in stack order, most recently pushed first.
    /// </summary>
    public IEnumerable<SyntacticNode> Children {
      get {
        return _Children;
      }
    }

    public LexicalToken EndToken {
      get {
        return _EndToken;
      }
      set {
        _EndToken = value;
      }
    }

    public String FunctionName {
      get {
        return _FunctionName;
      }
    }

    public LexicalToken Token {
      get {
        return _Token;
      }
    }

    #endregion

    #region Methods

    public override String ToString() {

      var m = String.Join(",", _Children.Select(a => a.ToString()).ToArray());
      // Plain tokens are quoted and functions are not: a node for f whose children were pushed as
      // b then c prints f("c","b").
      var n = (_FunctionName == null ?
        "\"" + _Token.Text + "\"" : _Token.Text);
      if (m.Length > 0) {
        return n + "(" + m + ")";
      }
      return n;
    }

    #endregion
  }
}
