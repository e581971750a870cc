using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// SyntacticAnalyzer class.
    /// </summary>
    /// <remarks>
    /// The SyntacticAnalyzer is used to build a tree that expresses the semantic meaning of a sequence of tokens. The
    /// tree consists of uniform nodes that represent either operations or named nodes that act as containers.
    /// </remarks>
    [DataContract]
    public sealed class SyntacticAnalyzer
    {
        #region ' Public properties '

        /// <summary>
        /// Gets the root node of the tree of syntactic nodes.
        /// </summary>
        public SyntacticNode Root
        {
            get
            {
                return _Root;
            }
        }

        #endregion

        #region ' Construction and Destruction '

        /// <summary>
        /// Initializes the SyntacticAnalyzer.
        /// </summary>
        /// <param name="tokens">The sequence of lexical tokens representing the text being analyzed.</param>
        /// <param name="syntax">The syntax being used for the analysis.</param>
        public SyntacticAnalyzer(IEnumerable<LexicalToken> tokens, Syntax syntax)
        {
            // The whole tree is built in the constructor, so a malformed expression throws here
            // and no analyzer instance is created.
            _Root = BuildTree(tokens, syntax);
        }

        #endregion

        #region ' Overrides '

        /// <summary>
        /// Gets the string representation of the analyzed tokens.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            // Root is null when the token list was empty or held only spaces.
            return (_Root != null) ? _Root.ToString() : string.Empty;
        }

        #endregion

        #region ' Core algorithm '

        /// <summary>
        /// Scope class.
        /// </summary>
        private class Scope
        {
            #region ' Public properties '

            /// <summary>
            /// Gets the current node in the scope.
            /// </summary>
            public SyntacticNode Current
            {
                get
                {
                    // Scope always starts with one node, which is the root container. That node is
                    // never popped, so Current is valid as long as Destroy is called only to match
                    // Create.
                    return _Stack.Peek();
                }
            }

            #endregion

            #region ' Construction and Destruction '

            /// <summary>
            /// Initializes the Scope.
            /// </summary>
            public Scope()
            {
                _Stack = new Stack<SyntacticNode>();
                Create();
            }

            #endregion

            #region ' Public methods '

            /// <summary>
            /// Create a new scope.
            /// </summary>
            public void Create()
            {
                // The scope is a node with no token and no name that only collects the operands of
                // one parenthesised level.
                _Stack.Push(new SyntacticNode(null, null));
            }

            /// <summary>
            /// Destroy the current scope.
            /// </summary>
            public void Destroy()
            {
                _Stack.Pop();
            }

            #endregion

            #region ' Internals '

            /// <summary>
            /// Gets or sets the stack of nodes in different scopes
            /// </summary>
            private Stack<SyntacticNode> _Stack;

            #endregion
        }

        /// <summary>
        /// Build the tree from a lexical analysis.
        /// </summary>
        /// <param name="tokens">The sequence of lexical tokens representing the text.</param>
        /// <param name="syntax">The syntax being used for the analysis.</param>
        /// <returns>A syntactic tree.</returns>
        private static SyntacticNode BuildTree(IEnumerable<LexicalToken> tokens, Syntax syntax)
        {
            // Initialize the tree and stack.
            var tree = new Scope();
            // This stack holds pending operators, open parentheses and function names. Operands go
            // into tree.Current, so this works like a shunting-yard parser.
            var stack = new Stack<SyntacticAnalyzerStackItem>();

            // Classification tracking.
            SyntaxClassification? prev = null;
            // Spaces are dropped before parsing, so they never affect how neighbouring tokens are
            // classified.
            var list = tokens.Where(a => a.TokenType != LexicalTokenType.Space).ToList();

            // Analyze each token.
            for (var index = 0; index < list.Count; index++)
            {
                // Classify the current token.
                var token = list[index];
                // Classify stores its node and precedence in the syntax object. They must be read
                // before the lookahead Classify call below overwrites them.
                var current = syntax.Classify(token, prev);

                // Get the information obtained from syntactic analysis.
                var node = syntax.Node;
                var precedence = syntax.Precedence;

                // Find the classification of the next token.
                SyntaxClassification? next = null;
                var peek = ((index + 1) < list.Count) ? list[index + 1] : null;
                // The next token is classified with the current classification as its predecessor,
                // which is how a following "-" is told apart as unary or binary.
                if (peek != null) next = syntax.Classify(peek, current);

                switch (current)
                {
                    case SyntaxClassification.Delimiter:
                        // A comma is only allowed when something is pending on the stack, such as
                        // an open parenthesis or a function. A comma at the top level is an error.
                        if (stack.Count <= 0) throw new KaluzaException(ModelMessages.InvalidExpression(token.Index, token.Text));
                        if (next != null)
                        {
                            switch (next.Value)
                            {
                                case SyntaxClassification.CloseGroup:
                                case SyntaxClassification.Delimiter:
                                    throw new KaluzaException(ModelMessages.InvalidExpression(peek.Index, peek.Text));
                            }
                        }

                        // Pop all of the operators off of the stack. If we don't have enough operators, then throw an error. It's okay to
                        // have too few operators.
                        PopOperators(stack, tree.Current, 0, token.Index, token.Text);
                    break;

                    case SyntaxClassification.UnaryOperator:
                        // Push the operator onto the stack according to precedence. We do this so that when we assign arguments we know what
                        // type of arguments to expect and how many arguments we need.
                        stack.Push(new SyntacticAnalyzerStackItem(SyntacticAnalyzerStackItemType.UnaryOperator, node, precedence));
                    break;

                    // A binary operator followed by ")" or "," has no right operand. A binary
                    // operator at the very end is caught later, when unwinding finds too few
                    // arguments.
                    case SyntaxClassification.BinaryOperator:
                        if (next != null)
                        {
                            switch (next.Value)
                            {
                                case SyntaxClassification.CloseGroup:
                                case SyntaxClassification.Delimiter:
                                    throw new KaluzaException(ModelMessages.InvalidExpression(peek.Index, peek.Text));
                            }
                        }

                        // Pop all of the operators off of the stack. If we don't have enough operators, then throw an error. It's okay to
                        // have too few operators.
                        PopOperators(stack, tree.Current, precedence, token.Index, token.Text);

                        // Push the operator onto the stack according to precedence. We do this so that when we assign arguments we know what
                        // type of arguments to expect and how many arguments we need.
                        stack.Push(new SyntacticAnalyzerStackItem(SyntacticAnalyzerStackItemType.BinaryOperator, node, precedence));
                    break;

                    case SyntaxClassification.OpenGroup:
                        if (next != null)
                        {
                            // Some operators cannot precede a parenthesis and some operators cannot follow one.
                            switch (next.Value)
                            {
                                case SyntaxClassification.Delimiter:
                                    throw new KaluzaException(ModelMessages.InvalidExpression(peek.Index, peek.Text));
                            }
                        }

                        // Push a parenthesis onto the stack. This will mark the scope.
                        stack.Push(new SyntacticAnalyzerStackItem(SyntacticAnalyzerStackItemType.Open, node, precedence));

                        // Create a new scope.
                        tree.Create();
                    break;

                    case SyntaxClassification.CloseGroup:
                        if (next != null)
                        {
                            // Some operators cannot precede a parenthesis and some operators cannot follow one.
                            switch (next.Value)
                            {
                                // A literal directly after ")" has no operator joining them, as in
                                // "(a) b".
                                case SyntaxClassification.Literal:
                                    throw new KaluzaException(ModelMessages.InvalidExpression(peek.Index, peek.Text));
                            }
                        }

                        // Pop all of the operators off of the stack. If we don't have enough operators, then throw an error. It's okay to
                        // have too few operators.
                        PopOperators(stack, tree.Current, 0, token.Index, token.Text);
                        // The stack is empty when there was no matching "(", since PopOperators
                        // stops at an open parenthesis.
                        if (stack.Count <= 0) throw new KaluzaException(ModelMessages.MissingParenthesisInFormula1(token.Index, token.Text));

                        // Remove the open parenthesis from the stack. This parenthesis will mark the start of this scope.
                        stack.Pop();

                        // Pop all of the arguments in the scope into a new scope.
                        if ((stack.Count > 0) && (stack.Peek().NodeType == SyntacticAnalyzerStackItemType.Function))
                        {
                            // Get the function from the stack.
                            var fn = stack.Pop().Node;
                            // All the argument nodes in the scope are moved into the function
                            // node. Their order follows how SyntacticNode.Pop and Push behave. A
                            // call with no arguments, such as "F()", gets no children.
                            PopArguments(fn, tree.Current);
                            tree.Destroy();

                            // Push the node onto the stack.
                            PushNode(tree.Current, fn, stack, token);
                        }
                        else
                        {
                            // You cannot have an empty group.
                            if (tree.Current.Children.Any() == false) throw new KaluzaException(ModelMessages.InvalidExpression(token.Index, token.Text));

                            // If the current node is a unary operator, then we need to add it as a child of the stack top.
                            if ((stack.Count > 0) && (stack.Peek().NodeType == SyntacticAnalyzerStackItemType.UnaryOperator))
                            {
                                // Get the unary operator in the stack.
                                var op = stack.Pop().Node;
                                // When a parenthesised group follows a unary operator, as in "NOT
                                // (a)", the group's single result becomes the operator's operand.
                                // Any other children of the scope are dropped.
                                op.Push(tree.Current.Pop());
                                tree.Destroy();

                                // Push the node onto the stack.
                                PushNode(tree.Current, op, stack, token);
                            }
                            else
                            {
                                // Convert the scope to a group.
                                var group = tree.Current;
                                tree.Destroy();
                                // A plain group is flattened: its children move into the enclosing
                                // scope, so parentheses leave no node of their own in the tree.
                                PopArguments(tree.Current, group);
                            }
                        }
                    break;

                    case SyntaxClassification.Literal:
                        if (next != null)
                        {
                            // The next token cannot be a literal.
                            if (next.Value == SyntaxClassification.Literal) throw new KaluzaException(ModelMessages.InvalidExpression(peek.Index, peek.Text));

                            // If the next token is an open parenthesis, then the current literal must be a function name.
                            if (next.Value == SyntaxClassification.OpenGroup)
                            {
                                // Convert the node to a text node.
                                var fn = new SyntacticNode(node.Token, node.Token.Text);
                                stack.Push(new SyntacticAnalyzerStackItem(SyntacticAnalyzerStackItemType.Function, fn, precedence));
                            }
                            else PushNode(tree.Current, new SyntacticNode(token, null), stack, token);
                        }
                        else PushNode(tree.Current, new SyntacticNode(token, null), stack, token);
                    break;
                }

                // Track the previous classification.
                prev = current;
            }

            // We must be done scanning. Pop everything off of the stack.
            return UnwindStack(stack, tree.Current);
        }

        /// <summary>
        /// Pop all of the arguments off of the stack.
        /// </summary>
        /// <param name="op">The operator to be populated with the arguments.</param>
        /// <param name="args">The arguments to use.</param>
        private static void PopArguments(SyntacticNode op, SyntacticNode args)
        {
            while (args.Children.Any()) op.Push(args.Pop());
        }

        /// <summary>
        /// Pop all of the arguments off of the stack.
        /// </summary>
        /// <param name="op">The operator to be populated with the arguments.</param>
        /// <param name="args">The arguments to use.</param>
        /// <param name="count">The number of arguments.</param>
        /// <param name="index">The index of the error if something bad happens.</param>
        /// <param name="text">The text of the token in case something bad happens.</param>
        private static void PopArguments(SyntacticNode op, SyntacticNode args, int count, int index, string text)
        {
            // Each operand is taken from the end of the scope, and the finished operator is pushed
            // back as a single operand. For example, [a, b] with ADD becomes [ADD(a, b)].
            for (var i = 0; i < count; i++)
            {
                // A missing operand, as in "a +", throws with the position of the token that
                // triggered the reduction.
                if (!args.Children.Any()) throw new KaluzaException(ModelMessages.InvalidExpression(index, text));
                op.Push(args.Pop());
            }
            args.Push(op);
        }

        /// <summary>
        /// Pop operators from the stack.
        /// </summary>
        /// <param name="stack">The stack of operators.</param>
        /// <param name="args">The current scope.</param>
        /// <param name="precedence">The precedence of the focus operator.</param>
        /// <param name="index">The index of the token.</param>
        /// <param name="text">The text of the token.</param>
        private static void PopOperators(Stack<SyntacticAnalyzerStackItem> stack, SyntacticNode args, int precedence, int index, string text)
        {
            // The loop stops at an open parenthesis so that it never reduces across a group
            // boundary.
            while ((stack.Count > 0) && (stack.Peek().NodeType != SyntacticAnalyzerStackItemType.Open) && (precedence <= stack.Peek().Precedence))
            {
                var item = stack.Pop();
                switch (item.NodeType)
                {
                    case SyntacticAnalyzerStackItemType.BinaryOperator:
                        PopArguments(item.Node, args, 2, index, text);
                    break;

                    case SyntacticAnalyzerStackItemType.UnaryOperator:
                        PopArguments(item.Node, args, 1, index, text);
                    break;

                    case SyntacticAnalyzerStackItemType.Text:
                        PopArguments(item.Node, args, 0, index, text);
                    break;

                    // A function marker cannot be reduced by precedence, so one left above an open
                    // parenthesis is reported as an invalid expression.
                    default:
                        throw new KaluzaException(ModelMessages.InvalidExpression(index, text));
                }
            }
        }

        /// <summary>
        /// Push a node onto the stack.
        /// </summary>
        /// <param name="current">The current scope.</param>
        /// <param name="node">The current node.</param>
        /// <param name="stack">The current stack.</param>
        /// <param name="token">The current lexical token.</param>
        private static void PushNode(SyntacticNode current, SyntacticNode node, Stack<SyntacticAnalyzerStackItem> stack, LexicalToken token)
        {
            // Set the last token bof the node.
            node.EndToken = token;

            // See if we have unary operators on the stack (-, !...)
            current.Push(node);
            // Every pending unary operator is applied to the operand just pushed, innermost first,
            // so "NOT NOT a" becomes NOT(NOT(a)). This happens before any binary operator is
            // considered, which is why unary operators bind tighter.
            while ((stack.Count > 0) && (stack.Peek().NodeType == SyntacticAnalyzerStackItemType.UnaryOperator))
            {
                PopArguments(stack.Pop().Node, current, 1, token.Index, token.Text);
            }
        }

        /// <summary>
        /// Unwind the stack of operators.
        /// </summary>
        /// <param name="stack">The stack of operators.</param>
        /// <param name="args">The current scope.</param>
        private static SyntacticNode UnwindStack(Stack<SyntacticAnalyzerStackItem> stack, SyntacticNode args)
        {
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                switch (item.NodeType)
                {
                    case SyntacticAnalyzerStackItemType.BinaryOperator:
                        PopArguments(item.Node, args, 2, item.Node.Token.Index, item.Node.Token.Text);
                    break;

                    case SyntacticAnalyzerStackItemType.Function:
                        // A function marker still on the stack here had no matching ")", but the
                        // open parenthesis above it throws first. A unary operator left with no
                        // operand falls to the default case and throws.
                        PopArguments(item.Node, args, 1, item.Node.Token.Index, item.Node.Token.Text);
                    break;

                    case SyntacticAnalyzerStackItemType.Text:
                        PopArguments(item.Node, args, 0, item.Node.Token.Index, item.Node.Token.Text);
                    break;

                    case SyntacticAnalyzerStackItemType.Open:
                        throw new KaluzaException(ModelMessages.MissingParenthesisInFormula2(item.Node.Token.Index, item.Node.Token.Text));

                    default:
                        throw new KaluzaException(ModelMessages.InvalidExpression(item.Node.Token.Index, item.Node.Token.Text));
                }
            }
            // More than one operand left at the top level means two operands were never joined by
            // an operator.
            if (args.Children.Count() > 1)
            {
                var end = args.Children.Last();
                throw new KaluzaException(ModelMessages.InvalidExpression(end.Token.Index, end.Token.Text));
            }
            return args.Children.FirstOrDefault();
        }

        #endregion

        #region ' Internals '

        /// <summary>
        /// Gets the root node in the generated tree.
        /// </summary>
        private SyntacticNode _Root;

        #endregion
    }
}
