/*
 * Defines the sheet-level routed commands of the analysis UI and their handlers, held as static
 * CommandBinding instances that AddLocalBindings and AddPlotSliderBindings copy onto a BaseView
 * and the Remove methods take off again by reference. Most CanExecute handlers first call
 * ConfirmSheetHostState, then add checks of their own. That check needs a linked view with exactly
 * one selected worklist entry matching the host's current entry and, when asked, that the host's
 * current sheet is that entry's selected sheet. Execute handlers cast the sender to the host view,
 * mostly run a model action through Model.Execute, and often end with MakeAnchorVisible to put
 * keyboard focus back on the sheet. Paste reads the clipboard through ClipboardUtilities, checking
 * LastError after reads, and uses a private visitor to judge whether copied plot items fit the
 * selected sheet items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using SELRODEX.Kaluza.UI.Worklist;
using SELRODEX.Kaluza.UI.Common.Utilities;

namespace SELRODEX.Kaluza.UI.Sheet
{
  public static class SheetCommands
  {
    /// <summary>
    /// Read-only wrapper over the editing commands built in the static constructor; exposed through
    /// ToolCommands and not changed afterwards in this class.
    /// </summary>
    private static IList<ICommand> _ToolCommands;
    /// <summary>
    /// Bindings that every sheet host view receives through AddLocalBindings; the same instances
    /// are shared by all views, which is what lets RemoveLocalBindings remove them by reference.
    /// </summary>
    private static List<CommandBinding> _LocalCommands = new List<CommandBinding>();
    /// <summary>
    /// Bindings for views that carry plot sliders; holds only the compensation toggle, whose
    /// instance is also in _LocalCommands.
    /// </summary>
    private static List<CommandBinding> _PlotSliderCommands = new List<CommandBinding>();
    /// <summary>
    /// Keyboard gestures added together with _LocalCommands; holds the Ctrl+L gesture for
    /// PasteAsLinkCommand.
    /// </summary>
    private static List<InputBinding> _LocalInputBindings = new List<InputBinding>();

    public static readonly RoutedCommand QuickAutoSizeCommand = new RoutedCommand("QuickAutoSize", typeof(SheetCommands));
    public static readonly RoutedCommand AutoAlignCommand = new RoutedCommand("AutoAlign", typeof(SheetCommands));
    public static readonly RoutedCommand AddSheetCommand = new RoutedCommand("AddSheet", typeof(SheetCommands));
    public static readonly RoutedCommand CompareSheetCommand = new RoutedCommand("CompareSheet", typeof(SheetCommands));
    public static readonly RoutedCommand SelectLeftSheetCommand = new RoutedCommand("SelectLeftSheet", typeof(SheetCommands));
    public static readonly RoutedCommand DeleteSheetCommand = new RoutedCommand("DeleteSheet", typeof(SheetCommands));
    public static readonly RoutedCommand BeginRenameSheetCommand = new RoutedCommand("BeginRenameSheet", typeof(SheetCommands));
    public static readonly RoutedCommand EndRenameSheetCommand = new RoutedCommand("EndRenameSheet", typeof(SheetCommands));
    public static readonly RoutedCommand AddSheetItemCommand = new RoutedCommand("AddSheetItem", typeof(SheetCommands));

    /// <summary>
    /// Item types that AddSheetItemCommand accepts; CanExecuteAddSheetItem disables the command for
    /// any type missing here, for example LeveyJenning, which is added through
    /// AddQCSheetItemCommand instead.
    /// </summary>
    private static HashSet<SheetItemType> SupportedSheetItems = new HashSet<SheetItemType>()
    {
      SheetItemType.Density,
      SheetItemType.Dot,
      SheetItemType.Histogram,
      SheetItemType.Radar,
      SheetItemType.Text,
      SheetItemType.DateTime,
      SheetItemType.Signature,
      SheetItemType.QcSignature,
      SheetItemType.PageNumber,
      SheetItemType.Contour,
      SheetItemType.Tree,
      SheetItemType.OverlayHistogram,
      SheetItemType.OverlayDot,
      SheetItemType.OverlayDensity,
      SheetItemType.Image,
      SheetItemType.Information,
      SheetItemType.InformationEx,
      SheetItemType.Statistics,
      SheetItemType.Comparison,
      SheetItemType.CytoSettings,
      SheetItemType.CellCycle
    };

    public static readonly RoutedCommand AddMergedFileTimeHistogramCommand = new RoutedCommand("AddMergedFileTimeHistogramCommand", typeof(SheetCommands));
    public static readonly RoutedCommand ChangeToolCommand = new RoutedCommand("ChangeTool", typeof(SheetCommands));
    public static readonly RoutedCommand ChangeMaximizedItemCommand = new RoutedCommand("ChangeMaximizedItem", typeof(SheetCommands));
    public static readonly RoutedCommand PasteAsLinkCommand = new RoutedCommand("PasteAsLink", typeof(SheetCommands));
    public static readonly RoutedCommand ClearSelectionCommand = new RoutedCommand("ClearSelection", typeof(SheetCommands));
    public static readonly RoutedCommand SetGroupByCommand = new RoutedCommand("SetGroupBy", typeof(SheetCommands));
    public static readonly RoutedCommand QuickArrangeCommand = new RoutedCommand("QuickArrange", typeof(SheetCommands));
    public static readonly RoutedCommand ShowHideGridCommand = new RoutedCommand("ShowHideGrid", typeof(SheetCommands));
    public static readonly RoutedCommand SetOrientationCommand = new RoutedCommand("SetOrientation", typeof(SheetCommands));
    public static readonly RoutedCommand SetPageSizeCommand = new RoutedCommand("SetPageSize", typeof(SheetCommands));
    public static readonly RoutedCommand EnableDisableBooleanGateButton = new RoutedCommand("EnableDisableBooleanGateButton", typeof(SheetCommands));
    /// <summary>
    /// Bound to ExecuteAddLeveyJenningsSheetItem and CanExecutePlotSetting in the static
    /// constructor; its routed name differs from the field name, so find its handlers through the
    /// field.
    /// </summary>
    public static readonly RoutedCommand AddQCSheetItemCommand = new RoutedCommand("PlotSetting", typeof(SheetCommands));
    public static readonly RoutedCommand ExportPDFCommand = new RoutedCommand("ExecuteExportPDF", typeof(SheetCommands));
    public static readonly RoutedCommand ExportCSVCommand = new RoutedCommand("ExecuteExportCSV", typeof(SheetCommands));

    /// <summary>
    /// Callers get the read-only wrapper, so trying to add or remove through the IList interface
    /// throws NotSupportedException.
    /// </summary>
    public static IList<ICommand> ToolCommands
    {
      get { return _ToolCommands; }
    }

    /// <summary>
    /// Runs once before the class is first used; the field initializers above have already created
    /// every RoutedCommand and the three lists, so none of the bindings below sees a null command.
    /// </summary>
    static SheetCommands()
    {
      // Editing and file commands that a tool UI can enumerate; this list only names commands and
      // binds no handlers.
      List<ICommand> toolCommands = new List<ICommand>
      {
        ClearSelectionCommand,
        ApplicationCommands.Copy,
        ApplicationCommands.Cut,
        ApplicationCommands.Delete,
        ApplicationCommands.New,
        ApplicationCommands.Open,
        ApplicationCommands.Paste,
        PasteAsLinkCommand,
        ApplicationCommands.Print,
        ApplicationCommands.Redo,
        ApplicationCommands.Save,
        ApplicationCommands.SaveAs,
        ApplicationCommands.SelectAll,
        ApplicationCommands.Undo,
      };

      _ToolCommands = toolCommands.AsReadOnly();
      // Each binding pairs a command with its Execute and CanExecute handlers; when the command
      // routes through a view holding these bindings, the handler receives that view as sender and
      // casts it.
      _LocalCommands.Add(new CommandBinding(SelectLeftSheetCommand, ExecuteSelectLeftCommandSheet, CanExecuteSelectLeftCommandSheet));
      _LocalCommands.Add(new CommandBinding(CompareSheetCommand, ExecuteCompareSheet, CanExecuteCompareSheet));
      _LocalCommands.Add(new CommandBinding(DeleteSheetCommand, ExecuteDeleteSheet, CanExecuteDeleteSheet));
      _LocalCommands.Add(new CommandBinding(AddSheetCommand, ExecuteAddSheet, CanExecuteAddSheet));
      _LocalCommands.Add(new CommandBinding(BeginRenameSheetCommand, ExecuteBeginRenameSheet, CanExecuteBeginRenameSheet));
      _LocalCommands.Add(new CommandBinding(EndRenameSheetCommand, ExecuteEndRenameSheet, CanExecuteEndRenameSheet));
      _LocalCommands.Add(new CommandBinding(AddMergedFileTimeHistogramCommand, ExecuteAddMergedFileTimeHistogramCommand, CanExecuteAddMergedFileTimeHistogramCommand));
      _LocalCommands.Add(new CommandBinding(AddSheetItemCommand, ExecuteAddSheetItem, CanExecuteAddSheetItem));
      _LocalCommands.Add(new CommandBinding(CommonCommands.AddAllPlotsCommand, ExecuteAddAllPlots, CanExecuteAddAllPlots));
      _LocalCommands.Add(new CommandBinding(ChangeToolCommand, ExecuteChangeTool, CanExecuteChangeTool));
      _LocalCommands.Add(new CommandBinding(ChangeMaximizedItemCommand, ExecuteChangeMaximizedItem, CanExecuteChangeMaximizedItem));
      _LocalCommands.Add(new CommandBinding(ApplicationCommands.Cut, ExecuteCut, CanExecuteCut));
      _LocalCommands.Add(new CommandBinding(ApplicationCommands.Copy, ExecuteCopy, CanExecuteCopy));
      _LocalCommands.Add(new CommandBinding(ApplicationCommands.Paste, ExecutePaste, CanExecutePaste));
      _LocalCommands.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDelete, CanExecuteDelete));
      _LocalCommands.Add(new CommandBinding(ApplicationCommands.SelectAll, ExecuteSelectAll, CanExecuteSelectAll));
      _LocalCommands.Add(new CommandBinding(PasteAsLinkCommand, ExecutePasteAsLink, CanExecutePasteAsLink));
      _LocalCommands.Add(new CommandBinding(ClearSelectionCommand, ExecuteClearSelection, CanExecuteClearSelection));
      _LocalCommands.Add(new CommandBinding(SetGroupByCommand, ExecuteSetGroupBy, CanExecuteSetGroupBy));
      _LocalCommands.Add(new CommandBinding(QuickArrangeCommand, ExecuteQuickArrange, CanExecuteQuickArrange));
      _LocalCommands.Add(new CommandBinding(ShowHideGridCommand, ExecuteShowHideGrid, CanExecuteShowHideGrid));
      _LocalCommands.Add(new CommandBinding(SetOrientationCommand, ExecuteSetOrientation, CanExecuteSetOrientation));
      _LocalCommands.Add(new CommandBinding(SetPageSizeCommand, ExecuteSetPageSize, CanExecuteSetPageSize));
      _LocalCommands.Add(new CommandBinding(EnableDisableBooleanGateButton, ExecuteEnableDisableBooleanGateButton, CanExecuteEnableDisableBooleanGateButton));
      _LocalCommands.Add(new CommandBinding(CommonCommands.ToggleVoltageCommand, ExecuteToggleVoltage, CanExecuteToggleVoltage));
      _LocalCommands.Add(new CommandBinding(QuickAutoSizeCommand, ExecuteQuickAutoSize, CanExecuteQuickAutoSize));
      _LocalCommands.Add(new CommandBinding(AutoAlignCommand, ExecuteAutoAlign, CanExecuteAutoAlign));
      _LocalCommands.Add(new CommandBinding(AddQCSheetItemCommand, ExecuteAddLeveyJenningsSheetItem, CanExecutePlotSetting));
      _LocalCommands.Add(new CommandBinding(ExportPDFCommand, ExecuteExportPDF, CanExecuteExportPDF));
      _LocalCommands.Add(new CommandBinding(ExportCSVCommand, ExecuteExportCSV, CanExecuteExportCSV));

      // One binding instance goes into both lists, so views that get only the plot slider bindings
      // can still toggle compensation, and removal by reference works from either list.
      CommandBinding toggleCompensation = new CommandBinding(CommonCommands.ToggleCompensationCommand, ExecuteToggleCompensation, CanExecuteToggleCompensation);
      _PlotSliderCommands.Add(toggleCompensation);
      _LocalCommands.Add(toggleCompensation);

      // Ctrl+L raises PasteAsLinkCommand on any view that received the local input bindings.
      InputBinding pasteAsLink = new InputBinding(PasteAsLinkCommand, new KeyGesture(Key.L, ModifierKeys.Control));
      _LocalInputBindings.Add(pasteAsLink);
    }

    public static void AddLocalBindings(BaseView bv)
    {
      // RemoveLocalBindings undoes this by removing these same shared instances.
      bv.CommandBindings.AddRange(_LocalCommands);
      bv.InputBindings.AddRange(_LocalInputBindings);
    }

    /// <summary>
    /// Adds only the compensation toggle binding, for views that need just that command.
    /// </summary>
    public static void AddPlotSliderBindings(BaseView bv)
    {
      bv.CommandBindings.AddRange(_PlotSliderCommands);
    }

    /// <summary>
    /// Removes by reference the instances added in AddLocalBindings, including the compensation
    /// binding shared with the plot slider list.
    /// </summary>
    public static void RemoveLocalBindings(BaseView bv)
    {
      foreach (CommandBinding commandBinding in _LocalCommands)
      {
        bv.CommandBindings.Remove(commandBinding);
      }

      foreach (InputBinding inputBinding in _LocalInputBindings)
      {
        bv.InputBindings.Remove(inputBinding);
      }
    }

    public static void RemovePlotSliderBindings(BaseView bv)
    {
      foreach (CommandBinding commandBinding in _PlotSliderCommands)
      {
        bv.CommandBindings.Remove(commandBinding);
      }
    }

    /// <summary>
    /// Returns keyboard focus to the sheet's anchor item. With force false and focus already inside
    /// the sheet view, nothing changes, so non-forcing callers such as DoCopy, SelectAll and
    /// ClearSelection leave the user's focus alone. Otherwise focus goes to the anchor item's view,
    /// to the first member of a master wrapper, or, if neither applies, to the sheet view itself.
    /// </summary>
    public static void MakeAnchorVisible(SheetBasePresenter presenter, bool force)
    {
      if (presenter.View.IsKeyboardFocusWithin && !force)
      {
        // If the plot has focus, do not change anything.
        return;
      }

      // The wrapper's runtime type picks the view that gets focus; a null wrapper falls through to
      // the sheet-level fallback.
      NodeWrapper wrapper = NodeWrapper.FindWrapperByNode(presenter.Sheet.AnchorPoint, presenter);
      RegularNodeWrapper regularWrapper = wrapper as RegularNodeWrapper;

      if (regularWrapper != null)
      {
        Keyboard.Focus(regularWrapper.Presenter.View);
        return;
      }

      MasterNodeWrapper masterWrapper = wrapper as MasterNodeWrapper;
      if (masterWrapper != null)
      {
        // A master wrapper groups several items; focus goes to the one at index 0.
        Keyboard.Focus(masterWrapper[0].Presenter.View);
        return;
      }

      // When the anchor cannot be made visible, for whatever reason, at least the sheetcanvas acquires focus.
      if (!presenter.View.IsKeyboardFocusWithin)
      {
        Keyboard.Focus(presenter.View);
      }
    }

    /// <summary>
    /// Shared precondition of most CanExecute handlers. It needs a linked view, exactly one
    /// selected worklist entry, and that entry or one of its children being the host's current
    /// entry; with singleSheet set, the host's current sheet must also be that entry's selected
    /// sheet. Example: a container is selected and its child is current, so the child becomes entry
    /// and its protocol's selected sheet is compared.
    /// </summary>
    private static bool ConfirmSheetHostState(ISheetHostView view, bool singleSheet)
    {
      if (view == null || !view.IsMVPLinked)
      {
        return false;
      }

      IEnumerable<WorklistEntry> entries = view.Model.Worklist.SelectedEntries;
      // Selecting zero or two entries makes the count test below fail; FirstOrDefault is null only
      // in the zero case, which that test already rejects.
      WorklistEntry entry = view.Model.Worklist.SelectedEntries.FirstOrDefault();

      if (entries.Count() != 1)
      {
        return false;
      }

      // When the selected entry is a container, the current entry may be one of its children; the
      // search replaces entry with that child, or with null when no child matches.
      if (!ReferenceEquals(entry, view.SheetHost.CurrentEntry))
      {
        SELRODEX.Kaluza.Model.Worklist children = entry.Children;
        entry = children.FirstOrDefault(a => ReferenceEquals(a, view.SheetHost.CurrentEntry));
      }

      if (entry == null)
      {
        return false;
      }

      // Reference equality: another sheet object with the same content still fails the check.
      if (singleSheet && (view.SheetHost.CurrentSheetM == null || !ReferenceEquals(view.SheetHost.CurrentSheetM, entry.Protocol.Sheets.SelectedSheet)))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Assumes the sender is an ISheetHostView; any other sender throws InvalidCastException.
    /// </summary>
    private static BaseSheetManagerPresenter GetPresenter(object sender)
    {
      ISheetHostView view = (ISheetHostView)sender;
      return view.SheetHost;
    }

    /// <summary>
    /// Runs the auto-size action on the host's current sheet selection, then forces focus back to
    /// the anchor item.
    /// </summary>
    private static void ExecuteQuickAutoSize(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      smv.Model.Execute(new QuickAutoSizeAction(new SheetSelection(smv.Presenter)));
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, true);
    }

    /// <summary>
    /// Enabled only for report sheets outside master page editing; AutoAlign and QuickArrange use
    /// the same three checks.
    /// </summary>
    private static void CanExecuteQuickAutoSize(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (!(smv.Presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      if (smv.Presenter.EditingMasterPage)
      {
        return;
      }

      e.CanExecute = true;
    }

    private static void ExecuteAutoAlign(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      // The command parameter must be a SheetItemComposeType; any other parameter throws on the
      // cast.
      smv.Model.Execute(new AutoAlignAction(new SheetSelection(smv.Presenter), (SheetItemComposeType)e.Parameter));
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, true);
    }

    private static void CanExecuteAutoAlign(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (!(smv.Presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      if (smv.Presenter.EditingMasterPage)
      {
        return;
      }

      e.CanExecute = true;
    }


    /// <summary>
    /// A null parameter does nothing. The SheetType picks the ribbon tab: Plot goes to Plots,
    /// QCReport to QCReport, anything else to Report. ComparedReport skips that tab and builds an
    /// AddComparedSheetAction on the Plots tab from the left and right sheet ids kept in the view's
    /// SheetComparedInfo.
    /// </summary>
    private static void ExecuteAddSheet(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Parameter == null)
      {
        return;
      }

      AnalysisSheetManagerView smView = ((AnalysisSheetManagerView)sender);
      AnalysisSheetManagerPresenter presenter = smView.Presenter;

      SheetType sheetType = (SheetType)e.Parameter;
      RibbonTabType destination;
      if (sheetType == SheetType.Plot)
      {
        destination = RibbonTabType.Plots;
      }
      else if (sheetType == SheetType.QCReport)
      {
        destination = RibbonTabType.QCReport;
      }
      else
      {
        destination = RibbonTabType.Report;
      }

      if (sheetType != SheetType.ComparedReport)
      {
        presenter.Model.Execute(new AddSheetAction(new SheetSelection(presenter.CurrentEntry.UniqueId, destination), sheetType));
        return;
      }

      // The compared sheet needs the ids stored earlier by SelectLeftSheetCommand and
      // CompareSheetCommand on the SingleSelectionView that the manager view hosts as content.
      SingleSelectionView sView = (SingleSelectionView)smView.Content;
      if (sView != null)
      {
        presenter.Model.Execute(new AddComparedSheetAction(new SheetSelection(presenter.CurrentEntry.UniqueId, RibbonTabType.Plots), sView.SheetComparedInfo));
      }
    }

    private static void CanExecuteAddSheet(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, false))
      {
        return;
      }

      // Example: once the entry holds SheetList.MaximumSheetCount sheets, the command disables;
      // one sheet below that, it stays enabled if the other checks pass.
      if (smv.Presenter.CurrentEntry.Protocol.Sheets.Count >= SheetList.MaximumSheetCount)
      {
        return;
      }

      // An assignment cannot add sheets if it is not complete.
      if (AssignmentPresenter.ShouldDisplayAssignmentView(smv.Presenter.CurrentEntry))
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Records the clicked tab's sheet as the right side of the comparison and raises
    /// AddSheetCommand with ComparedReport on the same view, so ExecuteAddSheet creates the
    /// compared sheet from the stored left and right ids.
    /// </summary>
    private static void ExecuteCompareSheet(object sender, RoutedEventArgs e)
    {
      AnalysisSheetManagerPresenter presenter = ((AnalysisSheetManagerView)sender).Presenter;
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      SingleSelectionView sView = (SingleSelectionView)smv.Content;
      sView.SheetComparedInfo.RightSheetId = ((SheetWrapper)((TabItem)e.OriginalSource).DataContext).Sheet.ID;
      AddSheetCommand.Execute(SheetType.ComparedReport, smv);
    }

    private static void CanExecuteCompareSheet(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      SingleSelectionView sView = (SingleSelectionView)smv.Content;
      if (!ConfirmSheetHostState(smv, false))
      {
        return;
      }

      TabItem tab = e.OriginalSource as TabItem;
      if (tab == null)
      {
        return;
      }

      // The tab must have a SheetWrapper data context; LeftSheetId -1 means no left sheet is
      // chosen. Example: with left sheet 4, the tab of sheet 4 is disabled and the tab of sheet 7
      // is enabled.
      int currentSheetId = ((SheetWrapper)tab.DataContext).Sheet.ID;
      if (sView.SheetComparedInfo.LeftSheetId == -1 || sView.SheetComparedInfo.LeftSheetId == currentSheetId)
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Stores the clicked tab's sheet as the left side of a later comparison; ExecuteDeleteSheet
    /// puts -1 back when that sheet is deleted.
    /// </summary>
    private static void ExecuteSelectLeftCommandSheet(object sender, RoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      SingleSelectionView sView = (SingleSelectionView)smv.Content;
      TabItem tab = (TabItem)e.OriginalSource;
      ContentPresenter contentPresenter = (ContentPresenter)tab.Template.FindName("ContentSite", tab);
      SELRODEX.Kaluza.Model.Sheet sheet = ((SheetWrapper)tab.DataContext).Sheet;
      sView.SheetComparedInfo.LeftSheetId = sheet.ID;
    }

    private static void CanExecuteSelectLeftCommandSheet(object sender, CanExecuteRoutedEventArgs e)
    {
      // Always enabled; the Execute handler assumes the original source is a TabItem whose
      // DataContext is a SheetWrapper.
      e.CanExecute = true;
    }

    /// <summary>
    /// Deletes the sheet behind the clicked tab in this order: an optional QC confirmation, a
    /// warning plus removal of compared sheets that reference it, clearing the left comparison
    /// choice, and last the sheet's own DeleteSheetAction. Declining either dialog returns before
    /// anything is deleted.
    /// </summary>
    private static void ExecuteDeleteSheet(object sender, RoutedEventArgs e)
    {
      AnalysisSheetManagerPresenter presenter = ((AnalysisSheetManagerView)sender).Presenter;
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      SingleSelectionView sView = (SingleSelectionView)smv.Content;
      TabItem tab = (TabItem)e.OriginalSource;
      ContentPresenter contentPresenter = (ContentPresenter)tab.Template.FindName("ContentSite", tab);
      SELRODEX.Kaluza.Model.Sheet sheet = ((SheetWrapper)tab.DataContext).Sheet;

      // QC plot sheets outside Analysis mode ask for confirmation from users whose first role is
      // not Operator; CanExecuteDeleteSheet already disables the command for Operators on such
      // sheets.
      if (sheet.IsQCPlotSheet && ApplicationMode.CurrentMode != KaluzaModes.Analysis)
      {
        if (!UserSession.CurrentLoginUser.Roles.ToList<Role>().First().Name.Equals("Operator"))
        {
          bool result = QCUtilities.ShowQCLJChangeHintMessageBox(Resources.QC_DeleteLJ_Hint);
          if (result == false)
          {
            return;
          }
        }
      }

      // A sheet used by compared sheets raises a warning; any result other than 0, the index of
      // the Continue button, aborts the delete.
      if (sView.IsReferncedSheet(sheet.ID))
      {
        Window mainWindow = Application.Current.MainWindow;
        bool useCache = false;
        string message = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_DeleteWarningDetails);
        string title = String.Format(CultureInfo.CurrentCulture, Resources.Sheet_DeleteWarningTitle);

        List<string> buttons = new List<string>();
        buttons.Add(String.Format(CultureInfo.CurrentCulture, Resources.Sheet_DeleteContinue));
        buttons.Add(String.Format(CultureInfo.CurrentCulture, Resources.Sheet_DeleteCancel));
        if (ThemedMessageBox.Show(mainWindow, useCache, null, message, title, buttons, MessageBoxImage.Warning, 1) != 0)
          return;
        // Dependent compared sheets are deleted first, one action each, before the referenced
        // sheet itself.
        List<int> comparedIds = sView.GetComparedSheetIds(sheet.ID);
        if (comparedIds != null)
        {
          foreach (int id in comparedIds)
          {
            presenter.Model.Execute(new DeleteSheetAction(new SheetSelection(presenter.CurrentEntry.UniqueId, id, RibbonTabType.None)));
          }
        }
      }

      // Reset so CanExecuteCompareSheet disables comparisons against a sheet that no longer
      // exists.
      if (sheet.ID == sView.SheetComparedInfo.LeftSheetId)
      {
        sView.SheetComparedInfo.LeftSheetId = -1;
      }

      presenter.Model.Execute(new DeleteSheetAction(new SheetSelection(presenter.CurrentEntry.UniqueId, sheet.ID, RibbonTabType.None)));
    }

    private static void CanExecuteDeleteSheet(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, false))
      {
        return;
      }

      TabItem tab = e.OriginalSource as TabItem;
      if (tab == null)
      {
        return;
      }

      SheetWrapper wrapper = tab.DataContext as SheetWrapper;
      if (wrapper == null)
      {
        return;
      }

      // Outside Analysis mode, users whose first role is Operator cannot delete QC plot sheets; in
      // Analysis mode or for other first roles the command stays enabled.
      if (wrapper.Sheet.IsQCPlotSheet)
      {
        if (ApplicationMode.CurrentMode != KaluzaModes.Analysis)
        {
          if (UserSession.CurrentLoginUser.Roles.ToList<Role>().First().Name.Equals("Operator"))
          {
            return;
          }
        }
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Puts the tab header into edit mode: selects the tab, copies the shown name into the hidden
    /// rename box, then makes the box visible, hit-testable and focused with all its text selected.
    /// </summary>
    private static void ExecuteBeginRenameSheet(object sender, RoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      SingleSelectionView sView = (SingleSelectionView)smv.Content;
      TabItem tab = (TabItem)e.OriginalSource;
      // IndexFromContainer maps the clicked TabItem to its item index, so the sheet being renamed
      // also becomes the selected one.
      sView.SheetTabControl.SelectedIndex = sView.SheetTabControl.ItemContainerGenerator.IndexFromContainer(tab);

      ContentPresenter contentPresenter = (ContentPresenter)tab.Template.FindName("ContentSite", tab);

      // The renaming textbox is hidden.
      TextBlock textBlock = (TextBlock)contentPresenter.ContentTemplate.FindName("TheBlock", contentPresenter);
      TextBox textBox = (TextBox)contentPresenter.ContentTemplate.FindName("RenameBox", contentPresenter);

      textBox.Text = textBlock.Text;
      // Passing null removes any opacity animation, such as the held fade-out from
      // ExecuteEndRenameSheet; while an animation holds its value it overrides the local Opacity
      // set on the next line.
      textBox.BeginAnimation(TextBox.OpacityProperty, null);
      textBox.Opacity = 1;
      textBox.IsHitTestVisible = true;
      textBox.Focusable = true;
      textBox.SelectAll();
      textBox.Focus();
    }

    private static void CanExecuteBeginRenameSheet(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, false))
      {
        return;
      }

      TabItem tab = e.OriginalSource as TabItem;
      if (tab == null)
      {
        return;
      }

      ContentPresenter contentPresenter = tab.Template.FindName("ContentSite", tab) as ContentPresenter;
      // Template parts exist only once the header content has loaded; before that the command
      // stays disabled.
      if (contentPresenter == null || !contentPresenter.IsLoaded)
      {
        return;
      }

      TextBox textBox = contentPresenter.ContentTemplate.FindName("RenameBox", contentPresenter) as TextBox;
      if (textBox == null)
      {
        return;
      }

      // Opacity 0 marks the rename box as idle; a visible or still fading box means a rename is in
      // progress.
      if (textBox.Opacity != 0)
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Ends a rename started by ExecuteBeginRenameSheet. A true parameter commits the trimmed text
    /// if Sheet.IsValidName returns no exception and IsDuplicateSheetName returns false; an invalid
    /// or duplicate name is dropped without a message. A false parameter only cancels. Either way,
    /// the box then fades out.
    /// </summary>
    private static void ExecuteEndRenameSheet(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      TextBox textBox = (TextBox)e.OriginalSource;
      bool change = (bool)e.Parameter;

      if (change)
      {
        string newName = textBox.Text.Trim();
        Exception ex = SELRODEX.Kaluza.Model.Sheet.IsValidName(newName);
        bool isDuplicate = smv.Presenter.IsDuplicateSheetName(textBox.Tag as string, newName);

        if (ex == null && !isDuplicate)
        {
          // The owning tab is found by walking up the visual tree, since the text box sits inside
          // the tab header template.
          TabItem tab = textBox.FindVisualParent<TabItem>();
          smv.Model.Execute(new RenameSheetAction(
            new SheetSelection(smv.Presenter.CurrentEntry.UniqueId, ((SheetWrapper)tab.DataContext).Sheet.ID, RibbonTabType.None),
            newName));
        }
      }

      // The normal textblock is shown.
      DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(200)), FillBehavior.HoldEnd);
      // The 200 ms fade from 1 to 0 holds its end value, which leaves Opacity at 0 as
      // CanExecuteBeginRenameSheet expects. The box is cleared and made non-hit-testable only when
      // the fade completes, so CanExecuteEndRenameSheet still accepts it during the fade.
      animation.Completed += (a, b) =>
      {
        textBox.Text = String.Empty;
        textBox.IsHitTestVisible = false;
        // ClearValue drops any locally set Style, so the box falls back to the style it would
        // otherwise get.
        textBox.ClearValue(TextBox.StyleProperty);
        textBox.Focusable = false;
      };

      textBox.BeginAnimation(TextBox.OpacityProperty, animation);
    }

    private static void CanExecuteEndRenameSheet(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, false))
      {
        return;
      }

      TextBox textBox = e.OriginalSource as TextBox;
      if (textBox == null)
      {
        return;
      }

      // IsHitTestVisible stays true from the begin handler until the fade-out completes.
      if (!textBox.IsHitTestVisible)
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// The parameter is either a Pair of item type and mouse position or a bare SheetItemType; a
    /// bare type passes a null position to AddItem.
    /// </summary>
    private static void ExecuteAddSheetItem(object sender, ExecutedRoutedEventArgs e)
    {
      SheetBasePresenter presenter = GetPresenter(sender).CurrentSheetPresenter;
      Pair<SheetItemType, MousePosition> pair = e.Parameter as Pair<SheetItemType, MousePosition>;
      if (pair == null)
      {
        presenter.AddItem((SheetItemType)e.Parameter, null);
      }
      else
      {
        presenter.AddItem(pair.First, pair.Second);
      }

      MakeAnchorVisible(presenter, true);
    }

    private static void CanExecuteAddSheetItem(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      if (!ConfirmSheetHostState(sender as ISheetHostView, true))
      {
        return;
      }

      // Reads the parameter the same way as the Execute handler; a parameter that is neither a
      // Pair nor a SheetItemType throws on the unboxing cast.
      Pair<SheetItemType, MousePosition> pair = e.Parameter as Pair<SheetItemType, MousePosition>;
      SheetItemType type;
      if (pair == null)
      {
        type = (SheetItemType)e.Parameter;
      }
      else
      {
        type = pair.First;
      }

      // Example: Histogram enables the command, LeveyJenning does not.
      e.CanExecute = SupportedSheetItems.Contains(type);
    }

    private static void ExecuteAddMergedFileTimeHistogramCommand(object sender, ExecutedRoutedEventArgs e)
    {
      SheetBasePresenter presenter = ((AnalysisSheetManagerView)sender).Presenter.CurrentSheetPresenter;
      // A parameter that is not a MousePosition becomes null and is passed on as such.
      MousePosition point = e.Parameter as MousePosition;
      presenter.AddMergedFileTimeHistogram(point);
      MakeAnchorVisible(presenter, true);
    }

    /// <summary>
    /// Needs time-based data spread over more than one segment. A plain entry needs more than one
    /// segment and an enabled column of source type Time; for a container, any child meeting both
    /// conditions is enough. Example: a container whose children have 1 and 3 segments, the latter
    /// with an enabled time column, enables the command.
    /// </summary>
    private static void CanExecuteAddMergedFileTimeHistogramCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;

      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (smv == null)
      {
        return;
      }

      AnalysisSheetManagerPresenter presenter = smv.Presenter;
      WorklistEntry entry = presenter.CurrentEntry;
      if (entry.ContainerType == ContainerType.None && entry.DataSet.Segments.Count > 1)
      {
        e.CanExecute = (entry.DataSet.Columns.FirstOrDefault(C => C.SourceType == SourceType.Time && C.IsEnabled) != null);
      }
      else if (entry.ContainerType != ContainerType.None)
      {
        foreach (WorklistEntry item in entry.Children)
        {
          if (item.DataSet.Segments.Count > 1)
          {
            if ((item.DataSet.Columns.FirstOrDefault(C => C.SourceType == SourceType.Time && C.IsEnabled) != null))
            {
              e.CanExecute = true;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Closes the radial menu, shows the long operation cursor and commits pending text box edits
    /// on the sender before the action runs. The action targets the first selected entry and the
    /// current sheet on the Plots tab, and passes whether the host is editing the master page.
    /// </summary>
    private static void ExecuteAddAllPlots(object sender, ExecutedRoutedEventArgs e)
    {
      RadialMenuManager.CloseOpenMenu();
      MouseUtilities.BeginLongOperation();
      CommonCommands.CommitTextBoxChanges(sender as DependencyObject);
      BaseSheetManagerPresenter presenter = GetPresenter(sender);

      presenter.Model.Execute(new AddAllPlotsAction(new SheetSelection(presenter.Model.Worklist.SelectedEntries.First().UniqueId, presenter.CurrentSheetM.ID, RibbonTabType.Plots), presenter.EditingMasterPage));

      MakeAnchorVisible(presenter.CurrentSheetPresenter, true);
    }

    /// <summary>
    /// Enabled as soon as any data set referenced by the entry's protocol has at least one
    /// measurement; with none, it stays disabled.
    /// </summary>
    private static void CanExecuteAddAllPlots(object sender, CanExecuteRoutedEventArgs e)
    {
      ISheetHostView smv = sender as ISheetHostView;
      e.CanExecute = false;

      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      WorklistEntry entry = GetPresenter(sender).CurrentEntry;

      foreach (DataSetRef dataSetRef in entry.Protocol.DataSetRefs)
      {
        if (dataSetRef.Protocol.Measurements.Count > 0)
        {
          e.CanExecute = true;
          return;
        }
      }
    }

    private static void ExecuteChangeTool(object sender, ExecutedRoutedEventArgs e)
    {
      BaseSheetManagerPresenter presenter = GetPresenter(sender);
      // The parameter must be a SheetTool; the host's CurrentSheetTool takes that value.
      presenter.CurrentSheetTool = (SheetTool)e.Parameter;
    }

    private static void CanExecuteChangeTool(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ConfirmSheetHostState(sender as ISheetHostView, true);
    }

    /// <summary>
    /// Moves the maximized view to a neighbouring item, NextNode by default and PreviousNode when
    /// the parameter is Previous, then focuses the new maximized item's view.
    /// CanExecuteChangeMaximizedItem has already checked that the sheet is a plot sheet and that
    /// this neighbour exists.
    /// </summary>
    private static void ExecuteChangeMaximizedItem(object sender, ExecutedRoutedEventArgs e)
    {
      ISheetHostView smv = (ISheetHostView)sender;
      PlotSheet sheet = (PlotSheet)smv.SheetHost.CurrentSheetM;

      SheetItemNode newNode = sheet.MaximizedNode.NextNode;
      if ((MaximizeDirection)e.Parameter == MaximizeDirection.Previous)
      {
        newNode = sheet.MaximizedNode.PreviousNode;
      }

      sheet.SetMaximizedNode(newNode, smv.Model);
      Keyboard.Focus(((PlotSheetPresenter)smv.SheetHost.CurrentSheetPresenter).MaximizedSheetItem.View);
    }

    private static void CanExecuteChangeMaximizedItem(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      ISheetHostView smv = sender as ISheetHostView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      PlotSheet sheet = smv.SheetHost.CurrentSheetM as PlotSheet;
      if (sheet == null)
      {
        return;
      }

      if (sheet.MaximizedNode == null)
      {
        return;
      }

      // Example: with the first item maximized, Previous is disabled because PreviousNode is null,
      // while Next works if a second item exists.
      MaximizeDirection direction = (MaximizeDirection)e.Parameter;
      if ((direction == MaximizeDirection.Previous && sheet.MaximizedNode.PreviousNode == null))
      {
        return;
      }

      if ((direction == MaximizeDirection.Next && sheet.MaximizedNode.NextNode == null))
      {
        return;
      }

      e.CanExecute = true;
    }

    private static void ExecuteCut(object sender, ExecutedRoutedEventArgs e)
    {
      BaseSheetManagerPresenter presenter = GetPresenter(sender);

      // Copy runs before delete, so the clipboard holds the selection before DoDelete removes
      // whole items or only their selected gates, annotations, markers and lines.
      DoCopy(presenter.CurrentSheetPresenter);
      DoDelete(presenter.CurrentSheetM, presenter.Model, presenter);
    }

    /// <summary>
    /// Enabled only when both copy and delete are allowed; CanExecuteDelete sets CanExecute to
    /// false first, so its answer is the final one.
    /// </summary>
    private static void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
    {
      CanExecuteCopy(sender, e);
      if (!e.CanExecute)
      {
        return;
      }

      CanExecuteDelete(sender, e);
    }

    private static void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
    {
      BaseSheetManagerPresenter presenter = GetPresenter(sender);
      DoCopy(presenter.CurrentSheetPresenter);
    }

    /// <summary>
    /// Disabled with nothing selected, on QC template plot sheets, and on QC plot sheets whose
    /// selection includes a text item.
    /// </summary>
    private static void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      if (!ConfirmSheetHostState(sender as ISheetHostView, true))
      {
        return;
      }

      if (GetPresenter(sender).CurrentSheetM.GetSelectedItemsCount() == 0)
      {
        return;
      }

      if (GetPresenter(sender).CurrentSheetM.IsQCTemplatePlotSheet)
      {
        return;
      }

      if (GetPresenter(sender).CurrentSheetM.IsQCPlotSheet)
      {
        foreach (SheetItemNode selectedNode in GetPresenter(sender).CurrentSheetM.GetSelectedItems())
        {
          if (selectedNode.Item is TextSheetItem)
          {
            return;
          }
        }
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Serializes the sheet's selection onto the clipboard; a failed clipboard write throws
    /// KaluzaException carrying ClipboardUtilities.LastError.
    /// </summary>
    private static void DoCopy(SheetBasePresenter sheetBase)
    {
      RadialMenuManager.CloseOpenMenu();
      // Non-forcing, so focus moves only if it has left the sheet.
      MakeAnchorVisible(sheetBase.SheetHost.CurrentSheetPresenter, false);

      if (!ClipboardUtilities.SetDataObject(BaseSerializedData.Create(sheetBase, true, false)))
      {
        throw new KaluzaException(SheetMessages.CopyClipboardError, ClipboardUtilities.LastError);
      }
    }

    /// <summary>
    /// Tries clipboard formats in order: sheet items, then plot items such as gates, annotations,
    /// lines and markers, then plain text. Sheet items are first checked against a temporary
    /// deserialized copy of their source entry, and any failing node stops the whole paste without
    /// a message.
    /// </summary>
    private static void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
    {
      RadialMenuManager.CloseOpenMenu();
      BaseSheetManagerPresenter presenter = GetPresenter(sender);

      SheetItemSerializedData serializedSheetItems = ClipboardUtilities.GetData<SheetItemSerializedData>();
      // A non-null LastError after the read becomes a KaluzaException.
      if (ClipboardUtilities.LastError != null)
      {
        throw new KaluzaException(SheetMessages.PasteClipboardError, ClipboardUtilities.LastError);
      }

      if (serializedSheetItems != null && serializedSheetItems.NodeIds != null)
      {
        SheetItemSerializedData data = serializedSheetItems;
        WorklistEntry externalEntry = data.DeserializeWorklistEntry(presenter.Model);
        try
        {
          for (int i = 0; i < serializedSheetItems.NodeIds.Count; i++)
          {
            int itemId = serializedSheetItems.NodeIds[i];
            SheetItemNode node = externalEntry.Protocol.Sheets.FindNode(itemId);

            // If NULL, the clipboard is bogus.
            if (node == null || node.Item == null)
            {
              return;
            }

            // QC plot sheets take only QC and InformationEx items, and other sheets refuse QC
            // items. Example: pasting a histogram into a QC plot sheet returns here; pasting an
            // InformationEx item into it passes.
            if ((presenter.CurrentSheetPresenter.Sheet.IsQCPlotSheet) && (!(node.Item is QCSheetItem) && !(node.Item is InformationExSheetItem)))
            {
              return;
            }

            if ((!(presenter.CurrentSheetPresenter.Sheet.IsQCPlotSheet)) && (node.Item is QCSheetItem))
            {
              return;
            }

            // A QC item whose index uses a custom QC index is pasted only if the first worklist
            // entry's protocol already lists that index; otherwise the paste stops.
            if ((presenter.CurrentSheetPresenter.Sheet.IsQCPlotSheet) && (node.Item is QCSheetItem))
            {
              QCSheetItem qc = (QCSheetItem)node.Item;
              QCIndexType indexTypeSearch = qc.EvaluatedIndex.IndexType;
              if (indexTypeSearch != null)
              {
                CustomQCIndex copiedCustomQCIndexSearch = indexTypeSearch.CustomQcIndex;
                if (copiedCustomQCIndexSearch != null)
                {
                  if (!presenter.CurrentSheetPresenter.Model.Worklist[0].Protocol.CustomQCList.Contains(copiedCustomQCIndexSearch))
                  {
                    return;
                  }
                }
              }
            }
          }
        }
        finally
        {
          // The deserialized worklist entry is released on every exit from the validation.
          BaseSerializedData.DisposeDeserializedWorklistEntry(externalEntry);
        }
      }

      // Reached once validation passes, or when there were no node ids to check.
      MouseUtilities.BeginLongOperation();

      if (serializedSheetItems != null)
      {
        presenter.CurrentSheetPresenter.PasteItems(serializedSheetItems, e.Parameter as MousePosition, false);
      }
      else
      {
        // Without sheet items, plot items are added to the current sheet's items through one model
        // action.
        PlotItemSerializedData plotItems = ClipboardUtilities.GetData<PlotItemSerializedData>();
        if (plotItems != null)
        {
          presenter.Model.Execute(new AddExistingPlotItemsAction(new SheetItemSelection(presenter.CurrentSheetPresenter.WorklistEntryIndex, presenter.CurrentSheetM), plotItems));
        }
        else
        {
          // Falls back to text; empty clipboard text leaves the sheet unchanged.
          string text = ClipboardUtilities.GetText();
          if (ClipboardUtilities.LastError != null)
          {
            throw new KaluzaException(SheetMessages.PasteClipboardError, ClipboardUtilities.LastError);
          }

          if (!String.IsNullOrEmpty(text))
          {
            MouseUtilities.BeginLongOperation();
            presenter.CurrentSheetPresenter.PasteAsTextItems(text);
            MakeAnchorVisible(presenter.CurrentSheetPresenter, true);
          }
        }
      }

      // Runs on every path that gets here, including the text path that has already moved focus.
      MakeAnchorVisible(presenter.CurrentSheetPresenter, true);
    }

    /// <summary>
    /// Follows the format order of ExecutePaste: sheet items, then plot items, then text. It also
    /// needs normal interaction mode, a sheet presenter with a view, and a sheet that is not a QC
    /// template.
    /// </summary>
    private static void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      if (!ConfirmSheetHostState(sender as ISheetHostView, true))
      {
        return;
      }

      BaseSheetManagerPresenter presenter = GetPresenter(sender);
      if (presenter.InteractionMode != InteractionMode.Normal)
      {
        return;
      }

      if (presenter.CurrentSheetPresenter == null || presenter.CurrentSheetPresenter.View == null)
      {
        return;
      }

      if (presenter.CurrentSheetM.IsQCTemplatePlotSheet)
      {
        return;
      }

      if (ClipboardUtilities.IsDataPresent(typeof(SheetItemSerializedData)))
      {
        SheetItemSerializedData data = ClipboardUtilities.GetData<SheetItemSerializedData>();
        if (data == null)
        {
          return;
        }

        if (!data.IsLoadableVersion)
        {
          return;
        }

        if (ApplicationState.CurrentState.IsAcquisition)
        {
          // In acquisition, at least one copied node must be free of the analysis-only
          // restriction. Example: 3 nodes with 2 restricted gives 2 < 3, enabled; with all 3
          // restricted, disabled.
          e.CanExecute = data.ItemsRestrictedToAnalysis < data.NodeIds.Count;
          return;
        }

        // Report sheets take every item; other sheets need at least one node that is not
        // restricted to report sheets.
        e.CanExecute = presenter.CurrentSheetM is ReportSheet || data.ItemsRestrictedToReportSheets < data.NodeIds.Count;
        return;
      }

      if (ClipboardUtilities.IsDataPresent(typeof(PlotItemSerializedData)))
      {
        PlotItemSerializedData plotItems = ClipboardUtilities.GetData<PlotItemSerializedData>();
        if (plotItems == null)
        {
          return;
        }

        if (!plotItems.IsLoadableVersion)
        {
          return;
        }

        // Each selected item is visited and the visitor ORs the answers, so one accepting item
        // enables paste; with no selection the result stays false.
        ICollection<SheetItemNode> selectedNodes = presenter.CurrentSheetM.GetSelectedItems();
        var visitor = new PlotItemDestinationAssessmentVisitor(plotItems);
        foreach (SheetItemNode node in selectedNodes)
        {
          node.Item.Accept(visitor);
        }

        e.CanExecute = visitor.Result;
        return;
      }

      if (!ClipboardUtilities.ContainsText())
      {
        return;
      }

      string text = ClipboardUtilities.GetText();
      if (String.IsNullOrEmpty(text))
      {
        return;
      }

      // Text becomes text items only on report sheets.
      if (!(presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      e.CanExecute = true;
    }

    private static void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
    {
      // Deletes through DoDelete, then forces focus back to the anchor.
      var presenter = GetPresenter(sender);

      RadialMenuManager.CloseOpenMenu();
      DoDelete(presenter.CurrentSheetM, presenter.Model, presenter);
      MakeAnchorVisible(presenter.CurrentSheetPresenter, true);
    }

    /// <summary>
    /// Besides the mode, view and selection checks, Operators outside Analysis mode may not delete
    /// items signed by someone else: DateTime items on report sheets and Text items on QC plot
    /// sheets. Unsigned items, whose SignatureBy is empty, never block.
    /// </summary>
    private static void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
      if (!ConfirmSheetHostState(sender as ISheetHostView, true))
      {
        return;
      }

      BaseSheetManagerPresenter presenter = GetPresenter(sender);
      if (presenter.InteractionMode != InteractionMode.Normal)
      {
        return;
      }

      if (presenter.CurrentSheetPresenter == null || presenter.CurrentSheetPresenter.View == null)
      {
        return;
      }

      if (presenter.CurrentSheetM.GetSelectedItemsCount() == 0)
      {
        return;
      }

      if (presenter.CurrentSheetM.IsQCTemplatePlotSheet)
      {
        return;
      }
       // Only the first role of the logged-in user is compared with Operator; users with another
       // first role skip the signature checks.
       if (ApplicationMode.CurrentMode != KaluzaModes.Analysis)
        {
          if (UserSession.CurrentLoginUser.Roles.ToList<Role>().First().Name.Equals("Operator"))
          {
            if (presenter.CurrentSheetM is ReportSheet)
            {
              foreach (SheetItemNode selectedNode in GetPresenter(sender).CurrentSheetM.GetSelectedItems())
              {
                if (selectedNode.Item is DateTimeSheetItem)
                {
                  DateTimeSheetItem dateTimeItem = selectedNode.Item as DateTimeSheetItem;
                  if (!string.IsNullOrEmpty(dateTimeItem.SignatureBy))
                  {
                    // SignatureBy is compared with the current user's Id. Example: one selected
                    // item signed by another user's id disables delete for the whole selection.
                    if (!(UserSession.CurrentLoginUser.Id.Equals(dateTimeItem.SignatureBy)))
                    {
                      return;
                    }
                  }
                }
              }
            }

            else if (presenter.CurrentSheetM.IsQCPlotSheet)
            {
              foreach (SheetItemNode selectedNode in GetPresenter(sender).CurrentSheetM.GetSelectedItems())
              {
                if (selectedNode.Item is TextSheetItem)
                {
                  TextSheetItem textItem = selectedNode.Item as TextSheetItem;
                  if (!string.IsNullOrEmpty(textItem.SignatureBy))
                  {
                    if (!(UserSession.CurrentLoginUser.Id.Equals(textItem.SignatureBy)))
                    {
                      return;
                    }
                  }
                }
              }
            }
          }
       }
      e.CanExecute = true;
    }

    /// <summary>
    /// Chooses between two kinds of deletion. If the selected items have no selected gates,
    /// annotations, overlay markers or lines, the items themselves are deleted. Otherwise only
    /// those sub-selections are deleted and the items stay. Example: two selected gates plus one
    /// annotation make a gate action and an annotation action, run together as one CompoundAction;
    /// a single kind runs as its own action.
    /// </summary>
    private static void DoDelete(SELRODEX.Kaluza.Model.Sheet sheet, AnalysisModel model, BaseSheetManagerPresenter presenter)
    {
      List<int> sheetItemIds = new List<int>();
      List<Gate> gates = new List<Gate>();
      List<OverlayMarker> overlayMarkers = new List<OverlayMarker>();
      List<Annotation> annotations = new List<Annotation>();
      List<LineItem> lines = new List<LineItem>();

      foreach (SheetItemNode selectedItem in sheet.GetSelectedItems())
      {
        gates.AddRange(selectedItem.Item.GetSelectedGates());
        annotations.AddRange(selectedItem.Item.GetSelectedAnnotations());
        overlayMarkers.AddRange(selectedItem.Item.GetSelectedOverlayMarkers());
        sheetItemIds.Add(selectedItem.ID);
        lines.AddRange(selectedItem.Item.GetSelectedLines());
      }

      List<IAction> sheetItemActionList = new List<IAction>();

      if (gates.Count == 0 && annotations.Count == 0 && overlayMarkers.Count == 0 && lines.Count == 0)
      {
        model.Execute(new DeleteSheetItemsAction(new WorklistModelSelection(presenter.CurrentEntry), sheetItemIds, false));
      }
      else
      {
        if (gates.Count != 0)
        {
          // The data set index comes from the first gate and is used for all collected gate names.
          int dataSetRefIndex = gates[0].DataSetRef.Index;
          sheetItemActionList.Add(new Common.Actions.DeleteGateAction(new Common.Actions.GateSelection(presenter, model.Worklist.SelectedEntryIndex, dataSetRefIndex, gates.ConvertAll(a => a.Name))));
        }

        if (annotations.Count != 0)
        {
          sheetItemActionList.Add(new DeleteAnnotationsAction(AnnotationSelection.CreateAnnotationSelection(annotations, presenter)));
        }

        if (overlayMarkers.Count != 0)
        {
          sheetItemActionList.Add(new DeleteOverlayMarkerAction(OverlayMarkerSelection.CreateOverlayMarkerSelection(presenter, overlayMarkers)));
        }

        if (lines.Count != 0)
        {
          sheetItemActionList.Add(new DeleteLineItemsAction(LineItemSelection.CreateLineItemSelection(lines, presenter)));
        }

        if (sheetItemActionList.Count == 1)
        {
          model.Execute(sheetItemActionList.First());
        }
        else
        {
          model.Execute(new CompoundAction(Resources.Sheet_DeletePlotItemsCompoundAction, sheetItemActionList));
        }
      }
    }

    /// <summary>
    /// Selects the master page items when the host is editing the master page of a report sheet,
    /// and otherwise all items of the current sheet. It then closes the radial menu and moves focus
    /// only if focus has left the sheet.
    /// </summary>
    private static void ExecuteSelectAll(object sender, ExecutedRoutedEventArgs e)
    {
      ISheetHostView smv = (ISheetHostView)sender;
      SELRODEX.Kaluza.Model.Sheet sheet = smv.SheetHost.CurrentSheetM;
      ReportSheet reportSheet = smv.SheetHost.CurrentSheetM as ReportSheet;
      // A compared sheet is taken as the report sheet here, so master page editing selects its
      // master items.
      if ((reportSheet == null) && (smv.SheetHost.CurrentSheetM is ComparedSheet))
      {
        reportSheet = (ReportSheet)(smv.SheetHost.CurrentSheetM as ComparedSheet);
        sheet = reportSheet;
      }

      if ((smv.SheetHost.EditingMasterPage) && (reportSheet != null))
      {
        reportSheet.SelectAllMasterItems(smv.Model);
      }
      else
      {
        sheet.SelectAllItems(smv.Model);
      }

      RadialMenuManager.CloseOpenMenu();
      MakeAnchorVisible(smv.SheetHost.CurrentSheetPresenter, false);
    }

    private static void CanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      ISheetHostView smv = sender as ISheetHostView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (smv.SheetHost.CurrentSheetPresenter == null || smv.SheetHost.CurrentSheetPresenter.View == null)
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Like the sheet item branch of ExecutePaste, but passes true to PasteItems to make linked
    /// copies; without sheet item data nothing happens.
    /// </summary>
    private static void ExecutePasteAsLink(object sender, ExecutedRoutedEventArgs e)
    {
      RadialMenuManager.CloseOpenMenu();
      AnalysisSheetManagerPresenter presenter = ((AnalysisSheetManagerView)sender).Presenter;

      SheetItemSerializedData serializedSheetItems = ClipboardUtilities.GetData<SheetItemSerializedData>();
      if (ClipboardUtilities.LastError != null)
      {
        throw new KaluzaException(SheetMessages.PasteClipboardError, ClipboardUtilities.LastError);
      }

      if (serializedSheetItems != null)
      {
        MouseUtilities.BeginLongOperation();
        presenter.CurrentSheetPresenter.PasteItems(serializedSheetItems, e.Parameter as MousePosition, true);
        MakeAnchorVisible(presenter.CurrentSheetPresenter, true);
      }
    }

    /// <summary>
    /// Enabled only for loadable sheet item data with at least one linkable item, copied from the
    /// current entry itself, and with at least one node id that resolves in the current protocol to
    /// a linkable item type.
    /// </summary>
    private static void CanExecutePasteAsLink(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (smv.Presenter.InteractionMode != InteractionMode.Normal)
      {
        return;
      }

      if (smv.Presenter.CurrentSheetPresenter == null || smv.Presenter.CurrentSheetPresenter.View == null)
      {
        return;
      }

      SheetItemSerializedData serializedSheetItems = ClipboardUtilities.GetData<SheetItemSerializedData>();
      if (serializedSheetItems == null || !serializedSheetItems.IsLoadableVersion)
      {
        return;
      }

      // If there are no linkable items, move along.
      if (serializedSheetItems.LinkableItems == 0)
      {
        return;
      }

      // We can only link sheet items with the same source data.
      if (serializedSheetItems.GetExternalDataType(smv.Presenter.CurrentEntry) != SheetItemSerializedDataSource.ThisEntry)
      {
        return;
      }

      // Determine based on each nodeId if we can make a link copy of it.
      e.CanExecute = serializedSheetItems.NodeIds.Any(delegate(int id) { return IsNodeLinkable(smv.Presenter.CurrentEntry.Protocol, id); });
    }

    /// <summary>
    /// A node missing from the target protocol, or one whose item type LinkedSheetItemConstraint
    /// rejects, is not linkable.
    /// </summary>
    private static bool IsNodeLinkable(Protocol targetProtocol, int nodeId)
    {
      SheetItemNode nodeToPaste = targetProtocol.Sheets.FindNode(nodeId);

      // Wouldn't make sense to be null.
      if (nodeToPaste == null)
      {
        return false;
      }

      if (!LinkedSheetItemConstraint.IsItemTypeLinkable(nodeToPaste.Item))
      {
        return false;
      }

      return true;
    }

    private static void ExecuteClearSelection(object sender, ExecutedRoutedEventArgs e)
    {
      ISheetHostView smv = (ISheetHostView)sender;
      // Clears the selection through the model, then closes the radial menu; focus moves only if
      // it has left the sheet.
      smv.SheetHost.CurrentSheetM.ClearSheetItemSelection(smv.Model);

      RadialMenuManager.CloseOpenMenu();
      MakeAnchorVisible(smv.SheetHost.CurrentSheetPresenter, false);
    }

    private static void CanExecuteClearSelection(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      ISheetHostView smv = sender as ISheetHostView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (smv.SheetHost.CurrentSheetPresenter == null || smv.SheetHost.CurrentSheetPresenter.View == null)
      {
        return;
      }

      e.CanExecute = true;
    }

    private static void ExecuteSetGroupBy(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      // The parameter must be a GroupingMode; the action applies it to the host's current sheet
      // selection.
      smv.Model.Execute(new SetGroupingModeAction(new SheetSelection(smv.Presenter), (GroupingMode)e.Parameter));
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, true);
    }

    /// <summary>
    /// Grouping needs an entry with children and a plot sheet without a maximized item; plain
    /// entries and report sheets disable it.
    /// </summary>
    private static void CanExecuteSetGroupBy(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (smv.Presenter.CurrentEntry.Children.Count == 0)
      {
        return;
      }

      PlotSheet sheet = smv.Presenter.CurrentSheetM as PlotSheet;
      if (sheet == null || sheet.MaximizedNode != null)
      {
        return;
      }

      e.CanExecute = true;
    }

    private static void ExecuteQuickArrange(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      smv.Model.Execute(new QuickArrangeAction(new SheetSelection(smv.Presenter)));
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, true);
    }

    private static void CanExecuteQuickArrange(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (!(smv.Presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      if (smv.Presenter.EditingMasterPage)
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Flips ShowGrid directly on the sheet and calls PerformChange on the model, with no model
    /// action; CanExecuteShowHideGrid makes sure the cast to ReportSheet holds.
    /// </summary>
    private static void ExecuteShowHideGrid(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      ReportSheet sheet = (ReportSheet)smv.Presenter.CurrentSheetM;
      sheet.ShowGrid = !sheet.ShowGrid;
      smv.Model.PerformChange();
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, false);
    }

    private static void CanExecuteShowHideGrid(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (!(smv.Presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      e.CanExecute = true;
    }

    private static void ExecuteSetOrientation(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      // The parameter is cast to the model's PageOrientation; the action then applies it to the
      // current report sheet.
      smv.Model.Execute(new SetPageOrientationAction(new SheetSelection(smv.Presenter), (SELRODEX.Kaluza.Model.PageOrientation)e.Parameter));
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, false);
    }

    private static void CanExecuteSetOrientation(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      if (!(smv.Presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// The parameter is a PageMediaSize whose width and height pass through
    /// UnitConverter.UnitsToInches before SetPageSizeAction. CanExecuteSetPageSize checks that both
    /// are present, since Value on a missing dimension would throw.
    /// </summary>
    private static void ExecuteSetPageSize(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisSheetManagerView smv = (AnalysisSheetManagerView)sender;
      PageMediaSize size = (PageMediaSize)e.Parameter;
      smv.Model.Execute(new SetPageSizeAction(new SheetSelection(smv.Presenter), UnitConverter.UnitsToInches(size.Width.Value), UnitConverter.UnitsToInches(size.Height.Value)));
      MakeAnchorVisible(smv.Presenter.CurrentSheetPresenter, false);
    }

    private static void CanExecuteSetPageSize(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      AnalysisSheetManagerView smv = sender as AnalysisSheetManagerView;
      if (!ConfirmSheetHostState(smv, true))
      {
        return;
      }

      PageMediaSize size = e.Parameter as PageMediaSize;
      if (size == null)
      {
        return;
      }

      if (size.Width == null || size.Height == null)
      {
        return;
      }

      if (!(smv.Presenter.CurrentSheetM is ReportSheet))
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Compensated becomes Uncompensated and any other mode becomes Compensated; then PerformChange
    /// is called on the model.
    /// </summary>
    private static void ExecuteToggleCompensation(object sender, ExecutedRoutedEventArgs e)
    {
      AnalysisModel model = (AnalysisModel)((IView)sender).Model;
      model.Analysis.CompensationMode = model.Analysis.CompensationMode == CompensationMode.Compensated ? CompensationMode.Uncompensated : CompensationMode.Compensated;
      model.PerformChange();
    }

    /// <summary>
    /// Skips ConfirmSheetHostState: any linked view whose model is an AnalysisModel enables it,
    /// whatever the worklist selection.
    /// </summary>
    private static void CanExecuteToggleCompensation(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;

      IView view = sender as IView;
      if (view == null || !view.IsMVPLinked)
      {
        return;
      }

      if (!(view.Model is AnalysisModel))
      {
        return;
      }

      e.CanExecute = true;
    }

    /// <summary>
    /// Flips the global voltage slider flag and marks the event handled so routing stops here.
    /// </summary>
    private static void ExecuteToggleVoltage(object sender, ExecutedRoutedEventArgs e)
    {
      ApplicationState.CurrentState.ShowVoltageSliders = !ApplicationState.CurrentState.ShowVoltageSliders;
      e.Handled = true;
    }

    /// <summary>
    /// Always enabled, and marked handled so the query stops at this binding.
    /// </summary>
    private static void CanExecuteToggleVoltage(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
      e.Handled = true;
    }

    private static void ExecuteEnableDisableBooleanGateButton(object sender, ExecutedRoutedEventArgs e)
    {
    }

    private static void CanExecuteEnableDisableBooleanGateButton(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ConfirmSheetHostState(sender as AnalysisSheetManagerView, true);
    }

    /// <summary>
    /// Adds a LeveyJenning item with no mouse position; that type is not in SupportedSheetItems and
    /// reaches the sheet only through this handler.
    /// </summary>
    private static void ExecuteAddLeveyJenningsSheetItem(object sender, ExecutedRoutedEventArgs e)
    {
      SheetBasePresenter presenter = GetPresenter(sender).CurrentSheetPresenter;

      presenter.AddItem(SheetItemType.LeveyJenning, null);
    }

    private static void CanExecutePlotSetting(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ConfirmSheetHostState(sender as AnalysisSheetManagerView, true);
    }

    /// <summary>
    /// Exports through WorklistProcessor with PrintJobType.CurrentSheet; the presenter only
    /// supplies the model.
    /// </summary>
    private static void ExecuteExportPDF(object sender, ExecutedRoutedEventArgs e)
    {
      SheetBasePresenter presenter = GetPresenter(sender).CurrentSheetPresenter;
      WorklistProcessor.ExportSheetsToFile(presenter.Model, Common.PrintJobType.CurrentSheet);
    }

    private static void CanExecuteExportPDF(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ConfirmSheetHostState(sender as AnalysisSheetManagerView, true);
    }

    private static void ExecuteExportCSV(object sender, ExecutedRoutedEventArgs e)
    {
      // Casts the current sheet presenter to PlotSheetPresenter before exporting the QC plot sheet
      // to CSV.
      PlotSheetPresenter presenter = GetPresenter(sender).CurrentSheetPresenter as PlotSheetPresenter;
      presenter.ExportQCPlotSheetToCsv();
    }

    private static void CanExecuteExportCSV(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ConfirmSheetHostState(sender as AnalysisSheetManagerView, true);
    }

    /// <summary>
    /// Decides whether copied plot items can land on the selected sheet items. Each Visit writes
    /// through the Result setter, which ORs into _Result, so once any visited item accepts, later
    /// false values leave it true. Example: selecting a text item and a tree plot while annotations
    /// are copied ends true.
    /// </summary>
    private class PlotItemDestinationAssessmentVisitor : ISheetItemVisitor
    {
      /// <summary>
      /// Clipboard payload under assessment; the visits read its counts and axes type, and the
      /// divider check also reads its gate names and source data set.
      /// </summary>
      private PlotItemSerializedData PendingItems;
      private bool _Result;
      public bool Result
      {
        get { return _Result; }
        // The setter never clears: true OR false stays true.
        set { _Result |= value; }
      }

      public PlotItemDestinationAssessmentVisitor(PlotItemSerializedData data)
      {
        this.PendingItems = data;
      }

      /// <summary>
      /// Correlation items accept only annotations or lines.
      /// </summary>
      public void Visit(CorrelationSheetItem item)
      {
        Result = (PendingItems.AnnotationCount > 0 || PendingItems.LineCount > 0);
      }

      public void Visit(DateTimeSheetItem item)
      {
        // Items without plot content never accept pasted plot items; assigning false leaves any
        // earlier true as it is.
        Result = (false);
      }

      public void Visit(QCSheetItem item)
      {
        Result = false;
      }

      /// <summary>
      /// Histograms accept annotations or lines only when the application type is Analysis, and
      /// accept overlay markers and univariate gates in any application type. Example: outside
      /// Analysis, copied lines alone give false.
      /// </summary>
      public void Visit(HistogramPlotSheetItem item)
      {
        //In clinical, the copy paste is not allowed to open new gates or open lines
        Result = (((AnalysisModel.ApplicationType == ApplicationType.Analysis) && ((PendingItems.AnnotationCount > 0) || (PendingItems.LineCount > 0))) || (PendingItems.OverlayMarkerCount > 0) || (PendingItems.AxesType == GateAxesType.Univariate));
      }

      /// <summary>
      /// Cell cycle plots accept annotations or lines, and only when the application type is
      /// Analysis.
      /// </summary>
      public void Visit(CellCyclePlotSheetItem item)
      {
        //In clinical, the copy paste is not allowed to open new gates or open lines
        Result =(((AnalysisModel.ApplicationType == ApplicationType.Analysis) && ((PendingItems.AnnotationCount > 0) || (PendingItems.LineCount > 0))));
      }

      public void Visit(ImageSheetItem item)
      {
        Result = false;
      }

      public void Visit(CytoSettingsSheetItem item)
      {
        Result = false;
      }

      public void Visit(InformationSheetItem item)
      {
        Result = false;
      }

      public void Visit(InformationExSheetItem item)
      {
        Result = false;
      }

      /// <summary>
      /// Overlays accept annotations and lines, and overlay markers only on histogram overlays.
      /// Otherwise only a histogram overlay receiving univariate gates is left, and it accepts
      /// unless the copied gates are all dividers.
      /// </summary>
      public void Visit(OverlaySheetItem item)
      {
        if ((PendingItems.AnnotationCount > 0 || PendingItems.LineCount > 0
          || (PendingItems.OverlayMarkerCount > 0 && item.OverlayGraphicType == OverlayGraphicType.Histogram)))
        {
          Result = true;
          return;
        }

        if ((item.OverlayGraphicType != OverlayGraphicType.Histogram || PendingItems.AxesType != GateAxesType.Univariate))
        {
          // False here keeps any true from an earlier item, because the setter only ORs.
          Result = false;
          return;
        }

        bool onlyDividerGatesWereCopied = CheckIfOnlyDividerGatesWereCopied(item, PendingItems);
        Result = !onlyDividerGatesWereCopied;
      }

      public void Visit(PageNumberSheetItem item)
      {
        Result = false;
      }

      public void Visit(RadarPlotSheetItem item)
      {
        // Radar plots accept annotations, lines or multivariate gates.
        Result = (PendingItems.AnnotationCount > 0 || PendingItems.AxesType == GateAxesType.Multivariate || PendingItems.LineCount > 0);
      }

      /// <summary>
      /// Scatter plots accept bivariate gates in any application type, and annotations or lines
      /// only in Analysis.
      /// </summary>
      public void Visit(ScatterPlotSheetItem item)
      {
        //In clinical, the copy paste is not allowed to open new gates or open lines
        Result = (((AnalysisModel.ApplicationType == ApplicationType.Analysis) && ((PendingItems.AnnotationCount > 0) || (PendingItems.LineCount > 0))) || (PendingItems.AxesType == GateAxesType.Bivariate));
      }

      public void Visit(StatisticsSheetItem item)
      {
        Result = false;
      }

      public void Visit(TextSheetItem item)
      {
        Result = false;
      }

      public void Visit(TreePlotSheetItem item)
      {
        // Tree plots accept only annotations or lines.
        Result = (PendingItems.AnnotationCount > 0 || PendingItems.LineCount > 0);
      }

      /// <summary>
      /// Rebuilds the source entry from the clipboard data so the copied gates can be found by name
      /// in the source data set. Only dividers means every gate is a LinearGate with a
      /// VerticalConstraint and nothing else was copied: no overlay markers, annotations or lines.
      /// An empty gate list counts as only dividers. The temporary entry is disposed in the finally
      /// block on every exit.
      /// </summary>
      private static bool CheckIfOnlyDividerGatesWereCopied(OverlaySheetItem targetItemToBePastedOn, PlotItemSerializedData plotItemSerializedData)
      {
        WorklistEntry targetWorklistEntry = targetItemToBePastedOn.Protocol.Owner;
        AnalysisModel model = targetWorklistEntry.Analysis.Model;
        WorklistEntry externalEntry = plotItemSerializedData.DeserializeWorklistEntry(model);
        bool result;
        try
        {
          DataSetRef externalDataSet = externalEntry.Protocol.DataSetRefs.Find(plotItemSerializedData.SourceDataSetIndex);
          // Find may return null for a name; a null fails the LinearGate test below and counts as
          // a non-divider.
          List<Gate> externalGates = plotItemSerializedData.GateNames.ConvertAll(name => externalEntry.Protocol.Gates.Find(externalDataSet, name));
          bool onlyDividerGatesWereCopied = true;
          foreach (Gate externalGate in externalGates)
          {
            if (externalGate is LinearGate == false || (externalGate as LinearGate).VerticalConstraint == null)
            {
              onlyDividerGatesWereCopied = false;
              break;
            }
          }

          result = (onlyDividerGatesWereCopied) && plotItemSerializedData.OverlayMarkerCount == 0 && plotItemSerializedData.AnnotationCount == 0 && plotItemSerializedData.LineCount == 0;
        }
        finally
        {
          BaseSerializedData.DisposeDeserializedWorklistEntry(externalEntry);
        }

        return result;
      }
    }
  }
}
