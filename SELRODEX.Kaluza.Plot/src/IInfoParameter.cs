/*
 * Ties a parameter to its information plot through one read-only Plot property.
 */
namespace SELRODEX.Kaluza.Plot
{
    public interface IInfoParameter 
    {
        InformationPlotBase Plot { get; }
    }
}
