/*
 * Callback that receives a list of information sheet item row results.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    public delegate void SynchResults(System.Collections.Generic.List<InformationSheetItemRowResult> resultlist);
}
