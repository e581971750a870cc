using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    /// <summary>
    /// Binds a page element to a member of the selection state of the radial menu that shows the
    /// page, e.g. <c>{RadialMenu:RadialMenuBinding SheetItems}</c>.
    /// </summary>
    public class RadialMenuBinding : Binding
    {
        public RadialMenuBinding(string path)
            : base("State." + path)
        {
            this.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RadialMenuBase), 1);
        }
    }
}
