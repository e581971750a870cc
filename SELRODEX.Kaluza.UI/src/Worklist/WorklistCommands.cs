using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AnalysisLicense;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Worklist-related commands
    /// </summary>
    public sealed class WorklistCommands
    {
    	#region Constructors

        private WorklistCommands()
        {
        }

        #endregion

        #region Public Methods / Worklist Commands

        /// <summary>
        /// Add Worklist-related command bindings to the specified element
        /// </summary>
        /// <param name="uiElement">The UI element</param>
        public static void AddLocalBindings(UIElement uiElement)
        {
            uiElement.CommandBindings.AddRange(_LocalCommandBindings);
            uiElement.InputBindings.AddRange(_LocalInputBindings);
        }

        /// <summary>
        /// Removed Worklist-related command bindings from the specified element
        /// </summary>
        /// <param name="uiElement">The UI element</param>
        public static void RemoveLocalBindings(UIElement uiElement)
        {
            foreach (CommandBinding cb in _LocalCommandBindings)
            {
                uiElement.CommandBindings.Remove(cb);
            }
            foreach (InputBinding ib in _LocalInputBindings)
            {
                uiElement.InputBindings.Remove(ib);
            }
        }

        //################################################################

        /// <summary>
        /// Use this command to clear the selected component
        /// </summary>
        /// <remarks>Add a reference to a <see cref="WorklistUnit"/> for the command parameter.
        /// Functions as follows:
        /// * Selected singleton - deletes only the selected component
        /// * Selected analysis in composite or plex - deletes only the selected analysis
        /// * Selected 1 or more protocols - deletes only the associated DataSet
        /// * Parameter = DataSet - deletes the DataSet of all selected protocols
        /// * Parameter = Parameters - deletes the rule and compensation config of all selected protocols
        /// * Parameter = Compensation - deletes the compensation information of all selected protocols
        /// * Parameter = Protocol - deletes protocol information (and DataSet) of all selected protocols
        /// </remarks>
        public static readonly RoutedCommand ClearSelectedComponent = new RoutedCommand("ClearSelectedComponent", typeof(WorklistCommands));

        private static void CanExecuteClearSelectedComponent(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is WorklistUnit)
            {
                var view = GetView(sender);
                if ((WorklistUnit)e.Parameter == WorklistUnit.DataSet)
                {
                    if (IsContainersChildSelected(view))
                    {
                        // This branch is reached only when one composite or compensation child is
                        // selected. Clearing that child's data set is allowed unless the child has
                        // not been acquired yet.
                        e.CanExecute = view.Model.Worklist[view.Model.Worklist.SelectedEntryIndex].Children[view.Presenter.CompositeChildIndex].ContentType != ContentType.NotYetAcquired;
                        e.Handled = true;
                        return;
                    }
                    // With no child selected, one Analysis or DataSet entry among the selection is
                    // enough to enable the command. If none matches, control falls through to the
                    // Protocol check and then to false.
                    foreach (WorklistEntry we in view.Model.Worklist.SelectedEntries)
                    {
                        if (we.ContentType == ContentType.Analysis || we.ContentType == ContentType.DataSet)
                        {
                            e.CanExecute = true;
                            e.Handled = true;
                            return;
                        }
                    }
                }
                if ((WorklistUnit)e.Parameter == WorklistUnit.Protocol)
                {
                    e.CanExecute = HasSelectedItems(view.Model);
                    e.Handled = true;
                    return;
                }
            }
            e.CanExecute = false;
            e.Handled = true;
        }

        private static void ExecuteClearSelectedComponent(object sender, ExecutedRoutedEventArgs e)
        {
            // A non-WorklistUnit parameter does nothing and leaves the event unhandled, so it can
            // route on to other bindings.
            if (!(e.Parameter is WorklistUnit)) return;
            var view = GetView(sender);
            // A selected container child is cleared through the child action, which ignores the
            // unit. Everything else is cleared per unit on the whole selection.
            if (IsContainersChildSelected(view))
            {
                ClearSelectedChildAction.Execute(view.Model, view.Presenter.CompositeChildIndex);
            }
            else
            {
                ClearSelectedComponentAction.Execute(GetView(sender).Model, (WorklistUnit)e.Parameter, false);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The command to delete all selected entries in the worklist
        /// </summary>
        public static readonly RoutedCommand ClearWorklist = new RoutedCommand("ClearWorklist", typeof(WorklistCommands));

        private static void CanExecuteClearWorklist(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private static void ExecuteClearWorklist(object sender, RoutedEventArgs e)
        {
            var view = GetView(sender);
            PerformClearWorklist(view.Presenter, Properties.Resources.Worklist_DialogTitle_ConfirmClearWorklist, Properties.Resources.Worklist_Clear);
            e.Handled = true;
        }

        /// <summary>
        /// Held in a settable delegate rather than called directly, so the prompt can be replaced
        /// without showing a dialog.
        /// </summary>
        private static Func<string, string, int> ClearWorklistPromptFunc = ClearWorklistPrompt;

        private static int ClearWorklistPrompt(string dialogTitle, string clearButtonCaption)
        {
            // The button order sets the index returned: 0 clears, 1 saves first, 2 cancels. The
            // trailing 2 is passed alongside the Cancel position.
            return ThemedMessageBox.Show(Application.Current.MainWindow,
                false,
                null,
                /* head line text */              Properties.Resources.Worklist_Confirm_Header,
                /* description text */            dialogTitle,
            /* justification/resolution menu */ new string[] { clearButtonCaption, Properties.Resources.Worklist_Confirm_Button_Save, Properties.Resources.Common_Cancel },
                                                MessageBoxImage.Question,
                                                2);
        }

        /// <summary>
        /// Shared by Clear Worklist and New Analysis List, which differ only in dialog text. The
        /// prompt appears only when some entry is modified; otherwise the list is cleared at once.
        /// </summary>
        private static void PerformClearWorklist(WorklistPresenter presenter, string dialogTitle, string clearButtonCaption)
        {
            if (WorklistUtilities.ContainsModifiedEntries(presenter.Model))
            {
                int result = ClearWorklistPromptFunc(dialogTitle, clearButtonCaption);
                // -1 is treated like Cancel and leaves the worklist unchanged.
                if (result == -1)
                    return;
                if (result == 2)//User selected "Cancel"
                    return;
                // When the user picks Save and then cancels the save dialog, the list is kept, so
                // unsaved work is not lost.
                if (result == 1)//User selected "Save Analysis list"
                    if (!presenter.FileInteraction.Save(presenter.Model))//User canceled saving di file
                        return;
            }
            ClearWorklistAction.Execute(presenter.Model);
        }
        
        //----------------------------------------------------------------

        /// <summary>
        /// The routed command to perform Clipboard PasteAppend
        /// </summary>
        public static readonly RoutedCommand PasteAppend = new RoutedCommand("PasteAppend", typeof(WorklistCommands));

        internal static void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            var view = GetView(sender);
            e.CanExecute = HasSelectedItems(view.Model);
            e.Handled = true;
        }

        internal static void ExecuteDelete(object sender, RoutedEventArgs e)
        {
            var view = GetView(sender);
            if (IsContainersChildSelected(view))
            {
                DeleteSelectedChildAction.Execute(view.Model, view.Presenter.CompositeChildIndex);
            }
            else
            {
                DeleteSelectedAction.Execute(view.Model);
            }
            // Focus moves back to the first remaining selected entry, so keyboard commands keep a
            // target after deletion.
            view.FocusFirstSelected();
            e.Handled = true;
        }

        private static void CanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            var view = GetView(sender);
            e.CanExecute = view.Model.Worklist.Count > 0;
            e.Handled = true;
        }

        private static void ExecuteSelectAll(object sender, RoutedEventArgs e)
        {
            var view = GetView(sender);
            // Passes the whole worklist as the entries to select.
            view.Model.Worklist.SelectEntries(null, view.Model.Worklist, false);
            e.Handled = true;
        }

        internal static void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteCopy(sender, e);
        }

        /// <summary>
        /// Cut is copy followed by delete. Copy must run first, while the entries are still
        /// selected. The delete always uses the whole-entry action, even when a container child is
        /// selected.
        /// </summary>
        internal static void ExecuteCut(object sender, RoutedEventArgs e)
        {
            var view = GetView(sender);
            ExecuteCopy(sender, e);
            DeleteSelectedAction.Execute(view.Model);
            e.Handled = true;
        }

        internal static void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            var view = GetView(sender);
            e.CanExecute = HasSelectedItems(view.Model);
            e.Handled = true;
        }

        internal static void ExecuteCopy(object sender, RoutedEventArgs e)
        {
            var view = GetView(sender);
            WorklistClipboardUtilities.SetEntries(view.Model, view.Model.Worklist.SelectedEntries);
            e.Handled = true;
        }

        //----------------------------------------------------------------

        internal static void CanExecutePasteAppend(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled only for the Analysis, DataSet and Protocol units, only when the
            // clipboard holds entries, and never on a full worklist. Ctrl+V passes Analysis.
            if (e.Parameter is WorklistUnit)
            {
                var unit = (WorklistUnit)e.Parameter;
                e.CanExecute = (unit == WorklistUnit.Analysis || unit == WorklistUnit.DataSet || unit == WorklistUnit.Protocol) &&
                               WorklistClipboardUtilities.ContainsEntries() && !IsWorklistFull(GetView(sender).Model);
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        internal static void ExecutePasteAppend(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is WorklistUnit)) return;
            // The busy cursor starts here. Nothing in this method ends it.
            MouseUtilities.BeginLongOperation();
            var view = GetView(sender);
            // Overflow while pasting is handled by the view's callback. The pasted entries become
            // the new selection.
            PasteAppendAction.Execute(view.Model, (WorklistUnit)e.Parameter, WorklistView.ContinuePasteOnOverflow, SelectionSideEffect.All);
            e.Handled = true;
        }

        /// <summary>
        /// The routed command to perform Clipboard PasteReplaceSelected
        /// </summary>
        public static readonly RoutedCommand PasteReplaceSelected = new RoutedCommand("PasteReplaceSelected", typeof(WorklistCommands));

        private static void CanExecutePasteReplaceSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            var view = GetView(sender);
            // With a container child selected, only Compensation, DataSet or Parameters can
            // replace it. Protocol is excluded there.
            if ((e.Parameter is WorklistUnit) && IsContainersChildSelected(view))
            {
                var unit = (WorklistUnit)e.Parameter;
                if (unit == WorklistUnit.Compensation && WorklistClipboardUtilities.ContainsCompensationInformation(view.Model))
                {
                    e.CanExecute = true;
                }
                else if (unit == WorklistUnit.DataSet && WorklistClipboardUtilities.Contains1ProtocolEntry(view.Model))
                {
                    e.CanExecute = true;
                }
                else if (unit == WorklistUnit.Parameters && WorklistClipboardUtilities.Contains1ProtocolEntry(view.Model))
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else if ((e.Parameter is WorklistUnit) && HasSelectedItems(view.Model))
            {
                var unit = (WorklistUnit)e.Parameter;
                if (unit == WorklistUnit.Compensation && WorklistClipboardUtilities.ContainsCompensationInformation(view.Model))
                {
                    e.CanExecute = true;
                }
                else if (unit == WorklistUnit.Protocol && WorklistClipboardUtilities.Contains1ProtocolEntry(view.Model))
                {
                    // Replacing the protocol or data set of whole entries needs a selection that
                    // is protocol-only and a clipboard holding exactly one protocol entry.
                    e.CanExecute = (WorklistUtilities.FindSelectionType(view.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly);
                }
                else if (unit == WorklistUnit.DataSet && WorklistClipboardUtilities.Contains1ProtocolEntry(view.Model))
                {
                    e.CanExecute = (WorklistUtilities.FindSelectionType(view.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly);
                }
                else if (unit == WorklistUnit.Parameters && WorklistClipboardUtilities.Contains1ProtocolEntry(view.Model))
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private static void ExecutePasteReplaceSelected(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is WorklistUnit)) return;
            MouseUtilities.BeginLongOperation();
            var view = GetView(sender);
            if (IsContainersChildSelected(view))
            {
                var unit = (WorklistUnit)e.Parameter;
                // For a container child, a DataSet paste is sent to the child action as Analysis.
                // The other units pass through unchanged.
                if(unit == WorklistUnit.DataSet)
                {
                    unit = WorklistUnit.Analysis;
                }
                PasteReplaceSelectedChildAction.Execute(view.Model, view.Presenter.CompositeChildIndex, unit);
            }
            else
            {
                PasteReplaceSelectedAction.Execute(view.Model, (WorklistUnit)e.Parameter);
            }
            e.Handled = true;
        }

        //----------------------------------------------------------------

        /// <summary>
        /// Handles the opening of analysis/protocol/compensation files
        /// </summary>
        /// <param name="wv">The target WorklistView</param>
        /// <returns>True if opening files is currently possible, otherwise false.</returns>
        public static bool CanExecuteOpen(WorklistView wv)
        {
            return !IsWorklistFull(wv.Model);
        }

        /// <summary>
        /// Handles the opening of analysis/protocol/compensation files
        /// </summary>
        /// <param name="wv">The target WorklistView</param>
        /// <param name="mruFileNames">Optional. A list of file names to be opened. If
        /// specified then this method will not prompt for the filenames, instead it will
        /// perform the operation directly.</param>
        public static void ExecuteOpen(WorklistView wv, IList<string> mruFileNames)
        {
            // In acquisition the dongle decides. Otherwise a license status value is required. If
            // either check fails, nothing is opened and focus is not moved.
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                if (!Dongle.Query())
                {
                    return;
                }
            }
            else if(!LicensesProvider.AppLicense.QueryStatus(true).HasValue)//Has appropriate license
            {
                return;
            }

            // A null or empty MRU list means prompt the user. A non-empty list is opened directly
            // without a dialog.
            var filenames = mruFileNames == null || mruFileNames.Count == 0 ? FileInteraction.SelectFilesToOpen() : mruFileNames;
            if (filenames != null && filenames.Count > 0)
            {
                OpenFileAction.Execute(wv.Presenter.MruManager, wv.Model, filenames, WorklistView.ContinueOpenOnOverflow, WorklistView.DisplayFileOpenErrors, SelectionSideEffect.All, null,false);
            }

            // An empty worklist after the open, for example when the dialog is cancelled, sends
            // focus to the main window, because there is no entry to focus.
            if (wv.Model.Worklist.Count == 0)
            {
                WindowUtilities.FocusMainframeWindow();
            }
            else
            {
                wv.FocusFirstSelected();
            }
        }

        /// <summary>
        /// Handles the creation of a new 
        /// singletons (analysis/protocol/composite/compensation), the choice of which is 
        /// determined by the first call parameter as follows:
        /// <list type="unordered">
        /// <item>
        /// <term><see cref="ApplicationMenuParameter.Analysis"/>, 
        /// <see cref="ApplicationMenuParameter.Composite"/>, or 
        /// <see cref="ApplicationMenuParameter.Compensation"/></term>
        /// <description>Creates and empty analysis, composite, or compensation 
        /// respectively</description>
        /// </item>
        /// <item>
        /// <term><see cref="ApplicationMenuParameter.AnalysisList"/></term>
        /// <description>Clears the worklist prior to creating a new empty analysis</description>
        /// </item>
        /// <item>
        /// <term><b>No parameter</b> or <i><b>any other parameter</b></i></term>
        /// <description>Throws an <see cref="InvalidOperationException"/> exception</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="wv">The target WorklistView</param>
        /// <returns>True if it is currently possible to create new worklist entries, otherwise false.</returns>
        public static bool CanExecuteNew(WorklistView wv)
        {
            return !IsWorklistFull(wv.Model);
        }

        /// <summary>
        /// Handles the creation of a new singletons (analysis/protocol/composite/compensation), 
        /// the choice of which is determined by the first call parameter.
        /// </summary>
        /// <param name="wv">The target WorklistView</param>
        /// <param name="amp">Type of entry to create.</param>
        public static void ExecuteNew(WorklistView wv, ApplicationMenuParameter amp)
        {
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                if (!Dongle.Query())
                {
                    return;
                }
            }
            else if (!LicensesProvider.AppLicense.QueryStatus(true).HasValue)//Has appropriate license
            {
                return;
            }
            // Focus moves before the new entry is created, so it lands on the entry selected
            // beforehand.
            wv.FocusFirstSelected();
            if (amp == ApplicationMenuParameter.Analysis)
            {
                NewWorklistEntryAction.Execute(wv.Model, wv.Presenter, ContainerType.Singleton);
            }
            else if (amp == ApplicationMenuParameter.Composite)
            {
                NewWorklistEntryAction.Execute(wv.Model, wv.Presenter, ContainerType.Composite);
            }
            else if (amp == ApplicationMenuParameter.Compensation)
            {
                NewWorklistEntryAction.Execute(wv.Model, wv.Presenter, ContainerType.Compensation);
            }
            else if (amp == ApplicationMenuParameter.AnalysisList)
            {
                PerformClearWorklist(wv.Presenter, Properties.Resources.Worklist_DialogTitle_NewAnalysisList, Properties.Resources.Worklist_DialogButton_NewAnalysisList);
            }
            else
            {
                // Protocol and any other menu value are rejected here even though CanExecuteNew
                // does not check the parameter.
                throw new InvalidOperationException();
            }
        }

        //----------------------------------------------------------------

        /// <summary>
        /// Handles the saving of things in the worklist.
        /// </summary>
        /// <param name="wv">The target WorklistView</param>
        /// <returns>True iff saving (using the built-in algorithm) is currently possible. False if
        /// there is nothing to save.</returns>
        public static bool CanExecuteSave(WorklistView wv)
        {
            return wv.Model.Worklist.Count > 0;
        }

        /// <summary>
        /// Handles the saving of things in the worklist using the built-in saving algorithm
        /// on the current entries in the worklist.
        /// </summary>
        /// <param name="wv">The target WorklistView</param>
        /// <returns>Whether saving was successful</returns>
        public static bool ExecuteSave(WorklistView wv)
        {
            return wv.Presenter.FileInteraction.Save(wv.Model);
        }

        //################################################################

        /// <summary>
        /// Use this command to save compensation from a selected child
        /// </summary>
        public static readonly RoutedCommand SaveCompensationFromSelectedChild = new RoutedCommand("SaveCompensationFromSelectedChild", typeof(WorklistCommands));

        private static void CanExecuteSaveCompensationFromSelectedChild(object sender, CanExecuteRoutedEventArgs e)
        {
            var view = GetView(sender);
            // Saving compensation needs exactly one selected entry. Execute throws where this
            // check returns false.
            if (view.Model.Worklist.SelectedEntryCount != 1)
            {
                e.CanExecute = false;
            }
            else
            {
                var entry = view.Model.Worklist[view.Model.Worklist.SelectedEntryIndex];
                if (IsContainersChildSelected(view) && entry.IsComposite())
                {
                    // A selected composite child can be saved only when its protocol has at least
                    // one compensated detector.
                    e.CanExecute = HasCompensatedDetectors(entry.Children[view.Presenter.CompositeChildIndex]);
                }
                else
                {
                    // Otherwise, do normal save as
                    e.CanExecute = CanExecuteSaveAs(view.Model, ApplicationMenuParameter.Compensation);
                }
            }
            e.Handled = true;
        }

        private static void ExecuteSaveCompensationFromSelectedChild(object sender, ExecutedRoutedEventArgs e)
        {
            var view = GetView(sender);
            if (view.Model.Worklist.SelectedEntryCount != 1)
            {
                throw new InvalidOperationException();
            }
            var entry = view.Model.Worklist[view.Model.Worklist.SelectedEntryIndex];
            if (IsContainersChildSelected(view) && entry.IsComposite())
            {
                SaveContainersCompensation(view.Presenter.FileInteraction, view.Model, entry, view.Presenter.CompositeChildIndex);
            }
            else
            {
                // Otherwise, do normal save as
                ExecuteSaveAs(view.Presenter.FileInteraction, view.Model, ApplicationMenuParameter.Compensation);
            }
            e.Handled = true;
        }

        //----------------------------------------------------------------

        /// <summary>
        /// Handles the saving of things in the worklist with a dialog for specifying the output filename.
        /// </summary>
        /// <param name="model">The model object</param>
        /// <param name="amp">Indicates what whether to save an analysis, analysis list, protocol, ...</param>
        /// <returns>True iff saving is currently possible. False if there is nothing to save or 
        /// the specified action is currently not valid (for example <see cref="ApplicationMenuParameter.Composite"/> is specified
        /// while the current single selection entry does not represent a composite).</returns>
        /// <exception cref="InvalidOperationException">If the provided parameter value is invalid. Valid values are: <see cref="ApplicationMenuParameter.Analysis"/>,
        /// <see cref="ApplicationMenuParameter.AnalysisList"/>, <see cref="ApplicationMenuParameter.Protocol"/>, 
        /// <see cref="ApplicationMenuParameter.Composite"/> and <see cref="ApplicationMenuParameter.Compensation"/>.</exception>
        public static bool CanExecuteSaveAs(AnalysisModel model, ApplicationMenuParameter amp)
        {
            if (model == null) throw new ArgumentNullException("model");
            switch (amp)
            {
                case ApplicationMenuParameter.Analysis:
                    // AnalysisList needs at least one selected entry, despite the comment about
                    // saving all.
                    return model.Worklist.SelectedEntryCount == 1;
                case ApplicationMenuParameter.AnalysisList:
                    // If none are selected, the save as command will save all.
                    return HasSelectedItems(model);
                case ApplicationMenuParameter.Protocol:
                    // Composite also accepts a compensation entry, so both container kinds share
                    // the composite save path.
                    return model.Worklist.SelectedEntryCount == 1 && model.Worklist[model.Worklist.SelectedEntryIndex].IsProtocol();

                case ApplicationMenuParameter.Composite:
                    return model.Worklist.SelectedEntryCount == 1 && (model.Worklist[model.Worklist.SelectedEntryIndex].IsComposite() || model.Worklist[model.Worklist.SelectedEntryIndex].IsCompensation());

                case ApplicationMenuParameter.Compensation:
                    if (model.Worklist.SelectedEntryCount == 1)
                    {
                        var entry = model.Worklist[model.Worklist.SelectedEntryIndex];
                        if (entry.IsProtocol())
                        {
                            return HasCompensatedDetectors(entry);
                        }
                        if (entry.IsComposite())
                        {
                            // For a composite this uses the child selection of the composite's own
                            // list, not the presenter's child index. Execute uses the same index.
                            return HasCompensatedDetectors(entry.Children[entry.Children.SelectedEntryIndex]);
                        }
                        if (entry.IsCompensation())
                        {
                            return entry.HasProtocol;
                        }
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Handles the saving of things in the worklist with a dialog for specifying the output filename.
        /// </summary>
        /// <param name="fileInteraction">The instance used here to specify the output filename(s)</param>
        /// <param name="model">The model object</param>
        /// <param name="amp">Indicates what should be saved.</param>
        /// <exception cref="InvalidOperationException">If the provided parameter value is invalid. Valid values are: <see cref="ApplicationMenuParameter.Analysis"/>,
        /// <see cref="ApplicationMenuParameter.AnalysisList"/>, <see cref="ApplicationMenuParameter.Protocol"/> and <see cref="ApplicationMenuParameter.Composite"/>.</exception>
        public static void ExecuteSaveAs(FileInteraction fileInteraction, AnalysisModel model, ApplicationMenuParameter amp)
        {
            if (fileInteraction == null) throw new ArgumentNullException("fileInteraction");
            if (model == null) throw new ArgumentNullException("model");
            switch (amp)
            {
                case ApplicationMenuParameter.Analysis:
                    // Run save as analysis on model
                    fileInteraction.SaveAsAnalysis(model);
                    break;
                case ApplicationMenuParameter.AnalysisList:
                    // Run save as analysis list on model
                    fileInteraction.SaveAsAnalysisList(model);
                    break;
                case ApplicationMenuParameter.Protocol:
                    // The data set is saved alongside the protocol only when the entry is
                    // unmodified. The same rule picks whether all children are saved for a
                    // composite.
                    bool saveDataSet = !model.Worklist[model.Worklist.SelectedEntryIndex].IsModified;
                    fileInteraction.SaveAsProtocol(model, saveDataSet);
                    break;
                case ApplicationMenuParameter.Composite:
                    bool saveAllChildren = !model.Worklist[model.Worklist.SelectedEntryIndex].IsModified;
                    fileInteraction.SaveAsComposite(model, saveAllChildren);
                    break;
                case ApplicationMenuParameter.Compensation:
                    // Assumes CanExecuteSaveAs passed: exactly one entry selected. Other entry
                    // kinds throw.
                    var entry = model.Worklist[model.Worklist.SelectedEntryIndex];
                    if (entry.IsProtocol())
                    {
                        fileInteraction.SaveAsCompensation(model, entry);
                    }
                    else if (entry.IsComposite())
                    {
                        SaveContainersCompensation(fileInteraction, model, entry, entry.Children.SelectedEntryIndex);
                    }
                    else if (entry.IsCompensation())
                    {
                        // -1 marks a compensation container with no child, so the save target is
                        // found by searching its children.
                        SaveContainersCompensation(fileInteraction, model, entry, -1);
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private static void SaveContainersCompensation(FileInteraction fileInteraction, AnalysisModel model, WorklistEntry we, int childIndex)
        {
            // A child index is honoured only for a composite and only after the selection and
            // index are validated. Any other combination throws.
            if (childIndex != -1 && we.IsComposite() && WorklistUtilities.AreSelectionAndChildIndexValid(model, childIndex))
            {
                // Consolidate the save as command - always save as the
                // selected child entry, instead of re-detecting the entry type in
                // FileIneraction.SaveAsCompensation
                fileInteraction.SaveAsCompensation(model, we.Children[childIndex]);
            }
            else if (childIndex == -1 && we.IsCompensation())
            {
                fileInteraction.SaveAsCompensation(model, FindCompensationSaveTarget(we));
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns the first Protocol-type child. If there is none, the container itself is
        /// returned.
        /// </summary>
        private static WorklistEntry FindCompensationSaveTarget(WorklistEntry we)
        {
            // This code is actually weak. It assumes that protocol data in the
            // composite will have been modified for display upon composite
            // selection, and just grabs the protocol data from a selected component.
            // Since we lack true composite selection, the selected component is more
            // likely to be the DataSet than the protocol as far as the compensation
            // control panel goes - so we don't grab converted compensation control
            // panel settings in this case.
            var result = we;
            foreach (WorklistEntry child in we.Children)
            {
                if (child.ComponentType == ComponentType.Protocol)
                {
                    result = child;
                    break;
                }
            }
            return result;
        }

        //----------------------------------------------------------------

        private static void CanExecuteImportCompensation(object sender, CanExecuteRoutedEventArgs e)
        {
            // The view's binding is reached first, so it answers as the main window's would: one
            // selected singleton or composite, never a compensation alone.
            e.CanExecute = CanExecuteImportCompensation(GetView(sender).Model);
            e.Handled = true;
        }

        private static void ExecuteImportCompensation(object sender, RoutedEventArgs e)
        {
            var view = GetView(sender);
            // The presenter's child index is used only when a container child is truly selected;
            // otherwise -1 imports into the entry's own protocol.
            if (IsContainersChildSelected(view))
                PerformExecuteImportCompensation(view.Model, view.Presenter.MruManager, view.Presenter.CompositeChildIndex);
            else
                PerformExecuteImportCompensation(view.Model, view.Presenter.MruManager, -1);
            e.Handled = true;
        }

        /// <summary>
        /// Checks whether the command or the menu item to execute the <see cref="CommonCommands.ImportCompensation"/> command
        /// should be enabled or not.
        /// </summary>
        /// <param name="model">The model object</param>
        public static bool CanExecuteImportCompensation(AnalysisModel model)
        {
            if (model == null) throw new ArgumentNullException("model");
            // Import is offered only for a single selected singleton or composite, never for a
            // compensation container.
            return model.Worklist.SelectedEntryCount == 1 && 
                (model.Worklist[model.Worklist.SelectedEntryIndex].ContainerType == ContainerType.Singleton ||
                model.Worklist[model.Worklist.SelectedEntryIndex].ContainerType == ContainerType.Composite);
        }

        /// <summary>
        /// Imports compensation in the current file.
        /// </summary>
        /// <remarks>Functions as follows:
        /// * Singleton - Imports into the protocol entry
        /// * Composite with nothing selected - Imports into protocol associated with 
        /// composite entry
        /// * Composite parent with selected analysis - Imports into protocol associated 
        /// with the selected analysis
        /// </remarks>
        /// <param name="model">The model object</param>
        /// <param name="mruManager">The instance that manages the MRU list of compensation files</param>
        public static void ExecuteImportCompensation(AnalysisModel model, MruManager mruManager)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (mruManager == null) throw new ArgumentNullException("mruManager");
            var childIndex = -1;
            // Uses the first child whose own IsSelected flag is set, which is not the presenter
            // index. -1 remains when no child is selected.
            if (model.Worklist[model.Worklist.SelectedEntryIndex].IsComposite())
            {
                var composite = model.Worklist[model.Worklist.SelectedEntryIndex];
                for (var i = 0; i < composite.Children.Count; i++)
                {
                    if (composite.Children[i].IsSelected){
                        childIndex = i;
                        break;
                    }
                }
            }
            PerformExecuteImportCompensation(model, mruManager, childIndex);
        }

        private static void PerformExecuteImportCompensation(AnalysisModel model, MruManager mruManager, int childIndex)
        {
            var filename = FileInteraction.SelectCompensationFileToOpen();
            if (!string.IsNullOrEmpty(filename))
            {
                ImportCompensationIntoSelectedAction.Execute(model, mruManager, filename, childIndex);
            }
        }

        //----------------------------------------------------------------

        /// <summary>
        /// Use this command to add the selected <see cref="WorklistEntry"/> instances to a new 
        /// container (composite or compensation).
        /// </summary>
        /// <remarks>Add a reference to a <see cref="WorklistUnit"/> to the command parameter.
        /// To save a new composite add the <see cref="WorklistUnit.Composite"/> parameter; 
        /// to save a new compensation add the <see cref="WorklistUnit.Compensation"/> parameter.</remarks>

        public static bool CanExecuteAddSelectedToNewContainer(WorklistView wv, ApplicationMenuParameter amp)
        {
            if (wv == null) throw new ArgumentNullException("wv");
            // The selection may not exceed the composite's maximum child count, and every selected
            // entry must be protocol-only.
            return HasSelectedItems(wv.Model) &&
                   (wv.Model.Worklist.SelectedEntryCount <= Model.Worklist.GetMaximumCount(1)) && 
                   (WorklistUtilities.FindSelectionType(wv.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly) &&
                   (amp == ApplicationMenuParameter.Compensation || amp == ApplicationMenuParameter.Composite);
        }

        public static void ExecuteAddSelectedToNewContainer(WorklistView wv, ApplicationMenuParameter amp)
        {
            if (wv == null) throw new ArgumentNullException("wv");
            // Only Composite and Compensation are valid. Anything else throws, matching the
            // CanExecute rule.
            if (amp != ApplicationMenuParameter.Compensation && amp != ApplicationMenuParameter.Composite) throw new InvalidOperationException();
            MouseUtilities.BeginLongOperation();
            CreateContainerFromSelectedAction.Execute(wv.Model, wv.Presenter, amp == ApplicationMenuParameter.Composite ? ContainerType.Composite : ContainerType.Compensation);
            wv.FocusFirstSelected();
        }

        //----------------------------------------------------------------

        /// <summary>
        /// Use this command to merge the selected entries into a single protocol to create
        /// a combination analysis.
        /// </summary>
        public static bool CanExecuteMergeSelectedDataSets(WorklistView wv)
        {
            // Merging needs at least two entries. The combined segment count must fit in one data
            // segment list; for example, 3 entries with 2 segments each need a maximum of at least
            // 6.
            if (wv.Model.Worklist.SelectedEntryCount <= 1)
                return false;//There is no need to combine since there is only one

            int combinedSegments = 0;
            foreach (WorklistEntry we in wv.Model.Worklist.SelectedEntries)
            {
                combinedSegments += we.DataSet.Segments.Count;
            }

            return (combinedSegments <= DataSegmentList.MaximumCount && 
                WorklistUtilities.FindSelectionType(wv.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly);
        }

        public static void ExecuteMergeSelectedDataSets(WorklistView wv)
        {
            MouseUtilities.BeginLongOperation();
            MergeSelectedDataSetsAction.Execute(wv.Model);
            wv.FocusFirstSelected();
        }

        //----------------------------------------------------------------

        /// <summary>
        /// Use this command to edit the selected protocol's DataSet label formula
        /// </summary>
        public static readonly RoutedCommand EditSelectedDataSetLabelFormula = new RoutedCommand("EditSelectedDataSetLabelFormula", typeof(WorklistCommands));

        private static void CanExecuteEditSelectedDataSetLabelFormula(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteEditSelectedDataSetLabelFormula(GetView(sender), e.Parameter);
            e.Handled = true;
        }

        private static void ExecuteEditSelectedDataSetLabelFormula(object sender, ExecutedRoutedEventArgs e)
        {
            var view = GetView(sender);
            // Checked again at execute time, because a command can be invoked directly without a
            // CanExecute query first. When the check fails the event stays unhandled.
            if (CanExecuteEditSelectedDataSetLabelFormula(view, e.Parameter))
            {
                view.EditSelectedDataSetLabelFormula();
                e.Handled = true;
            }
        }

        private static bool CanExecuteEditSelectedDataSetLabelFormula(WorklistView view, object parameter)
        {
            return (parameter is WorklistUnit) && ((WorklistUnit)parameter == WorklistUnit.DataSet) && view.CanEditSelectedDataSetLabelFormula;
        }

        /// <summary>Command to set worklist entry scale mode</summary>
        public static readonly RoutedCommand SetScaleMode = new RoutedCommand("SetScaleMode", typeof(WorklistCommands));
    	
		//################################################################
		
        private static readonly List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>
            {
                new CommandBinding(ClearSelectedComponent, ExecuteClearSelectedComponent, CanExecuteClearSelectedComponent),
                new CommandBinding(ClearWorklist, ExecuteClearWorklist, CanExecuteClearWorklist),
                new CommandBinding(PasteAppend, ExecutePasteAppend, CanExecutePasteAppend),
                new CommandBinding(PasteReplaceSelected, ExecutePasteReplaceSelected, CanExecutePasteReplaceSelected),
                new CommandBinding(SaveCompensationFromSelectedChild, ExecuteSaveCompensationFromSelectedChild, CanExecuteSaveCompensationFromSelectedChild),
                new CommandBinding(CommonCommands.ImportCompensation, ExecuteImportCompensation, CanExecuteImportCompensation),
                new CommandBinding(ApplicationCommands.Delete, ExecuteDelete, CanExecuteDelete),
                new CommandBinding(ApplicationCommands.SelectAll, ExecuteSelectAll, CanExecuteSelectAll),
                new CommandBinding(ApplicationCommands.Cut, ExecuteCut, CanExecuteCut),
                new CommandBinding(ApplicationCommands.Copy, ExecuteCopy, CanExecuteCopy),
                new CommandBinding(ApplicationCommands.Paste, ExecutePasteAppend, CanExecutePasteAppend),
                new CommandBinding(EditSelectedDataSetLabelFormula, ExecuteEditSelectedDataSetLabelFormula, CanExecuteEditSelectedDataSetLabelFormula),
                new CommandBinding(SetScaleMode, ExecuteSetScaleMode, CanExecuteSetScaleMode)
            };

        /// <summary>
        /// Ctrl+V is bound with the Analysis unit, because the paste handlers do nothing without a
        /// WorklistUnit parameter.
        /// </summary>
        private static readonly List<InputBinding> _LocalInputBindings = new List<InputBinding>
                                                                    {
                                                                        new InputBinding(ApplicationCommands.Delete, new KeyGesture(Key.Delete)),
                                                                        new InputBinding(ApplicationCommands.SelectAll, new KeyGesture(Key.A, ModifierKeys.Control)),
                                                                        new InputBinding(ApplicationCommands.Cut, new KeyGesture(Key.X, ModifierKeys.Control)),
                                                                        new InputBinding(ApplicationCommands.Copy, new KeyGesture(Key.C, ModifierKeys.Control)),
                                                                        new InputBinding(ApplicationCommands.Paste, new KeyGesture(Key.V, ModifierKeys.Control)) {CommandParameter = WorklistUnit.Analysis}
                                                                    };



        private static WorklistView GetView(object sender)
        {
            // Every handler must be attached to a WorklistView. Any other sender throws.
            var view = sender as WorklistView ;
            if (view == null)
            {
                throw new ArgumentException("Invalid parameter");
            }
            return view;
        }

        private static bool HasSelectedItems(AnalysisModel model)
        {
            return model.Worklist.SelectedEntryCount > 0;
        }

        private static bool IsWorklistFull(AnalysisModel model)
        {
            // Full means the singleton maximum is reached exactly. Open, New and PasteAppend are
            // disabled at that count.
            return model.Worklist.Count == Model.Worklist.GetMaximumCount(0);
        }

        /// <summary>
        /// True only for a single selected composite or compensation whose presenter child index is
        /// not -1 and lies below its child count. Callers index Children with that value after this
        /// check, so the bounds test must stay.
        /// </summary>
        private static bool IsContainersChildSelected(WorklistView wv)
        {
            return wv.Model.Worklist.SelectedEntryCount == 1
                   && wv.Presenter.CompositeChildIndex != -1
                   && wv.Presenter.CompositeChildIndex < wv.Model.Worklist[wv.Model.Worklist.SelectedEntryIndex].Children.Count
                   && (wv.Model.Worklist[wv.Model.Worklist.SelectedEntryIndex].IsComposite() || wv.Model.Worklist[wv.Model.Worklist.SelectedEntryIndex].IsCompensation());
        }

        /// <summary>
        /// Check if the entry's protocol has compensated detectors
        /// </summary>
        /// <param name="we">The worklist entry</param>
        /// <returns>True if at least one detector is compensated</returns>
        private static bool HasCompensatedDetectors(WorklistEntry we)
        {
            // The entry must have a protocol with compensation data. Count() walks the whole
            // sequence.
            return we.Protocol.Compensation.CompensatedDetectorNames.Count() > 0;
        }
    	#endregion
	
        ////////////////////

        internal static void CanExecuteSetScaleMode(object sender, CanExecuteRoutedEventArgs e)
        {
            // Besides enabling the command, this updates the ScaleMode menu's check marks. Item 0
            // is Win, item 1 is Legacy and item 2 is AstriosYO.
            if (e.Parameter is ScaleModeType)
            {
                var wv = GetView(sender);
                var target = (ScaleModeType)e.Parameter;
                // With no selection the command is disabled, and the menu checks keep their old
                // state.
                if (wv.Model.Worklist.SelectedEntryCount == 0)
                {
                    e.CanExecute = false;
                }
                else if (wv.Model.Worklist.SelectedEntryCount > 1)//selected multiple entries
                {
                    bool isAllModeSame = true;
                    // This starting value is only a placeholder; the first loop pass always
                    // overwrites it.
                    ScaleModeType currentMode = ScaleModeType.Legacy;
                    for (int i = 0; i < wv.Model.Worklist.SelectedEntryCount; i++)
                    {
                        if (i == 0)
                        {
                            currentMode = wv.Model.Worklist.SelectedEntries.ElementAt(i).Protocol.CurrentMode;
                            continue;
                        }
                        if (currentMode != wv.Model.Worklist.SelectedEntries.ElementAt(i).Protocol.CurrentMode)
                        {
                            isAllModeSame = false;
                            break;
                        }
                    }

                    var scaleModeMenu = wv.FindName("ScaleMode") as MenuItem;

                    if (isAllModeSame)
                    {
                        //Update current mode
                        var subItem = scaleModeMenu.Items[0] as MenuItem;
                        // For a multi-selection that shares one mode, any non-Legacy mode checks
                        // item 0. Here CanExecute is never set, so it keeps the event's default.
                        subItem.IsChecked = currentMode == ScaleModeType.Legacy ? false : true;
                        subItem = scaleModeMenu.Items[1] as MenuItem;
                        subItem.IsChecked = currentMode == ScaleModeType.Legacy ? true : false;
                    }
                    else
                    {
                        //selected entries have different scale modes - uncheck both
                        var subItem = scaleModeMenu.Items[0] as MenuItem;
                        subItem.IsChecked = false;
                        subItem = scaleModeMenu.Items[1] as MenuItem;
                        subItem.IsChecked = false;
                    }
                }
                else
                {
                    var selectedItem = wv.Model.Worklist.SelectedEntries.First();

                    var scaleModeMenu = wv.FindName("ScaleMode") as MenuItem;

                    var subItem = scaleModeMenu.Items[0] as MenuItem;
                    subItem.IsChecked = selectedItem.Protocol.CurrentMode == ScaleModeType.FullRange ? true : false;
                    subItem = scaleModeMenu.Items[1] as MenuItem;
                    subItem.IsChecked = selectedItem.Protocol.CurrentMode == ScaleModeType.Legacy ? true : false;

                    subItem = scaleModeMenu.Items[2] as MenuItem;
                    // The AstriosYO item is shown only for a non-compensation MoFlo CYT protocol.
                    // For a composite protocol, every child must be MoFlo as well.
                    if (CytKeyWords.IsMoFloCyt(selectedItem.Protocol.CYT) && selectedItem.ContainerType != ContainerType.Compensation)
                    {
                        if (selectedItem.Protocol.IsCompositeProtocol)
                        {
                            bool isMoFloX = CheckAllChildProtocolIsAstrios(selectedItem.Protocol);
                            if (isMoFloX)
                            {
                                subItem.Visibility = Visibility.Visible;
                                subItem.IsChecked = selectedItem.Protocol.CurrentMode == ScaleModeType.Astrios ? true : false;
                            }
                            else
                            {
                                subItem.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            subItem.Visibility = Visibility.Visible;
                            subItem.IsChecked = selectedItem.Protocol.CurrentMode == ScaleModeType.Astrios ? true : false;
                        }
                    }
                    else
                    {
                        subItem.Visibility = Visibility.Collapsed;
                    }
                    // Only a single selection sets CanExecute true, and only for the three listed
                    // modes.
                    e.CanExecute = ((target == ScaleModeType.Legacy || target == ScaleModeType.FullRange || target == ScaleModeType.Astrios) ? true : false);
                }
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Check all selected worklist's child entry scale mode 
        /// return if they are Astrios
        /// The function is to check Scale Yo mode for mofloX
        /// </summary>
        private static bool CheckAllChildProtocolIsAstrios(Model.Protocol protocol)
        {
            // A protocol with no owner is treated as not all-Astrios, which hides the YO item.
            if (protocol == null || protocol.Owner == null)
            {
                return false;
            }
            foreach (var item in protocol.Owner.Children)
            {
                var isAstrios = CytKeyWords.IsMoFloCyt(item.Protocol.CYT);
                if (!isAstrios)
                {
                    return false;
                }
            }
            return true;
        }

        internal static void ExecuteSetScaleMode(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is ScaleModeType)) return;
            var wv = GetView(sender);
            var target = (ScaleModeType)e.Parameter;
            // Update scale window radio button checked status
            if(target == ScaleModeType.Legacy)
            {
                var item = wv.FindName("ScaleLegacyMode") as MenuItem;
                item.IsChecked = false;
            }
            else
            {
                var item = wv.FindName("ScaleFullMode") as MenuItem;
                item.IsChecked = false;
            }            
            // The mode is applied through the model's Execute rather than by setting the protocol
            // directly.
            wv.Model.Execute(new SetProtocolModeAction((ScaleModeType)e.Parameter));
            e.Handled = true;
        }
    }
}
