using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SELRODEX.Kaluza.Core;
using res = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Helper functions for various dialogs.
    /// </summary>
    public static class FileDialogUtilities
    {
        /// <summary>
        /// Result of the dialog
        /// </summary>
        public class Result
        {
            /// <summary>
            /// True is the result succeeded false the user pressed cancel.
            /// </summary>
            public bool OK { get; private set; }

            /// <summary>
            /// The paths selected.
            /// </summary>
            public string[] Paths { get; private set; }

            /// <summary>
            /// The filter index selected.
            /// </summary>
            public int FilterIndex { get; private set; }

            /// <summary>
            /// The filter type that was used.  Null if filter is *.* or filter not applicabl;e
            /// </summary>
            public FileType FilterType { get; private set; }

            public Result(bool ok, string[] path, int filterIndex, FileType filterType)
            {
                // OK is true only if the user accepted and at least one path came back. An
                // accepted dialog with no path counts as cancelled.
                OK = ok && (path != null) && (path.Length > 0);
                Paths = path;
                FilterIndex = filterIndex;
                FilterType = filterType;
            }
        }

        /// <summary>
        /// Testing hook for show directory dialog
        /// </summary>
        public static Func<string, Result> TestShowDirectoryDialog = null;

        /// <summary>
        /// Testing hook for show open dialog
        /// </summary>
        public static Func<string, int, bool, IEnumerable<FileType>, Result> TestShowOpenDialog = null;

        /// <summary>
        /// Testing hook for show save dialog
        /// </summary>
        public static Func<string, string, IEnumerable<FileType>, Result> TestShowSaveDialog = null;

        /// <summary>
        /// True if the fil dialog was opened from a drag drop context.
        /// This value can only be true immediately following ShowOpenDialog, otherwise it is false.
        /// </summary>
        public static bool AllowDragFromDialog { get; private set; }

        /// <summary>
        /// True when a dialog is open
        /// </summary>
        public static bool IsDialogOpen { get; private set; }

        /// <summary>
        /// The last used open directory.
        /// </summary>
        public static string LastUsedOpenDirectory
        {
            // An empty setting falls back to My Documents, so callers never get an empty directory
            // here.
            get
            {
                var lastPath = Properties.Settings.Default.OpenDirectoryPath;
                if (!String.IsNullOrEmpty(lastPath))
                    return lastPath;
                return MyDocumentsPath;
            }
            set
            {
                try
                {
                    // A file path is reduced to its folder, while an existing folder is stored as
                    // given. Null, empty or too-long values are dropped, and the last stored value
                    // stays in place.
                    Properties.Settings.Default.OpenDirectoryPath = Directory.Exists(value) ? value : Path.GetDirectoryName(value);
                }
                catch (ArgumentException)
                {
                    // Invalid argument like null or empty.
                    // Ignore.
                }
                catch (PathTooLongException)
                {
                    // Just a path too long. 
                    // Ignore
                }
            }
        }

        /// <summary>
        /// The last used save dirctory
        /// </summary>
        public static string LastUsedSaveDirectory
        {
            get
            {
                string lastPath = Properties.Settings.Default.SaveDirectoryPath;
                if (!String.IsNullOrEmpty(lastPath))
                    return lastPath;
                return MyDocumentsPath;
            }
            set
            {
                // Stored unchecked. A null or empty value makes the getter fall back to My
                // Documents.
                Properties.Settings.Default.SaveDirectoryPath = value;
            }
        }

        /// <summary>
        /// My-Documents, Aquired from Environment.
        /// if we are on a machine where this is not available, we will bet the farm on this becomeing available in the future.
        /// </summary>
        private static string MyDocumentsPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); } }

        /// <summary>
        /// The output is the WinForms filter syntax "Name (*.a;*.b)|*.a;*.b", joined by "|". The
        /// aggregate entry, if a label is given, goes first and lists each extension only once.
        /// </summary>
        private static string BuildFilesFilter(IEnumerable<FileType> types, string aggregateLabel)
        {
            var allTypes = new List<FileType>(types);
            if (!String.IsNullOrEmpty(aggregateLabel))
                allTypes.Insert(0, new FileType(aggregateLabel,
                    types.SelectMany(t => t.Extensions).Distinct().ToArray()));

            var filters = new List<string>();
            foreach (var t in allTypes)
            {
                // Extensions are expected to include their leading dot, because only "*" is
                // prepended. For example, ".fcs" becomes "*.fcs".
                var extensions = String.Join(";", t.Extensions.Select(ext => "*" + ext).ToArray());
                filters.Add(String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1})|{1}", t.Name, extensions));
            }
            return String.Join("|", filters.ToArray());
        }

        /// <summary>
        /// Show a 'open' directory dialing.
        /// This is vista styles.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="selectedPath">The indtial selected path.</param>
        /// <returns></returns>
        public static Result ShowDirectoryDialog(string description, string selectedPath)
        {
            // When a test hook is set it replaces the real dialog completely. MarkFlags and the
            // remembered folders are not touched in that case.
            if (TestShowDirectoryDialog != null)
                return TestShowDirectoryDialog(description);
            return MarkFlags(() =>
            {
                var dlg = new FolderBrowserDialog()
                            {
                                RootFolder = Environment.SpecialFolder.Desktop,
                                ShowNewFolderButton = true,
                                Description = description,
                                SelectedPath = selectedPath
                            };
                var ok = dlg.ShowDialog() == DialogResult.OK;
                // A folder dialog has no filters, so the index is set to 1 and the file type to
                // null.
                return new Result(ok, new string[] { dlg.SelectedPath }, 1, null);
            });
        }

        /// <summary>
        /// Show an 'open' file dialog.
        /// This is vista styles.
        /// </summary>
        /// <param name="title">The title to use.</param>
        /// <param name="filterIndex">The indial filter index (this is 1 based)</param>
        /// <param name="allowDragFromDialog">True to allow dragging files from the dialog.</param>
        /// <param name="initialDir">The indial open directory</param>
        /// <param name="multipleSelect">True if multiple select is allowed</param>
        /// <param name="aggregateLabel">The label for the aggregate file type.  Null if aggregate should not be allowed.</param>
        /// <param name="types">The file types for the dialog.</param>
        /// <returns></returns>
        public static Result ShowOpenDialog(string title, int filterIndex, bool multipleSelect, bool allowDragFromDialog, string initialDir, string aggregateLabel, IEnumerable<FileType> types)
        {
            if (TestShowOpenDialog != null)
                return TestShowOpenDialog(title, filterIndex, multipleSelect, types);

            // "All files" is always the first filter, at index 1. The aggregate filter, if
            // present, is at 2, and the listed types follow.
            var filter = String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}|*.*|{1}",
                res.Common_AllFiles, FileDialogUtilities.BuildFilesFilter(types, aggregateLabel));
            // Set before the dialog opens. MarkFlags resets it when the dialog closes, so it is
            // true only while the dialog is showing.
            AllowDragFromDialog = allowDragFromDialog;
            return MarkFlags(() =>
            {
                var dlg = new OpenFileDialog()
                            {
                                InitialDirectory = String.IsNullOrEmpty(initialDir) ? LastUsedOpenDirectory : initialDir,
                                FilterIndex = filterIndex,
                                Filter = filter,
                                Title = title,
                                RestoreDirectory = false,
                                Multiselect = multipleSelect
                            };
                var ok = dlg.ShowDialog() == DialogResult.OK;
                if (ok)
                    LastUsedOpenDirectory = dlg.FileName;
                // The offset is 2, or 3 with an aggregate. For example, with an aggregate label
                // and FilterIndex 4, the type returned is types[1]. "All files" and the aggregate
                // give null.
                var realFilterIndex = (dlg.FilterIndex < (2 + (String.IsNullOrEmpty(aggregateLabel) ? 0 : 1)) ? null : types.ElementAt(dlg.FilterIndex - (2 + (String.IsNullOrEmpty(aggregateLabel) ? 0 : 1))));
                return new Result(ok, dlg.FileNames, dlg.FilterIndex, realFilterIndex);
            });
        }

        /// <summary>
        /// Show a save file dialog 
        /// This is vista styles.
        /// </summary>
        /// <param name="title">The title</param>
        /// <param name="fileName">The initial filename</param>
        /// <param name="types">Sequence of file types.</param>
        /// <param name="initialDir">The initial directory</param>
        /// <returns></returns>
        public static Result ShowSaveDialog(string title, string fileName, IEnumerable<FileType> types, string initialDir = "")
        {
            if (TestShowSaveDialog != null)
                return TestShowSaveDialog(title, fileName, types);
            // "All files" is offered only when there is exactly one type. Then it sits at index 1,
            // and the type is preselected at index 2.
            var includeAll = types.Count() == 1;
            var filter = FileDialogUtilities.BuildFilesFilter(types, null);
            if (includeAll)
                filter = String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}|*.*|{1}", res.Common_AllFiles, filter);
            return MarkFlags(() =>
            {
                var sfd = new SaveFileDialog()
                                   {
                                       DefaultExt = types.First().Extensions.First(),
                                       FileName = fileName,
                                       Filter = filter,
                                       FilterIndex = (includeAll ? 2 : 1),
                                       InitialDirectory = String.IsNullOrEmpty(initialDir) ? LastUsedSaveDirectory : initialDir,
                                       OverwritePrompt = true,
                                       RestoreDirectory = true,
                                       SupportMultiDottedExtensions = true,
                                       Title = title
                                   };
                // Building a FileInfo checks the chosen path's length. A too-long path shows a
                // warning and keeps the dialog open instead of returning it.
                sfd.FileOk += (sender, e) =>
                              {
                                  try
                                  {
                                      var info = new System.IO.FileInfo(sfd.FileName);
                                  }
                                  catch (System.IO.PathTooLongException pe)
                                  {
                                      MessageBox.Show(pe.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                                      MessageBoxDefaultButton.Button1);
                                      e.Cancel = true;
                                  }
                              };
                var ok = sfd.ShowDialog() == DialogResult.OK;
                if (ok)
                    LastUsedSaveDirectory = Path.GetDirectoryName(sfd.FileName);
                FileType realFilterIndex = null;
                // With "All files" at index 1 the type stays null. Otherwise the index is shifted
                // back to a position in types.
                if (includeAll && sfd.FilterIndex != 1)
                    realFilterIndex = types.ElementAt(sfd.FilterIndex - 2);
                else if (!includeAll)
                    realFilterIndex = types.ElementAt(sfd.FilterIndex - 1);
                return new Result(ok, new string[] { sfd.FileName }, sfd.FilterIndex, realFilterIndex);
            });
        }

        /// <summary>
        /// Mark the backedge to the plugin that we have an afctive open dialog.
        /// </summary>
        /// <param name="showDialog"></param>
        /// <returns></returns>
        private static Result MarkFlags(Func<Result> showDialog)
        {
            // The finally block clears both flags even if the dialog throws, so IsDialogOpen
            // cannot stay stuck at true.
            IsDialogOpen = true;
            try
            {
                return showDialog();
            }
            finally
            {
                AllowDragFromDialog = false;
                IsDialogOpen = false;
            }
        }
    }
}
