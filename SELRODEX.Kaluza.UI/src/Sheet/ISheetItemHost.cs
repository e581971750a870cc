using System.Windows.Documents;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// What a sheet item presenter reads from the sheet, print canvas or renderer that holds it.
    /// </summary>
    public interface ISheetItemHost
    {
        AnalysisModel Model { get; }

        Model.Sheet Sheet { get; }

        WorklistEntry WorklistEntry { get; }

        int WorklistEntryIndex { get; }

        double ScaleFactor { get; }

        ScaleTransform ScaleTransform { get; }

        SheetTool CurrentSheetToolType { get; }

        InteractionMode InteractionMode { get; }

        bool IsModelValid { get; }

        /// <summary>
        /// Goes back to the default tool; false when the current tool is kept.
        /// </summary>
        bool ResetToDefaultTool();

        Adorner CreateSelectionAdorner(BaseSheetItemView itemView);

        void Invalidate();
    }
}
