using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The Interpreter class which interprets strings and evaluates their value based on the functions and constants in the script engine.
    /// </summary>
    public class Interpreter : IDisposable
    {
        /// <summary>
        /// The InterpreterContext that this Interpreter is using.
        /// </summary>
        protected InterpreterContext _Context = null;

        /// <summary>
        /// The collection of IDisposable objects that this Interpreter currently contains.
        /// </summary>
        protected List<IDisposable> _Disposables = null;

        /// <summary>
        /// The InterpreterEngine that this Interpreter is using.
        /// </summary>
        protected InterpreterEngine _Engine = null;

        /// <summary>
        /// The Func local variable that this Interpreter is using.
        /// </summary>
        protected Func<object> _Lambda = null;

        /// <summary>
        /// The string to be interpreted by this Interpreter.
        /// </summary>
        protected string _Text;

        /// <summary>
        /// Performs calculations associated with releasing unmanaged objects.
        /// </summary>
        public void Dispose()
        {
            // Disposes every function instance created while building the tree; a second call
            // finds the list null and only clears the fields.
            if (_Disposables != null)
            {
                foreach (IDisposable d in _Disposables)
                {
                    d.Dispose();
                }
            }
            _Context = null;
            _Disposables = null;
            _Lambda = null;
        }
        /// <summary>
        /// Evaluates the Func local variable, which will call a method defined in the InterpreterEngine.
        /// </summary>
        /// <returns>The result of calling the defined function.</returns>
        public virtual object Evaluate()
        {
            // If Prepare was never called, or compiling failed, _Lambda is null and the call
            // throws, so the last catch turns it into the unexpected-error result.
            try
            {
                return _Lambda();
            }
            catch (KaluzaException exception) 
            { 
                // Failures come back as an InterpreterError value rather than an exception, so
                // callers must check the result type.
                return new InterpreterError(exception.Messages.ToArray());
            }
            catch (DivideByZeroException)
            {
                return new InterpreterError(ModelMessages.DivideByZero());
            }
            catch (OutOfMemoryException)
            {
                return new InterpreterError(ModelMessages.FormulaEvaluateInsufficientMemory());
            }
            catch (Exception)
            {
                return new InterpreterError(ModelMessages.FormulaEvaluateUnexpectedError());
            }
        }
        /// <summary>
        /// Converts the result of the evaluation into a string.
        /// </summary>
        /// <returns>The result of the evaluation as a string.</returns>
        public string EvaluateString()
        {
            // Any result type other than double, int, Percent, string or InterpreterError is
            // rendered as an unexpected-return-type error.
            return ResultToString(_Engine, Evaluate());
        }
        /// <summary>
        /// Initializes a new instance of the Interpreter class with the specified string, InterpreterContext, and InterpreterEngine.
        /// </summary>
        /// <param name="text">The string to be interpreted by this Interpreter.</param>
        /// <param name="context">The InterpreterContext that this Interpreter is using.</param>
        /// <param name="engine">The InterpreterEngine that this Intepreter is using.</param>
        public Interpreter(string text, InterpreterContext context, InterpreterEngine engine)
        {
            _Context = context;
            _Engine = engine;
            _Text = text;
        }
        /// <summary>
        /// Converts the string to a collection of local variables (InterpreterFunctionInstance) and functions.
        /// </summary>
        public virtual void Prepare()
        {
            Expression tree = null;

            // Every failure below becomes a constant error tree, so Prepare itself does not throw
            // for a bad formula.
            try
            {
                // A fresh list each time, so the instances from an earlier Prepare are no longer
                // reachable for Dispose.
                _Disposables = new List<IDisposable>();

                // Only text starting with "=" is a formula; anything else, including empty text,
                // evaluates to itself as a string. For "=1+2" the parser sees "1+2".
                if (_Text.Length > 0 && _Text.Substring(0, 1) == "=")
                {
                    Syntax syntax = _Context.CreateSyntax();
                    tree = BuildExpressionTree(_Text.Substring(1), syntax);
                    
                }
                else
                {
                    tree = Expression.Constant(_Text);
                }
            }
            catch (OutOfMemoryException)
            {
                tree = GenerateError(ModelMessages.FormulaPrepareInsufficientMemory());
            }
            catch (Exception)
            {
                tree = GenerateError(ModelMessages.FormulaPrepareUnexpectedError());
            }
            try
            {
                // The tree is boxed to object so that numbers, strings and error constants all fit
                // one Func<object>.
                _Lambda = Expression.Lambda<Func<object>>(Expression.Convert(tree, typeof(object))).Compile();
            }
            catch (Exception)
            {
                // A null lambda is caught when Evaluate calls it and is reported as an unexpected
                // error.
                _Lambda = null;
            }
        }
        /// <summary>
        /// Converts the syntactic node into its corresponding lexical element.
        /// </summary>
        /// <param name="node">The SyntacticNode to be shown in its corresponding lexical element.</param>
        /// <returns>The System.Linq.Expressions.Expression that is equivalent to the specified SyntacticNode.</returns>
        protected virtual Expression BuildExpressionNode(SyntacticNode node)
        {
            if (node.FunctionName != null)
            {
                InterpreterFunctionDefinition definition = _Context.GetFunctionDefinition(node.FunctionName);
                // An internal function cannot be named directly: it is rejected when the token
                // text is the function name itself.
                if (definition == null || (definition.Internal && node.Token.Text == node.FunctionName))
                {
                    ModelMessage error = ModelMessages.FunctionDoesNotExist(node.FunctionName);
                    throw new KaluzaException(error);
                }
                // Arguments are built depth first, so nested functions are created and prepared
                // before their parent.
                Expression[] parameters = node.Children.Select(a => BuildExpressionNode(a)).ToArray();
                int i = parameters.FirstIndex(a => a == null);
                if (i >= 0)
                {
                    // Unlike the other failures this returns an error expression instead of
                    // throwing, so the rest of the tree is still built.
                    return GenerateError(ModelMessages.NullFunctionArgument(node.FunctionName, i + 1));
                }
                ArgAttribute[] attributes = definition.Attributes.Values.OrderBy(a => a.Index).ToArray();
                int minCount = attributes.Length;
                int maxCount = attributes.Length;
                // Trailing optional arguments lower the minimum count, scanning from the last one
                // and stopping at the first required one. With attributes (Gate, Scale,
                // OptionalInteger) the range is 1 to 3.
                foreach (var a in attributes.Reverse())
                {
                    // A wavelength gate may only be left out when there is exactly one data set.
                    if (a.ArgType == ArgType.WavelengthGate && _Context.DataSetCount == 1)
                    {
                        --minCount;
                    }
                    else if (a.ArgType == ArgType.OptionalInteger)
                    {
                        --minCount;
                    }
                    else if (a.ArgType == ArgType.Scale)
                    {
                        --minCount;
                    }
                    else
                    {
                        break;
                    }
                }
                if (parameters.Length < minCount || parameters.Length > maxCount)
                {
                    ModelMessage error = ModelMessages.NoFunctionMatchingArgumentCount(node.FunctionName, parameters.Length);
                    throw new KaluzaException(error);
                }
                InterpreterFunctionInstance function = definition.CreateInstance(node.FunctionName, _Context, _Engine);
                // Registered before Prepare runs, so Dispose reaches the instance even if a later
                // step throws.
                _Disposables.Add(function);
                UnaryExpression[] arguments = parameters.Select(a => Expression.Convert(a, typeof(object))).ToArray();
                NewArrayExpression array = Expression.NewArrayInit(typeof(object), arguments);
                if (definition.Prepare)
                {
                    Expression prepareCall = Expression.Call(Expression.Constant(function), "Prepare", null, array);
                    // Prepare runs once now, while the tree is being built, with the argument
                    // expressions evaluated at that moment; Execute runs on every Evaluate.
                    Expression.Lambda<Action>(prepareCall).Compile().Invoke();
                }
                Expression functionExpression = Expression.Call(Expression.Constant(function), "Execute", null, array);
                return functionExpression;                
            }
            int n;
            double d;
            // Quoted literals stay strings even when they look numeric, so '5' is text while 5 is
            // an int.
            if (node.Token.TokenType != LexicalTokenType.Literal)
            {
                // Integer parsing is tried first, so "3" becomes an int and "3.5" a double.
                if (Invariant.TryParse(node.Token.Text, out n))
                {
                    return Expression.Constant(n);
                }
                if (Invariant.TryParse(node.Token.Text, out d))
                {
                    return Expression.Constant(d);
                }
            }
            return Expression.Constant(node.Token.Text);
        }
        /// <summary>
        /// Builds an expression tree based upon the syntax provided in the specified string by creating new LexicalAnalyzer and SyntaxAnalyzer objects and calling the BuildExpressionNode on the SyntaxAnalyzer's Root property.
        /// </summary>
        /// <param name="text">The text syntax to be converted into an expression tree.</param>
        /// <param name="syntax">The Syntax to be used to create the corresponding LexicalAnalyzer and SyntaxAnalyzer objects.</param>
        protected virtual Expression BuildExpressionTree(string text, Syntax syntax)
        {
            try
            {
                LexicalAnalyzer lexical = new LexicalAnalyzer(text, syntax, 2);
                SyntacticAnalyzer syntactic = new SyntacticAnalyzer(lexical.Tokens, syntax);
                if (syntactic.Root == null)
                {
                    // A formula of only "=" or whitespace evaluates to an empty string.
                    return Expression.Constant(string.Empty);
                }
                return BuildExpressionNode(syntactic.Root);
            }
            catch (KaluzaException exception)
            {
                return GenerateError(exception.Messages.ToArray());
            }
        }
        /// <summary>
        /// Generates an error Expression object using the specified messagess.
        /// </summary>
        /// <param name="messages">The messages to created the error Expression object from.</param>
        /// <returns>The Expression object created from the error messages.</returns>
        protected static Expression GenerateError(params KaluzaMessage[] messages)
        {
            return Expression.Constant(new InterpreterError(messages));
        }
        /// <summary>
        /// Converts the specified result into its corresponding engine type.
        /// </summary>
        /// <param name="engine">The InterpreterEngine containing the result.</param>
        /// <param name="result">The result, to be evaluated and converted.</param>
        /// <returns>The result as a string.</returns>
        internal static string ResultToString(InterpreterEngine engine, object result)
        {
            if (result is double)
            {
                return engine.ToString((double)result);
            }
            if (result is int)
            {
                return engine.ToString((int)result);
            }
            if (result is Percent)
            {
                return engine.ToString((Percent)result);
            }
            string text = result as string;
            if (text != null)
            {
                return engine.ToString(text);
            }
            InterpreterError error = result as InterpreterError;
            if (error != null)
            {
                return engine.ToString(error);
            }
            return engine.ToString(new InterpreterError(ModelMessages.UnexpectedReturnType()));
        }
    }
}
