using System.Linq;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Formulas as FormulaSyntax reads them. Evaluating a function with arguments goes through
    /// InterpreterFunctionInstance.Coerce, whose ColorTextValue holds a PresentationCore brush that
    /// Mono cannot load, so here formulas are parsed and checked, and only the argument-free default
    /// display formula is evaluated (AnalysisModelTests).
    /// </summary>
    public class FormulaTests
    {
        private static string Parse(string formula)
        {
            var syntax = new FormulaSyntax();
            return new SyntacticAnalyzer(new LexicalAnalyzer(formula, syntax).Tokens, syntax).ToString();
        }

        private static int ErrorCode(string formula)
        {
            return DataSet.CheckDisplayFormulaSyntax(formula).Messages.Single().ErrorCode;
        }

        [Fact]
        public void OperatorsBindByTheirPrecedenceAndAMinusAfterAnOperatorNegates()
        {
            Assert.Equal("+(\"1\",*(\"2\",\"3\"))", Parse("1+2*3"));
            Assert.Equal("*(+(\"1\",\"2\"),\"3\")", Parse("(1+2)*3"));
            Assert.Equal("^(^(\"2\",\"3\"),\"2\")", Parse("2^3^2"));
            Assert.Equal("*(\"3\",-(\"2\"))", Parse("3*-2"));
            Assert.Equal("&(&(KeyValue(\"$CYT\"),\" \"),DataSetName)", Parse("KeyValue(\"$CYT\") & \" \" & DataSetName()"));
        }

        [Fact]
        public void MalformedFormulasGetTheModelsOwnErrors()
        {
            Assert.Equal(ModelMessages.UnterminatedQuoteCode, ErrorCode("=KeyValue(\"$CYT)"));
            Assert.Equal(ModelMessages.MissingParenthesisInFormulaCode2, ErrorCode("=(1+2"));
            Assert.Equal(ModelMessages.MissingParenthesisInFormulaCode1, ErrorCode("=1+2)"));
            Assert.Equal(ModelMessages.FunctionDoesNotExistCode, ErrorCode("=Foo(1)"));
            Assert.Equal(ModelMessages.NoFunctionMatchingArgumentCountCode, ErrorCode("=KeyValue(\"a\", \"b\")"));
            Assert.Null(DataSet.CheckDisplayFormulaSyntax("=DataSetName()"));
        }
    }
}
