/*
 * Records a set of sheet item node IDs together with a worklist entry index, and looks them up in
 * an AnalysisModel only when asked, rather than holding the items themselves. Constructors and the
 * two static factories collect IDs from a sheet's selected items, from the QC template plot sheets
 * of the first entry, from a single node, or from a given list. Later calls (VisitAll, GetSheet,
 * GetSheetItems and the event-display queries) resolve each ID through the entry's protocol sheets
 * with FindNode. Only the IDs and the index are serialized, because the presenter field is marked
 * non-serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet
{
  [Serializable]
  public class SheetItemSelection : IDisplaysGatedEventsSelection, IDisplaysEventsSelection, ISelection, IProtocolSelection
  {
    /// <summary>
    /// Set only by the presenter constructor or the Presenter setter; every other constructor
    /// leaves it null, and it is null again after deserialization.
    /// </summary>
    [NonSerialized]
    IPresenter _Presenter;
    /// <summary>
    /// IDs keep insertion order and duplicates are not filtered out; IsSameSelection depends on
    /// this order.
    /// </summary>
    List<int> NodeIdentifiers;
    public IEnumerable<int> Identifiers
    {
      get
      {
        return NodeIdentifiers.AsReadOnly();
      }
    }

    public int WorklistEntryIndex { get; private set; }
    /// <summary>
    /// Chains to the (index, node) constructor using the host's entry index, so the selection holds
    /// exactly this presenter's node, and then keeps the presenter.
    /// </summary>
    public SheetItemSelection(BaseSheetItemPresenter presenter)
      : this(presenter.Host.WorklistEntryIndex, presenter.Node)
    {
      _Presenter = presenter;
    }

    /// <summary>
    /// Expects an AnalysisModel and copies the IDs of the items currently selected on that entry's
    /// selected sheet.
    /// </summary>
    public SheetItemSelection(IModel model, int worklistIndex)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      this.WorklistEntryIndex = worklistIndex;
      WorklistEntry entry = dataModel.Worklist[worklistIndex];

      NodeIdentifiers = new List<int>();

      foreach (var itemNode in entry.Protocol.Sheets.SelectedSheet.GetSelectedItems())
      {
        NodeIdentifiers.Add(itemNode.ID);
      }
    }

    /// <summary>
    /// Always reads entry 0 and leaves WorklistEntryIndex at its default of 0, which matches it. It
    /// takes every node of each sheet flagged IsQCTemplatePlotSheet, not just the selected ones.
    /// </summary>
    public SheetItemSelection(IModel model)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      WorklistEntry entry = dataModel.Worklist[0];

      NodeIdentifiers = new List<int>();

      foreach (var sheet in entry.Protocol.Sheets)
      {
        if (sheet.IsQCTemplatePlotSheet)
        {
          foreach (var itemNode in sheet)
          {
            NodeIdentifiers.Add(itemNode.ID);
          }
        }
      }
    }

    public SheetItemSelection(int worklistIndex, Model.Sheet targetSheet)
    {
      this.WorklistEntryIndex = worklistIndex;

      NodeIdentifiers = new List<int>();

      foreach (var itemNode in targetSheet.GetSelectedItems())
      {
        NodeIdentifiers.Add(itemNode.ID);
      }
    }

    public SheetItemSelection(int worklistIndex, SheetItemNode node)
    {
      this.WorklistEntryIndex = worklistIndex;

      NodeIdentifiers = new List<int> { node.ID };
    }

    public SheetItemSelection(int worklistIndex, IEnumerable<int> nodeIds)
    {
      this.WorklistEntryIndex = worklistIndex;

      // The IDs are copied into a new list, so later changes to the caller's sequence do not reach
      // this selection.
      this.NodeIdentifiers = new List<int>(nodeIds);
    }

    /// <summary>
    /// Used only by the static factories, which set the index and fill the list themselves.
    /// </summary>
    private SheetItemSelection()
    {
      NodeIdentifiers = new List<int>();
    }

    public static SheetItemSelection FromActiveSheet(IModel model)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      var selection = new SheetItemSelection();
      selection.WorklistEntryIndex = dataModel.Worklist.SelectedEntryIndex;
      // A negative index means no entry is selected, so the factory throws instead of indexing the
      // worklist.
      if (selection.WorklistEntryIndex < 0)
        throw new InvalidOperationException();

      var sheet = dataModel.Worklist[selection.WorklistEntryIndex].Protocol.Sheets.SelectedSheet;
      // With no selected sheet the selection stays empty but still records the entry index.
      if (sheet != null)
      {
        IList<SheetItemNode> selectedItems = sheet.GetSelectedItems();
        foreach (var item in selectedItems)
        {
          selection.NodeIdentifiers.Add(item.ID);
        }
      }

      return selection;
    }

    public static SheetItemSelection GetSheetItemFromActiveSheet(IModel model, int plotID)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      var selection = new SheetItemSelection();
      selection.WorklistEntryIndex = dataModel.Worklist.SelectedEntryIndex;
      if (selection.WorklistEntryIndex < 0)
        throw new InvalidOperationException();

      var sheet = dataModel.Worklist[selection.WorklistEntryIndex].Protocol.Sheets.SelectedSheet;
      if (sheet != null)
      {
        // Keeps only the item whose ID equals plotID. For items 3, 7 and 9 with plotID 7 the
        // result is [7]; with no match it is empty.
        foreach (var item in sheet.ToList())
        {
          if (item.ID == plotID)
          {
            selection.NodeIdentifiers.Add(item.ID);
          }
        }
      }

      return selection;
    }

    public void VisitAll(IModel model, ISheetItemVisitor visitor)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      WorklistEntry entry = dataModel.Worklist[WorklistEntryIndex];

      foreach (var id in this.NodeIdentifiers)
      {
        // Each stored ID is assumed to still exist in the entry's sheets; items are visited in
        // stored order.
        entry.Protocol.Sheets.FindNode(id).Item.Accept(visitor);
      }
    }

    public int Count
    {
      get
      {
        return NodeIdentifiers.Count;
      }
    }

    public Protocol GetProtocol(IModel model)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      return dataModel.Worklist[WorklistEntryIndex].Protocol;
    }

    public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
    {
      return new List<Protocol> { this.GetProtocol(model) };
    }

    public WorklistEntry GetWorklistEntry(IModel model)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      return dataModel.Worklist[this.WorklistEntryIndex];
    }

    public Model.Sheet GetSheet(IModel model)
    {
      AnalysisModel dataModel = model as AnalysisModel;
      if (NodeIdentifiers.Count > 0)
        return dataModel.Worklist[WorklistEntryIndex].Protocol.Sheets.FindNode(NodeIdentifiers[0]).Sheet;
      return null;
    }

    #region IDisplaysGatedEventsSelection Members

    /// <summary>
    /// A lazy iterator: each lookup happens as the caller enumerates, against the model state at
    /// that moment.
    /// </summary>
    internal IEnumerable<SheetItem> GetSheetItems(AnalysisModel dataModel)
    {
      foreach (var itemId in this.NodeIdentifiers)
      {
        var item = dataModel.Worklist[this.WorklistEntryIndex].Protocol.Sheets.FindNode(itemId).Item;
        yield return item;
      }
    }

    public IEnumerable<IDisplaysEvents> GetIDisplaysEventsItems(IModel model)
    {
      // OfType drops items that do not implement the interface, so the result can be shorter than
      // Count.
      return GetSheetItems((AnalysisModel)model).OfType<IDisplaysEvents>();
    }

    public IEnumerable<IDisplaysGatedEvents> GetIDisplaysGatedEventsItems(IModel model)
    {
      return GetSheetItems((AnalysisModel)model).OfType<IDisplaysGatedEvents>();
    }

    #endregion

    /// <summary>
    /// Only another SheetItemSelection can match, and the comparison is order-sensitive, so [1, 2]
    /// and [2, 1] differ. The presenter is not compared.
    /// </summary>
    public bool IsSameSelection(ISelection otherSelection)
    {
      SheetItemSelection selection = otherSelection as SheetItemSelection;
      if (selection == null)
        return false;

      if (this.WorklistEntryIndex != selection.WorklistEntryIndex)
        return false;

      if (this.Count != selection.Count)
        return false;

      for (int i = 0; i < NodeIdentifiers.Count; i++)
      {
        if (NodeIdentifiers[i] != selection.NodeIdentifiers[i])
          return false;
      }

      return true;
    }

    public IPresenter Presenter
    {
      get
      {
        return _Presenter;
      }
      set
      {
        _Presenter = value;
      }
    }

    public void Highlight()
    {
    }

    public object Hint
    {
      // No hint is carried for item selections.
      get { return null; }
    }
  }
}
