/*
 * Lets a view model act on the window that owns it, either closing that window or showing a themed
 * message box over it.
 */
using System.Windows;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.UserMgnt.Internal
{
    public class CFRViewInteractions : ICFRViewInteractions
    {
        private Window _OwnerWindow;

        public CFRViewInteractions(Window ownerWindow)
        {
            _OwnerWindow = ownerWindow;
        }

        public void CloseOwnerWindow()
        {
            if (_OwnerWindow != null)
            {
                _OwnerWindow.Close();
                // Clearing the reference makes a second close call do nothing; message boxes shown
                // afterwards get a null owner.
                _OwnerWindow = null;
            }
        }

        public bool ShowMessageBox(string msg, string title, MessageBoxButton btn, MessageBoxImage image)
        {
            // Returns true only when the box returns Yes; OK and every other result map to false.
            bool result = (ThemedMessageBox.Show(
                _OwnerWindow, false, "", msg, title, btn, image, MessageBoxResult.OK) == MessageBoxResult.Yes);

            if (result)
            {
                return true;
            }

            return false;
        }
    }
}
