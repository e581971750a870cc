/*
 * Wraps the worklist's file dialogs so that open and save requests reach the model. The static
 * methods show open or directory dialogs with fixed file-type filters. They return the chosen
 * paths, or null when the user cancels. The instance methods first check the worklist state, then
 * take a path (from the dialog or from the entries' shared file name), pick a storage mode and
 * pass a SaveAction to the model's Execute. Every SaveAction built here is given the same
 * MruManager from the constructor. The QC save methods set the QC lock status and write the audit
 * trail only after a path is settled and before the save runs.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Worklist.QCReport;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SELRODEX.Kaluza.UI.Worklist
{
    public class FileInteraction
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so it is non-null for the object's
        /// lifetime and every SaveAction below gets this same instance.
        /// </summary>
        private MruManager _MruManager;

        /// <summary>
        /// Rejects null up front so that later saves never hand a null MRU manager to SaveAction.
        /// </summary>
        public FileInteraction(MruManager mruManager)
        {
            if (mruManager == null)
            {
                throw new ArgumentNullException("mruManager");
            }

            _MruManager = mruManager;
        }

        public MruManager MruManager
        {
            get
            {
                return _MruManager;
            }
        }

        /// <summary>
        /// Stored in the application's settings rather than per instance, so all callers share one
        /// value. Only the private SelectFilesToOpen overload reads or writes it; the other open
        /// dialogs pass a fixed index of 2 and leave it unchanged.
        /// </summary>
        public static int LastUsedOpenFileFilterIndex
        {
            get
            {
                return Properties.Settings.Default.OpenFileFilterIndex;
            }
            set
            {
                Properties.Settings.Default.OpenFileFilterIndex = value;
            }
        }

        /// <summary>
        /// Single-selection dialog limited to Protocol and QCP files, starting in the last used
        /// open directory with filter index 2. It returns the dialog's path array as is, or null on
        /// cancel, so callers must check for null before indexing.
        /// </summary>
        public static string[] SelectFileToOpenAsProtocolTemplate()
        {
            var result = FileDialogUtilities.ShowOpenDialog(Properties.QCReportResources.QCReport_OpenProtocol,
                                                            2,
                                                            false,
                                                            false,
                                                            FileDialogUtilities.LastUsedOpenDirectory,
                                                            Properties.Resources.Common_ProtocolFiles,
                                                            new List<FileType>() {
                                                                FileType.Protocol,
                                                                FileType.QCP});
            if (!result.OK)
            {
                return null;
            }

            return result.Paths;
        }

        /// <summary>
        /// Single selection over LMD, Protocol, Composite and Analysis files. The call goes through
        /// the shared overload, so the chosen filter index is remembered.
        /// </summary>
        public static string[] SelectFilesToOpenAsAnalysisTemplate()
        {
            return SelectFilesToOpen(Properties.BatchResources.Batch_OpenTemplate,
                                     false,
                                     new List<FileType>() { FileType.LMD, FileType.Protocol, FileType.Composite, FileType.Analysis });
        }

        /// <summary>
        /// Multiple selection is allowed here because batch processing takes any number of FCS, LMD
        /// or Analysis files.
        /// </summary>
        public static string[] SelectFilesToOpenForBatchProcessing()
        {
            return SelectFilesToOpen(Properties.BatchResources.Batch_OpenFilesToProcess, true, new List<FileType>() { FileType.FCS, FileType.LMD, FileType.Analysis });
        }

        /// <summary>
        /// The allowed types come from the current application state rather than a fixed list, so
        /// this dialog's filters follow that state's standard open types.
        /// </summary>
        public static string[] SelectFilesToOpen()
        {
            return SelectFilesToOpen(Properties.Resources.Common_Open, true, ApplicationState.CurrentState.StandardOpenTypes);
        }

        /// <summary>
        /// The dialog opens on the last used filter index. It writes the user's chosen index back
        /// only after a confirmed selection, so cancelling keeps the previous index. Returns null
        /// on cancel.
        /// </summary>
        private static string[] SelectFilesToOpen(string dialogTitle, bool allowMultipleSelect, IEnumerable<FileType> types)
        {
            var result = FileDialogUtilities.ShowOpenDialog(dialogTitle,
                                                            LastUsedOpenFileFilterIndex,
                                                            allowMultipleSelect,
                                                            true,
                                                            FileDialogUtilities.LastUsedOpenDirectory,
                                                            Properties.Resources.Common_FlowFiles,
                                                            types);

            if (!result.OK)
            {
                return null;
            }

            // Remembering the filter here means the next call to any of the three public
            // SelectFilesToOpen variants starts on the same file type.
            LastUsedOpenFileFilterIndex = result.FilterIndex;
            return result.Paths;
        }

        /// <summary>
        /// Offers a wide range of source types (analysis, compensation, protocol, NaviosPRO, LMD,
        /// FCS, TXT) in a single-select dialog and returns one path string instead of an array.
        /// </summary>
        public static string SelectCompensationFileToOpen()
        {
            var result = FileDialogUtilities.ShowOpenDialog(Properties.Resources.Worklist_DialogTitle_ImportCompensation,
                                                            2,
                                                            false,
                                                            false,
                                                            FileDialogUtilities.LastUsedOpenDirectory,
                                                            Properties.Resources.Common_FlowFiles,
                                                            new List<FileType>() { FileType.Analysis, FileType.Compensation, FileType.Protocol, FileType.NaviosPRO, FileType.LMD, Core.FileType.FCS, Core.FileType.TXT });

            if (!result.OK)
            {
                return null;
            }

            // A confirmed result is taken to hold at least one path; only the first is returned.
            return result.Paths[0];
        }

        public static string[] SelectQCRFileToOpen()
        {
            // The QCR open dialog passes null for the filter description and uses fixed filter
            // index 2, so it neither reads nor updates the remembered filter index.
            var result = FileDialogUtilities.ShowOpenDialog(Properties.Resources.Sheet_OpenQCFiles, 2, false, false, FileDialogUtilities.LastUsedOpenDirectory, null, new List<FileType>() { FileType.QCR });

            if (!result.OK)
            {
                return null;
            }

            return result.Paths;
        }

        /// <summary>
        /// The directory dialog starts in the last used save directory. On confirmation that
        /// directory becomes the new last save directory and is wrapped in a LockFile. Cancelling
        /// returns null and leaves the stored directory unchanged.
        /// </summary>
        public static LockFile SelectBatchingOutputDirectory(string description)
        {
            var result = FileDialogUtilities.ShowDirectoryDialog(description, FileDialogUtilities.LastUsedSaveDirectory);

            if (!result.OK)
            {
                return null;
            }
            FileDialogUtilities.LastUsedSaveDirectory = result.Paths[0];
            return new LockFile(result.Paths[0]);
        }

        /// <summary>
        /// Both arguments must be non-null, otherwise ArgumentNullException is thrown before any
        /// dialog appears. The save dialog offers Compensation, TXT and NaviosPRO. The chosen
        /// filter decides the storage mode, and the entry is saved as an Analysis unit without
        /// clearing the modified flag.
        /// </summary>
        public void SaveAsCompensation(AnalysisModel model, WorklistEntry we)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (we == null)
            {
                throw new ArgumentNullException("we");
            }

            var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveCompensation,
                                                            string.Empty,
                                                            new List<FileType>() {
                                                                FileType.Compensation,
                                                                FileType.TXT,
                                                                FileType.NaviosPRO},
                                                            "");

            if (!result.OK)
            {
                return;
            }

            // Compensation is the fallback: the Compensation filter and any filter type not
            // matched below keep this mode. NaviosPRO maps to NaviosPRO and TXT maps to CSV.
            StorageMode mode = StorageMode.Compensation;

            if (result.FilterType == FileType.NaviosPRO)
            {
                mode = StorageMode.NaviosPRO;
            }
            else if (result.FilterType == FileType.TXT)
            {
                mode = StorageMode.CSV;
            }

            model.Execute(new SaveAction(new WorklistModelSelection(we), WorklistUnit.Analysis, result.Paths[0], mode, MruManager, false));
        }

        /// <summary>
        /// Throws unless exactly one entry is selected and that entry is a protocol. The checks run
        /// before the dialog, so an invalid state never shows it. The protocol's name is the
        /// suggested file name. Returns false on cancel and true once the Template-mode save has
        /// been executed.
        /// </summary>
        public bool SaveAsProtocol(AnalysisModel model, bool clearModified)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.SelectedEntryCount != 1)
            {
                throw new InvalidOperationException("SaveAsProtocol is only valid for a selected entry count of 1");
            }

            var we = model.Worklist[model.Worklist.SelectedEntryIndex];

            if (!we.IsProtocol())
            {
                throw new InvalidOperationException("SaveAsProtocol is only valid for Protocol worklist entries.");
            }

            var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveProtocol,
                                                            we.Protocol.Name,
                                                            new List<FileType>() { FileType.Protocol },
                                                            "");

            if (!result.OK)
            {
                return false;
            }

            model.Execute(new SaveAction(new WorklistModelSelection(we), WorklistUnit.Protocol, result.Paths[0], StorageMode.Template, MruManager, clearModified));
            return true;
        }

        /// <summary>
        /// Accepts a single selected entry that is either composite or compensation. Both are
        /// offered only the Composite file type and saved in Template mode; the worklist unit still
        /// follows the entry kind.
        /// </summary>
        public bool SaveAsComposite(AnalysisModel model, bool clearModified)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.SelectedEntryCount != 1)
            {
                throw new InvalidOperationException("SaveAsComposite is only valid for a selected entry count of 1");
            }

            var we = model.Worklist[model.Worklist.SelectedEntryIndex];

            if (!we.IsComposite() && !we.IsCompensation())
            {
                throw new InvalidOperationException("SaveAsComposite is only valid for Composite or Compensation worklist entries.");
            }

            var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveComposite,
                                                            we.Protocol.Name,
                                                            new List<FileType>() { FileType.Composite },
                                                            "");

            if (!result.OK)
            {
                return false;
            }

            // A compensation entry is saved as a Compensation unit and any other accepted entry as
            // a Composite unit. The file path, mode and clearModified flag are the same in both
            // cases.
            model.Execute(new SaveAction(new WorklistModelSelection(we), we.IsCompensation() ? WorklistUnit.Compensation : WorklistUnit.Composite, result.Paths[0], StorageMode.Template, MruManager, clearModified));
            return true;
        }

        /// <summary>
        /// Saves the whole worklist as a QCR file in XML mode and clears the modified flag. An
        /// empty worklist throws. The existing file name is reused only when every entry shares it;
        /// otherwise the user is asked for a path.
        /// </summary>
        public bool SaveQCR(AnalysisModel model, QCReportEntryWrapperCollection qcInputList)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.Count == 0)
            {
                throw new InvalidOperationException("Save is only valid for a non empty worklist.");
            }

            // The first entry's file name is the candidate. If it is null or empty, the loop is
            // skipped and the dialog below is shown.
            string path = model.Worklist[0].FileName;

            if (!string.IsNullOrEmpty(path))
            {
                // Any entry whose name differs, ignoring case, clears the candidate. For example,
                // "a.qcr" and "A.QCR" keep the path, while "a.qcr" and "b.qcr" force the dialog.
                for (int i = 1; i < model.Worklist.Count; i++)
                {
                    if (string.Compare(path, model.Worklist[i].FileName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        path = string.Empty;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                var result = FileDialogUtilities.ShowSaveDialog(Properties.QCReportResources.QCReport_SaveQCR,
                                                                string.Empty,
                                                                new List<FileType>() { FileType.QCR },
                                                                "");

                if (!result.OK)
                {
                    return false;
                }
                path = result.Paths[0];
            }

            // These run only after a path is known, so cancelling the dialog returns false without
            // touching the lock status. They also run before SaveAction, so the save comes after
            // the lock status has been set.
            SetQCLockSatusAction.Execute(model, qcInputList);
            SetQCLockSatusAction.OutputAuditTrailForDataSet();

            // Save the file
            model.Execute(new SaveAction(new WorklistModelSelection(model.Worklist), WorklistUnit.Analysis, path, StorageMode.XML, MruManager, true));
            return true;
        }

        /// <summary>
        /// Needs exactly one selected composite entry, otherwise InvalidOperationException. It
        /// always asks for a QCR path, suggesting the protocol's name. Then it sets the QC lock
        /// status and writes the audit trail, and saves only that entry in XML mode, passing the
        /// caller's clearModified flag.
        /// </summary>
        public bool SaveAsQCFile(AnalysisModel model, bool clearModified, QCReportEntryWrapperCollection qcInputList)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.SelectedEntryCount != 1)
            {
                throw new InvalidOperationException("SaveAsQCFile is only valid for a selected entry count of 1");
            }

            var we = model.Worklist[model.Worklist.SelectedEntryIndex];

            if (!we.IsComposite())
            {
                throw new InvalidOperationException("SaveAsQCFile is only valid for Composite worklist entries.");
            }

            var result = FileDialogUtilities.ShowSaveDialog(Properties.QCReportResources.QCReport_SaveTemplate,
                                                            we.Protocol.Name,
                                                            new List<FileType>() { FileType.QCR },
                                                            "");

            if (!result.OK)
            {
                return false;
            }

            SetQCLockSatusAction.Execute(model, qcInputList);
            SetQCLockSatusAction.OutputAuditTrailForDataSet();

            // Save the file
            model.Execute(new SaveAction(new WorklistModelSelection(we), WorklistUnit.Analysis, result.Paths[0], StorageMode.XML, MruManager, clearModified));
            return true;
        }

        /// <summary>
        /// Works on the child entries of a single top-level entry. The worklist must hold exactly
        /// one entry with exactly one selected child, and that child is saved as a QCP file in
        /// QCProtocol mode. No check is made on the child's kind.
        /// </summary>
        public bool SaveAsQCProtocolFile(AnalysisModel model, bool clearModified)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.Count != 1)
            {
                throw new InvalidOperationException("SaveAsQCProtocol File is only valid for a worklist count of 1");
            }

            if (model.Worklist[0].Children.SelectedEntryCount != 1)
            {
                throw new InvalidOperationException("SaveAsQCProtocol File is only valid for a selected entry count of 1");
            }

            // The earlier count check guarantees this list has exactly one element, so index 0 is
            // in range.
            var we = model.Worklist[0].Children.SelectedEntries.ToList()[0];

            var result = FileDialogUtilities.ShowSaveDialog(Properties.QCReportResources.QCReport_SaveQCProtocol,
                                                            we.Protocol.Name,
                                                            new List<FileType>() { FileType.QCP },
                                                            "");

            if (!result.OK)
            {
                return false;
            }
            model.Execute(new SaveAction(new WorklistModelSelection(we), WorklistUnit.Protocol, result.Paths[0], StorageMode.QCProtocol, MruManager, clearModified));
            return true;
        }

        /// <summary>
        /// Needs exactly one selected entry. It builds a suggested file name, asks for an Analysis
        /// path and saves the selected entries (here just one) in XML mode, clearing the modified
        /// flag. Cancelling simply returns.
        /// </summary>
        public void SaveAsAnalysis(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.SelectedEntryCount != 1)
            {
                throw new InvalidOperationException("SaveAsAnalysis is only valid for a selected entry count of 1");
            }

            var we = model.Worklist[model.Worklist.SelectedEntryIndex];

            string fileName;

            // Both names must be non-empty to use the combined form. The text itself uses the data
            // set's file-safe identifier rather than its Name. For example, identifier "Run7" with
            // protocol "Panel" gives "Run7-Panel", while an empty data set name gives just
            // "Panel".
            if (!string.IsNullOrEmpty(we.DataSet.Name) && !string.IsNullOrEmpty(we.Protocol.Name))
            {
                fileName = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}-{1}", we.DataSet.GetFileSafeDataSetIdentifier(), we.Protocol.Name);
            }
            else
            {
                fileName = we.Protocol.Name;
            }

            var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveAnalysis,
                                                            fileName,
                                                            new List<FileType>() { FileType.Analysis },
                                                            "");
            if (!result.OK)
            {
                return;
            }

            model.Execute(new SaveAction(new WorklistModelSelection(model.Worklist.SelectedEntries), WorklistUnit.Analysis, result.Paths[0], StorageMode.XML, MruManager, true));
        }

        /// <summary>
        /// Throws only when nothing is selected. Otherwise every selected entry is written to one
        /// AnalysisList file in XML mode, and the modified flag is cleared.
        /// </summary>
        public void SaveAsAnalysisList(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.SelectedEntryCount == 0)
            {
                throw new InvalidOperationException("SaveAsAnalysisList is only valid for a selected entry count greater than 1.");
            }



            var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveAnalysisList,
                                                            string.Empty,
                                                            new List<FileType>() { FileType.AnalysisList },
                                                            "");

            if (!result.OK)
            {
                return;
            }

            model.Execute(new SaveAction(new WorklistModelSelection(model.Worklist.SelectedEntries), WorklistUnit.Analysis, result.Paths[0], StorageMode.XML, MruManager, true));
        }

        /// <summary>
        /// Saves every worklist entry regardless of selection. Unlike Save, it always shows the
        /// dialog. Returns false on cancel and true after the save has been executed.
        /// </summary>
        public bool SaveAsEntireAnalysisList(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveAnalysisList,
                                                            string.Empty,
                                                            new List<FileType>() { FileType.AnalysisList },
                                                            "");

            if (!result.OK)
            {
                return false;
            }

            model.Execute(new SaveAction(new WorklistModelSelection(model.Worklist), WorklistUnit.Analysis, result.Paths[0], StorageMode.XML, MruManager, true));

            return true;
        }

        // Save output for a batch job, does not clear the modified flag.
        public void SaveBatchProcessOutput(AnalysisModel model, string path)
        {
            // No dialog is shown, so the caller must supply the target. A null or empty path
            // throws ArgumentNullException, and the whole worklist is saved in XML mode.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            model.Execute(new SaveAction(new WorklistModelSelection(model.Worklist), WorklistUnit.Analysis, path, StorageMode.XML, MruManager, false));
        }

        /// <summary>
        /// Same path rule as SaveQCR: reuse the file name shared by all entries,
        /// case-insensitively, or ask for an AnalysisList path. No QC lock or audit step runs. An
        /// empty worklist throws. Returns false only when the dialog is cancelled.
        /// </summary>
        public bool Save(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (model.Worklist.Count == 0)
            {
                throw new InvalidOperationException("Save is only valid for a non empty worklist.");
            }

            string path = model.Worklist[0].FileName;

            if (!string.IsNullOrEmpty(path))
            {
                for (int i = 1; i < model.Worklist.Count; i++)
                {
                    if (string.Compare(path, model.Worklist[i].FileName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        path = string.Empty;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                var result = FileDialogUtilities.ShowSaveDialog(Properties.Resources.Worklist_DialogTitle_SaveAnalysisList,
                                                string.Empty,
                                                new List<FileType>() { FileType.AnalysisList },
                                                "");

                if (!result.OK)
                {
                    return false;
                }
                path = result.Paths[0];
            }
            // The save covers the whole worklist and clears the modified flag, whether the path
            // was reused or newly chosen.
            model.Execute(new SaveAction(new WorklistModelSelection(model.Worklist), WorklistUnit.Analysis, path, StorageMode.XML, MruManager, true));
            return true;
        }
    }
}
