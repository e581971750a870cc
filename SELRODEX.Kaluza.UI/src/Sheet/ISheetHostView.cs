using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// A view that hosts sheets; the sheet commands read its model and sheet manager through it.
    /// </summary>
    public interface ISheetHostView
    {
        AnalysisModel Model { get; }

        BaseSheetManagerPresenter SheetHost { get; }

        bool IsMVPLinked { get; }
    }
}
