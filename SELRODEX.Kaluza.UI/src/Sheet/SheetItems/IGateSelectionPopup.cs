using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// A pop-up menu that lists the gates of a data set to choose from.
    /// </summary>
    public interface IGateSelectionPopup
    {
        bool ShowUngatedEntry { get; set; }

        bool SupportsMultipleGateSelection { get; set; }

        IList<Gate> AvailableGates { get; set; }

        DataSetRef SelectedDataSet { get; set; }

        IList<Gate> SelectedGates { get; set; }

        GateHistoryList RecentGates { get; set; }

        GateSelectionChanged GateSelectionChanged { get; set; }

        Action GateSelectionMenuClosed { get; set; }

        void Display(FrameworkElement parent, PlacementMode desiredPlacement, string menuName);
    }
}
