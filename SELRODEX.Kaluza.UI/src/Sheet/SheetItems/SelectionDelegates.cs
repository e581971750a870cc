using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Called with the gates chosen in a gate selection menu.
    /// </summary>
    public delegate void GateSelectionChanged(IList<Gate> gates);

    /// <summary>
    /// Called with the single gate chosen in a menu; null for no gate.
    /// </summary>
    public delegate void SelectedGateChanged(Gate gate);

    /// <summary>
    /// Called with the axis chosen or cleared in an axis parameter menu.
    /// </summary>
    public delegate void AxisSelectionChanged(AxisSettings axis);

    /// <summary>
    /// Called with the bin scale chosen for a histogram.
    /// </summary>
    public delegate void BinScaleSelection(BinScale scale);
}
