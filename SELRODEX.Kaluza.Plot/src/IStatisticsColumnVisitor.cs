/*
 * Visitor with one Visit overload for each of the three statistics column types.
 */
namespace SELRODEX.Kaluza.Plot
{
	public interface IStatisticsColumnVisitor
	{
		void Visit(FormattedStatisticsColumn column);

		void Visit(StatisticsColumn column);

		void Visit(StatisticsValueColumn column);
	}
}
