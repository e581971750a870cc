/*
 * Evaluates a parameter formula for a given operator by prefixing it with an equals sign and
 * running it through the model's formula interpreter with a DummyEngine instance, calling Prepare
 * before Evaluate.
 */
using SELRODEX.Kaluza.Compute;
using KModel = SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
	internal class ParameterFormulaEvaluator : IParameterFormulaEvaluate
	{
		#region IParameterFormulaEvaluate Members

		public object Evaluate(ParameterOperator paramOperator, string plainFormula)
		{
			string theFormula = "=" + plainFormula;
			var context = new KModel.ParameterFormulaContext(paramOperator);
			var engine = new Kaluza.Model.DummyEngine();
			var interpreter = new KModel.ParameterFormulaInterpreter(theFormula, context, engine, null);
			interpreter.Prepare();
			return interpreter.Evaluate();
		}

		#endregion
	}
}
