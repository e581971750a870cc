/*
 * Chooses whether text is handled as plain text or as a formula.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    public enum TextHandlingModes
    {
        PlainText,
        Formula,
    }
}
