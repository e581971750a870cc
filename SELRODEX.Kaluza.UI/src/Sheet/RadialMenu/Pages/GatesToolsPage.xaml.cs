/*
 * Shows the sheet's gate and drawing tools as one page of the radial menu, with a header and icon
 * for its tab. Update syncs the page's toggle buttons with the host's active sheet tool, so it
 * must run after construction whenever the tool or the application mode changes. In acquisition
 * mode it also collapses the annotation, marker, line and frame tools.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;


namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// This class is used to show sheet gate tools.
    /// </summary>
    public partial class GatesToolsPage : IRadialPage
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GatesToolsPage()
        {
            // Creates the named tool buttons declared in the XAML. Update reads those fields, so
            // it relies on this having run first.
            InitializeComponent();
        }

        /// <summary>
        /// This method will update the page's control based on the current sheet state.
        /// </summary>
        /// <param name="state">the current selection state</param>
        public void Update(SelectionState state)
        {
            // Only these six elements are collapsed. The gating, zoom and pan tools stay visible
            // in acquisition mode.
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                // Hide the annotation, marker and line tools and their separator line while in the acquisition mode
                _AnnotationTool.Visibility = Visibility.Collapsed;
                _MarkerTool.Visibility = Visibility.Collapsed;
                _BasicLineTool.Visibility = Visibility.Collapsed;
                _ArrowLineTool.Visibility = Visibility.Collapsed;
                _RectangleFrameTool.Visibility = Visibility.Collapsed;
                _Line.Visibility = Visibility.Collapsed;
            }

            // Each line compares the host's current tool with one tool value, so at most the
            // matching button is checked. For example, when CurrentSheetToolType is Polygon, only
            // _PolygonTool ends up checked. A null state short-circuits every line to false and
            // unchecks all buttons.
            _AnnotationTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Annotation;
            _MarkerTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Marker;
            _EllipseTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Ellipse;
            _HingedTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Hinged;
            _LinearTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Linear;
            _VerticalTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Vertical;
            _PolygonTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Polygon;
            _QuadrantTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Quadrant;
            _RectangleTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Rectangle;
            _AutoGateTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.AutoGate;
            _FreehandTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.Freehand;
            _ZoomInTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.ZoomIn;
            _ZoomOutTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.ZoomOut;
            _PanTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.PanTool;
            // The line and frame tools are still checked or unchecked even when the acquisition
            // branch has collapsed them.
            _BasicLineTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.BasicLine;
            _ArrowLineTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.ArrowLine;
            _RectangleFrameTool.IsChecked = state != null && state.Host.CurrentSheetToolType == SheetTool.RectangleFrame;
        }

        /// <summary>
        /// Header of the page.
        /// </summary>
        public string Header { get { return Properties.Resources.Sheet_GatesToolsTab; } }

        /// <summary>
        /// Image for the page icon
        /// </summary>
        public string IconPath { get { return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/regions.png"; } }
    }
}
