using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Wraps up either the dragged Kaluza items, or dragged external file data from windows explorer
    /// </summary>
    public class WorklistDragData : IDisposable
    {
        /// <summary>
        /// The attached property is registered with DependencyObject as owner, so the drag data can
        /// be attached to any element.
        /// </summary>
        public static readonly DependencyProperty DraggedDataProperty =
            DependencyProperty.RegisterAttached("DraggedData", typeof(WorklistDragData), typeof(DependencyObject), new PropertyMetadata(null));

        /// <summary>
        /// The anlysis of the dragged data.
        /// </summary>
        private Analysis Analysis;

        /// <summary>
        /// Returns the worklist from the drag data
        /// </summary>
        public Model.Worklist Worklist
        {
            // Dragged analysis entries take precedence over file contents; with neither present
            // the worklist is null.
            get
            {
                if (Analysis != null)
                    return Analysis.Worklist;
                else if (FileContents != null)
                    return FileContents.Worklist;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the index for each entry in the worklist.
        /// </summary>
        /// <value>The index for each entry in the worklist.</value>
        public IList<int> IndexesInWorklist { get; private set; }

        /// <summary>
        /// Set only for drags from the file browser; null for drags of worklist entries.
        /// </summary>
        public FileContents FileContents { get; private set; }

        /// <summary>
        /// Is this drag data being sourced from windows explorer outside of Kaluza
        /// </summary>
        public bool IsFromWindowsExplorer { get { return FileContents != null; } }

        /// <summary>
        /// Does every entry dragged have a protocol?
        /// </summary>
        public bool AllEntriesHaveProtocol { get; private set; }

        /// <summary>
        /// Does every entry dragged have plot data?
        /// </summary>
        public bool AllEntriesHaveDataSets { get; private set; }

        /// <summary>
        /// Initialisation constructor for kaluza drags.
        /// </summary>
        /// <param name="model">The analysis model containing the dragged entries.</param>
        /// <param name="entries">The dragged entries.</param>
        /// <param name="indexesInWorklist">The indexes in worklist of the entries.</param>
        public WorklistDragData(AnalysisModel model, IList<WorklistEntry> entries, IList<int> indexesInWorklist)
        {
            // The model is not checked here; a null model is passed on unchanged.
            if (entries == null)
                throw new ArgumentNullException("entries");
            if (indexesInWorklist == null)
                throw new ArgumentNullException("indexesInWorklist");

            // The built contents are disposed once the analysis has been extracted from them, so
            // only the analysis is kept.
            using (var contents = WorklistDataObjectContents.Build(model, entries, null))
                Analysis = WorklistDataObjectContents.GetAnalysis(model, contents);

            IndexesInWorklist = indexesInWorklist;

            ResolveContentTypes();
        }

        /// <summary>
        /// Initialisation constructor for file system drags.
        /// </summary>
        /// <param name="fileContents">The file contents.</param>
        public WorklistDragData(FileContents fileContents)
        {
            if (fileContents == null)
                throw new ArgumentNullException("fileContents");

            FileContents = fileContents;

            ResolveContentTypes();
        }

        /// <summary>
        /// Both flags start true and are cleared by any entry of the other content type; entries of
        /// type None count for both, and an empty worklist leaves both true.
        /// </summary>
        private void ResolveContentTypes()
        {
            AllEntriesHaveProtocol = AllEntriesHaveDataSets = true;

            // Worklist must not be null here; both constructors ensure an analysis or file
            // contents exists first.
            foreach (var entry in Worklist)
            {
                AllEntriesHaveProtocol =
                    (entry.ContentType == ContentType.Protocol || entry.ContentType == ContentType.None) &&
                    AllEntriesHaveProtocol;
                AllEntriesHaveDataSets =
                    (entry.ContentType == ContentType.Result || entry.ContentType == ContentType.None) &&
                    AllEntriesHaveDataSets;
            }
        }

        /// <summary>
        /// Loading applies only to file drags; a drag of worklist entries has nothing further to
        /// load.
        /// </summary>
        public void ExecuteLoad()
        {
            if (FileContents != null)
                FileContents.ExecuteLoad();
        }

        #region Static Methods

        public static IList<int> GetIndexesInWorklist(IDragDropManagerEventInfo info)
        {
            // GetDragData returns null when the tag is not WorklistDragData, so these accessors
            // then throw a NullReferenceException.
            return GetDragData(info).IndexesInWorklist;
        }

        public static Model.Worklist GetWorklist(IDragDropManagerEventInfo info)
        {
            return GetDragData(info).Worklist;
        }

        public static bool GetAllEntriesHaveDataSets(IDragDropManagerEventInfo info)
        {
            return GetDragData(info).AllEntriesHaveDataSets;
        }

        public static bool GetAllEntriesHaveProtocol(IDragDropManagerEventInfo info)
        {
            return GetDragData(info).AllEntriesHaveProtocol;
        }

        public static bool GetIsFromWindowsExplorer(IDragDropManagerEventInfo info)
        {
            return GetDragData(info).IsFromWindowsExplorer;
        }

        public static int GetTotalNumberFilesDragged(IDragDropManagerEventInfo info)
        {
            var dragData = GetDragData(info);
            if (dragData.FileContents == null)
                return 0;
            // Counts both files read successfully and files that failed, e.g. 4 loaded and 1 error
            // gives 5.
            return dragData.FileContents.FileNames.Count + dragData.FileContents.ErrorFileNames.Count();
        }

        private static WorklistDragData GetDragData(IDragDropManagerEventInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            return info.Tag as WorklistDragData;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Destructor
        /// </summary>
        ~WorklistDragData()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Owned objects are released only from Dispose; the finalizer path does not touch other
        /// managed objects, which may already be finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (FileContents != null)
                {
                    FileContents.Dispose();
                    // Clearing the references makes a second Dispose call do nothing.
                    FileContents = null;
                }
                if (Analysis != null)
                {
                    Analysis.Dispose();
                    Analysis = null;
                }
            }
        }

        #endregion

        #region DraggedData

        public static WorklistDragData GetDraggedData(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(DraggedDataProperty) as WorklistDragData;
        }

        public static void SetDraggedData(DependencyObject dependencyObject, WorklistDragData value)
        {
            dependencyObject.SetValue(DraggedDataProperty, value);
        }

        #endregion
    }
}
