/*
 * Shows the last import path of the selected image items and lets the user browse for a new image;
 * Update merges the paths across the selection, and BrowseClick passes the current selection to
 * SetImageAction.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.IO;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class ImageDataPage : BaseDataRadialPage
    {
        private SelectionState _CurrentState;

        public ImageDataPage()
        {
            InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;

            if (state == null)
            {
                return;
            }

            // Every selected item is cast to ImageSheetItem; the first one's path seeds the merge,
            // and the loop visits it again.
            string tmpPath = ((ImageSheetItem)_CurrentState.SheetItems[0].Item).LastImportPath;
            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                tmpPath = RadialMenuUtilities.MergeValues(tmpPath, ((ImageSheetItem)node.Item).LastImportPath);
            }

            if (string.IsNullOrEmpty(tmpPath))
            {
                // An empty merged path shows the no-value text, while a null one shows the
                // multiple-values text.
                _PathBox.Text = tmpPath != null ? Properties.Resources.Sheet_NoValue : Properties.Resources.Common_MultipleValues;
                _PathBox.ToolTip = _PathBox.Text;
            }
            else
            {
                // Only the file name is shown, with the full path in the tooltip.
                _PathBox.Text = Path.GetFileName(tmpPath);
                _PathBox.ToolTip = tmpPath;
            }
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null)
            {
                return;
            }
            // The box text, which may be a file name or one of the placeholder texts, is passed to
            // the browse call along with the model and the selection.
            SetImageAction.BrowseForImage(_CurrentState.Host.Model, _PathBox.Text, _CurrentState.SheetItemSelection);
        }
    }
}
