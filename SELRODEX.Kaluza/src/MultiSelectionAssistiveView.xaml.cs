/*
 * Shows assistive content for a selection of several worklist entries and exposes three tool-tip
 * texts for its XAML to bind to. Each text is a current-culture resource string formatted with a
 * maximum count and fixed when the instance is created. The control is its own DataContext, so the
 * bindings resolve against these properties.
 */
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza
{
    /// <summary>
	/// Interaction logic for MultiSelectionAssistiveView.xaml
	/// </summary>
    public partial class MultiSelectionAssistiveView : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// Field initialisers run before the constructor, so each text is computed once per
        /// instance; composite and compensation both use Worklist.GetMaximumCount(1).
        /// </summary>
        private string _AddToNewCompositeToolTip = string.Format(CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Common_AddToNewCompositeDescription, Worklist.GetMaximumCount(1));
        private string _AddToNewCompensationToolTip = string.Format(CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Common_AddToNewCompensationDescription, Worklist.GetMaximumCount(1));
        private string _MergeDataSetsToolTip = string.Format(CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Common_MergeDataSetsDescription, DataSegmentList.MaximumCount);

		public MultiSelectionAssistiveView()
		{
			this.InitializeComponent();

            // Setting the control as its own DataContext lets the XAML bind directly to the
            // tool-tip properties below.
            this.DataContext = this;
		}

        public string AddToNewCompositeToolTip
        {
            get { return _AddToNewCompositeToolTip; }
        }

        public string AddToNewCompensationToolTip
        {
            get { return _AddToNewCompensationToolTip; }
        }

        public string MergeDataSetsToolTip
        {
            get { return _MergeDataSetsToolTip; }
        }
    }
}
