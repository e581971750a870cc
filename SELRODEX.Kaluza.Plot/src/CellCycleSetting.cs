/*
 * Declares a callback that passes one CellCycleResults value on to whoever handles it.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
namespace SELRODEX.Kaluza.Plot
{
    public delegate void CellCycleResultsToModel(CellCycleResults cellcycle);
}
