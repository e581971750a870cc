/*
 * Attaches and detaches caller-supplied mouse move, mouse down and double-click handlers on the
 * sheet view that is current at the time of each call. Every method reads Host.CurrentSheetView
 * afresh, so an unregister call must run while the same sheet is still current. After a sheet
 * switch, it detaches from the new view and the handler stays on the old one.
 */
using System.Windows.Input;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza.Plugin.UIService
{
    internal class SheetViewService :
        BasePluginService
    {

        public SheetViewService(PluginServiceManager host)
            : base(host)
        {
        }

        public void RegisterCurrentSheetViewMouseMoveEvent(MouseEventHandler mouseMoveEvent)
        {
            // Adding the same handler twice attaches it twice, and it then takes two unregister
            // calls to remove it.
            var CurrSheetView = Host.CurrentSheetView;
            CurrSheetView.MouseMove += mouseMoveEvent;
        }

        public void UnRegisterSheetViewMouseMoveEvent(MouseEventHandler registeredMouseMoveEvent)
        {
            var currSheetView = Host.CurrentSheetView;
            currSheetView.MouseMove -= registeredMouseMoveEvent;
        }

        public void RegisterCurrentSheetViewMouseDownEvent(MouseButtonEventHandler mouseDownEvent)
        {
            SheetBaseView currSheetView = Host.CurrentSheetView;
            currSheetView.MouseDown += mouseDownEvent;
        }

        public void UnRegisterSheetViewMouseDownEvent(MouseButtonEventHandler registeredMouseDownEvent)
        {
            var currSheetView = Host.CurrentSheetView;
            currSheetView.MouseDown -= registeredMouseDownEvent;
        }

        public void RegisterCurrentSheetViewMouseDoubleClickEvent(MouseButtonEventHandler mouseDownEvent)
        {
            SheetBaseView currSheetView = Host.CurrentSheetView;
            currSheetView.MouseDoubleClick += mouseDownEvent;
        }

        public void UnRegisterSheetDoubleClickEvent(MouseButtonEventHandler registeredMouseDownEvent)
        {
            var currSheetView = Host.CurrentSheetView;
            currSheetView.MouseDoubleClick -= registeredMouseDownEvent;
        }
    }
}
