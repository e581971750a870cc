using System.Windows.Controls;
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Shared base for display pages, giving the localized header and icon, with an Update that
    /// does nothing by default.
    /// </summary>
    public class BaseDisplayRadialPage : UserControl, IRadialPage
    {
        #region IRadialPage Members
        /// <summary>
        /// Gets the localized name of the radial menu page.
        /// </summary>
        public string Header
        {
            get
            {
                return Properties.Resources.Sheet_RadialDisplay;
            }
        }

        /// <summary>
        /// Gets the URL of the icon for the radial menu page.
        /// </summary>
        public string IconPath
        {
            get
            {
                return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/monitor2.png";
            }
        }

        /// <summary>
        /// Updates the view with the appropriate settings.
        /// </summary>
        public virtual void Update(SelectionState state)
        {

        }
        #endregion
    }
}
