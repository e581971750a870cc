/*
 * Identifies a single sheet by a worklist entry's unique Guid, a sheet ID and a ribbon tab hint,
 * and resolves the entry and the sheet from an AnalysisModel when asked. The entry is located with
 * FindById rather than by position. Two selections are equal only when all three values match, and
 * no presenter is kept.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet
{
  [Serializable]
  public class SheetSelection : ISelection, IProtocolSelection
  {
    private int _SheetId;
    private Guid _WorklistEntryId;
    private RibbonTabType _Hint;

    /// <summary>
    /// Takes the manager presenter's current entry and sheet, with no hint.
    /// </summary>
    public SheetSelection(BaseSheetManagerPresenter presenter)
      : this(presenter.CurrentEntry.UniqueId, presenter.CurrentSheetM.ID, RibbonTabType.None)
    {
    }

    public SheetSelection(Guid worklistEntryId, int sheetId, RibbonTabType hint)
    {
      this._SheetId = sheetId;
      this._WorklistEntryId = worklistEntryId;
      this._Hint = hint;
    }


    // This is used when the user should make the selection.  A sheet ID is not available, in this
    // case.  Hence the SheetID is set to -1
    public SheetSelection(Guid worklistEntryId, RibbonTabType hint)
    {
      this._SheetId = -1;
      this._WorklistEntryId = worklistEntryId;
      this._Hint = hint;
    }

    #region ISelection Members

    public void Highlight()
    {
    }

    public object Hint
    {
      get { return _Hint; }
    }

    #endregion

    /// <summary>
    /// The sheet is searched only within the protocol of the entry resolved by GetWorklistEntry.
    /// </summary>
    public Model.Sheet GetSheet(IModel model)
    {
      var sheets = GetWorklistEntry(model).Protocol.Sheets;
      return sheets.FindSheet(_SheetId);
    }

    public WorklistEntry GetWorklistEntry(IModel model)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      return dataModel.Worklist.FindById(this._WorklistEntryId);
    }

    public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
    {
      return new List<Protocol> { this.GetWorklistEntry(model).Protocol };
    }

    /// <summary>
    /// The hint counts too, so the same sheet under a different ribbon tab hint is a different
    /// selection.
    /// </summary>
    public bool IsSameSelection(ISelection otherSelection)
    {
      SheetSelection selection = otherSelection as SheetSelection;
      if (selection == null)
        return false;

      return
        this._WorklistEntryId == selection._WorklistEntryId &&
        this._SheetId == selection._SheetId &&
        this._Hint == selection._Hint;
    }

    /// <summary>
    /// Nothing is stored: the getter always returns null and the setter discards the value.
    /// </summary>
    public IPresenter Presenter
    {
      get
      {
        return null;
      }
      set
      {
      }
    }
  }
}
