/*
 * A formula bound to an information plot, worked through clear, prepare, evaluate and reset steps.
 */
namespace SELRODEX.Kaluza.Plot
{
	public interface IFormula
	{
		InformationPlotBase Plot
		{
			get;
		}

		void Clear();

		void Prepare();

		object Evaluate();

		void Reset();
	}
}
