/*
 * Compiles a formula into a Func<object> as the base does, but every failure is thrown as a
 * KaluzaException instead of becoming an InterpreterError value. Text starting with "=" is
 * tokenized, built depth-first into a tree of function-instance Execute calls, and compiled. While
 * building, each Parameter call is checked against the allowed names and recorded. A parsed
 * formula that records no name is rejected. Prepare must run before Evaluate, which invokes the
 * compiled lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model
{
    public class ParameterFormulaInterpreter : Interpreter
    {
        /// <summary>
        /// Gets the normal parameters which have been referenced.
        /// </summary>
        public List<string> GetReferencedParameters()
        {
            // This returns the live list rather than a copy, so callers see later additions, and
            // their own edits change this interpreter's list.
            return _ReferencedParameters;
        }
        /// <summary>
        /// The normal parameters which have been referenced.
        /// </summary>
        private List<string> _ReferencedParameters = new List<string>();

        /// <summary>
        /// When this is null, Parameter accepts any name.
        /// </summary>
        private List<string> _NormalParameters;
        /// <summary>
        /// Initializes a new instance of the ParameterFormulaInterpreter class with the specified string, InterpreterContext, InterpreterEngine, and List{string}.
        /// </summary>
        /// <param name="text">The string to be interpreted by this Interpreter.</param>
        /// <param name="context">The InterpreterContext that this Interpreter is using.</param>
        /// <param name="engine">The InterpreterEngine that this Intepreter is using.</param>
        public ParameterFormulaInterpreter(string text, InterpreterContext context, InterpreterEngine engine, List<string> normalParameters)
            : base(text, context, engine)
        {
            _NormalParameters = normalParameters;
        }

        /// <summary>
        /// Evaluates the Func local variable, which will call a method defined in the InterpreterEngine.
        /// </summary>
        /// <returns>The result of calling the defined function.</returns>
        public override object Evaluate()
        {
            try
            {
                // Failures propagate instead of being returned. A KaluzaException is rethrown with
                // its messages, and division by zero, memory exhaustion or anything else,
                // including a call made before Prepare set _Lambda, becomes a KaluzaException with
                // the matching message.
                return _Lambda();
            }
            catch (KaluzaException ex)
            {
                var messages = ex.Messages.ToArray();
                throw new KaluzaException(messages);
            }
            catch (DivideByZeroException ex)
            {
                var message = ModelMessages.DivideByZero();
                throw new KaluzaException(message);
            }
            catch (OutOfMemoryException ex)
            {
                var message = ModelMessages.FormulaEvaluateInsufficientMemory();
                throw new KaluzaException(message);
            }
            catch (Exception ex)
            {
                var message = ModelMessages.FormulaEvaluateUnexpectedError();
                throw new KaluzaException(message);
            }
        }
        /// <summary>
        /// Converts the string to a collection of local variables (InterpreterFunctionInstance) and functions.
        /// </summary>
        public virtual void Prepare()
        {
            Expression tree = null;
            try
            {
                // The list is created before building so that each function instance made below
                // can be released by the base Dispose.
                _Disposables = new List<IDisposable>();
                // Text without a leading "=", including empty text, compiles to a constant string
                // and skips the parameter check.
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
            catch (KaluzaException ex)
            {
                // This catch precedes the general one so that specific build messages, such as
                // unknown functions or invalid names, are kept rather than replaced by the
                // unexpected-error message.
                var messages = ex.Messages.ToArray();
                throw new KaluzaException(messages);
            }
            catch (OutOfMemoryException ex)
            {
                var message = ModelMessages.FormulaPrepareInsufficientMemory();
                throw new KaluzaException(message);
            }
            catch (Exception ex)
            {
                var message = ModelMessages.FormulaPrepareUnexpectedError();
                throw new KaluzaException(message);
            }
            try
            {
                // Converting to object lets int, double and string results fit Func<object>. A
                // compile failure is reported as a preparation error.
                _Lambda = Expression.Lambda<Func<object>>(Expression.Convert(tree, typeof(object))).Compile();
            }
            catch (Exception ex)
            {
                _Lambda = null;
                var message = ModelMessages.FormulaPrepareUnexpectedError();
                throw new KaluzaException(message);
            }
        }
        /// <summary>
        /// Builds an expression tree based upon the syntax provided in the specified string by creating new LexicalAnalyzer and SyntaxAnalyzer objects and calling the BuildExpressionNode on the SyntaxAnalyzer's Root property.
        /// </summary>
        /// <param name="text">The text syntax to be converted into an expression tree.</param>
        /// <param name="syntax">The Syntax to be used to create the corresponding LexicalAnalyzer and SyntaxAnalyzer objects.</param>
        protected override Expression BuildExpressionTree(string text, Syntax syntax)
        {
            try
            {
                LexicalAnalyzer lexical = new LexicalAnalyzer(text, syntax, 2);
                SyntacticAnalyzer syntactic = new SyntacticAnalyzer(lexical.Tokens, syntax);
                if (syntactic.Root == null)
                {
                    // An empty parse returns before the count check, so it is not rejected for
                    // lacking parameters.
                    return Expression.Constant(string.Empty);
                }
                // The whole tree is built before the count check, so Parameter calls nested inside
                // other arguments also count.
                Expression tree = BuildExpressionNode(syntactic.Root);
                if (_ReferencedParameters.Count <= 0)
                {
                    string errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.NewCustomizedParameterError_No_Referenced_Parameter);
                    var message = ModelMessages.CommonStringErrorMessage(errorMessage);
                    throw new KaluzaException(message);
                }
                return tree;
            }
            catch (KaluzaException exception)
            {
                var messages = exception.Messages.ToArray();
                throw new KaluzaException(messages);
            }
        }
        protected override Expression BuildExpressionNode(SyntacticNode node)
        {
            if (node.FunctionName != null)
            {
                InterpreterFunctionDefinition definition = _Context.GetFunctionDefinition(node.FunctionName);
                if (definition == null || (definition.Internal && node.Token.Text == node.FunctionName))
                {
                    ModelMessage error = ModelMessages.FunctionDoesNotExist(node.FunctionName);
                    throw new KaluzaException(error);
                }
                Expression[] parameters = node.Children.Select(a => BuildExpressionNode(a)).ToArray();
                int i = parameters.FirstIndex(a => a == null);
                if (i >= 0)
                {
                    ModelMessage error = ModelMessages.NullFunctionArgument(node.FunctionName, i + 1);
                    throw new KaluzaException(error);
                }
                if (node.FunctionName.Equals("Parameter"))
                {
                    // One character is dropped from each end of the first argument's expression
                    // text. Text shorter than two characters makes Substring throw, and Prepare
                    // reports that as an unexpected preparation error.
                    string input = parameters.GetValue(0).ToString();
                    // get rid of the "'" at the begin and end of input
                    input = input.Substring(1, input.Length - 2);
                    if (_NormalParameters != null && !_NormalParameters.Contains(input))
                    {
                        string errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.NewCustomizedParameterError_Invalid_Parameter, input);
                        var errorObj = ModelMessages.CommonStringErrorMessage(errorMessage);
                        throw new KaluzaException(errorObj);
                    }
                    // A name is appended each time it occurs, so repeated use adds duplicates.
                    _ReferencedParameters.Add(input);
                }
                // The maximum is the attribute count. Walking back from the last attribute, each
                // trailing OptionalInteger or Scale, or WavelengthGate when there is exactly one
                // data set, lowers the minimum by one, and any other type stops the walk. For
                // example, one other type followed by OptionalInteger and Scale accepts 1 to 3
                // arguments.
                var attributes = definition.Attributes.Values.OrderBy(a => a.Index).ToArray();
                int minCount = attributes.Length;
                int maxCount = attributes.Length;
                foreach (var a in attributes.Reverse())
                {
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
                _Disposables.Add(function);
                UnaryExpression[] arguments = parameters.Select(a => Expression.Convert(a, typeof(object))).ToArray();
                NewArrayExpression array = Expression.NewArrayInit(typeof(object), arguments);
                // The instance's Prepare is compiled and run now, during building, evaluating the
                // arguments once. Execute is only placed in the tree and runs on each evaluation.
                if (definition.Prepare)
                {
                    Expression prepareCall = Expression.Call(Expression.Constant(function), "Prepare", null, array);
                    Expression.Lambda<Action>(prepareCall).Compile().Invoke();
                }
                Expression functionExpression = Expression.Call(Expression.Constant(function), "Execute", null, array);
                return functionExpression;
            }
            int n;
            double d;
            // Literal tokens stay text. Other tokens become an int if they parse as one, else a
            // double, else text, so 3 becomes int and 3.5 becomes double.
            if (node.Token.TokenType != LexicalTokenType.Literal)
            {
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
    }
}
