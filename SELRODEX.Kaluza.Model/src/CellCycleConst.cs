/*
 * Number of histogram bins used throughout the analysis.
 */
namespace SELRODEX.Kaluza.Model
{
    public class CellCycleConst
    {
        public const int BINNUM = 1024;
    }
}
