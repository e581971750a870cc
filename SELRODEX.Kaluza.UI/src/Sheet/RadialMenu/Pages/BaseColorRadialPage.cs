/*
 * Serves as a base radial page for coloring: it gives a resource header text and a fixed pack URI
 * icon, and its Update does nothing, so derived pages override it to react to the selection state.
 */
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// A radial page dedicated to coloring.
    /// </summary>
    public class BaseColorRadialPage : UserControl, IRadialPage
    {
        public string Header
        {
            get { return Properties.Resources.Sheet_RadialColoring; }
        }

        public string IconPath
        {
            get
            {
                return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/color_wheel.png";
            }
        }

        public virtual void Update(SelectionState state)
        { }
    }
}
