using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Implements the domain model of analyses.
  /// </summary>
  public sealed class AnalysisModel : BaseModel, IEquatable<AnalysisModel>
  {
    /// <summary>
    /// The live analysis; set to null on dispose, which CheckNotDisposed uses as the disposed flag.
    /// </summary>
    Analysis _Analysis;
    FileCache _Cache;
    FileSystemRepository _Repository;
    /// <summary>
    /// In-memory copy used instead of a serialized stream when the model is not undoable.
    /// </summary>
    Analysis _Snapshot;
    bool _Undoable;
    /// <summary>
    /// Static and shared by every model instance; replaced whenever ApplicationType changes.
    /// </summary>
    static IApplicationStrategy _ApplicationStrategy = new AnalysisStrategy();
    static ApplicationType _ApplicationType = ApplicationType.Analysis;
    static double _PauseTime = 0;
    bool _IsQCMode = false;

    /// <summary>
    /// Gets the analysis.
    /// </summary>
    /// 
    /// <remarks>
    /// This property should not be used by the user interface or any components of the model that 
    /// support undoable restoring.
    /// </remarks>
    public Analysis Analysis
    {
      get
      {
        CheckNotDisposed();
        return _Analysis;
      }
    }

    internal static IApplicationStrategy ApplicationStrategy
    {
      get { return _ApplicationStrategy; }
      set { _ApplicationStrategy = value; }
    }

    public static ApplicationType ApplicationType
    {
      get { return _ApplicationType; }
      internal set
      {
        // The strategy is only rebuilt on an actual change, so assigning the current type keeps
        // the existing strategy instance.
        if (_ApplicationType != value)
        {
          _ApplicationType = value;

          switch (value)
          {
            case ApplicationType.Analysis:
              ApplicationStrategy = new AnalysisStrategy();
              break;
            case ApplicationType.GalliosAcquisition:
              ApplicationStrategy = new GalliosAcquisitionStrategy();
              break;
            default:
              // The field has already been overwritten at this point, so an unknown value leaves
              // the type changed while the old strategy stays in place.
              throw new NotSupportedException("Unknown application type.");
          }
        }
      }
    }
    
    public static double PauseTime
    {
      get { return _PauseTime; }
      set{_PauseTime = value;}
    }


    /// <summary>
    /// Gets the repository.
    /// </summary>
    public IRepository Repository
    {
      get { CheckNotDisposed(); return _Repository; }
    }

    /// <summary>
    /// Gets the worklist.
    /// </summary>
    public Worklist Worklist
    {
      get
      {
        CheckNotDisposed();
        return _Analysis.Worklist;
      }
    }

    /// <summary>
    /// Reattaches the selection to this model before the action runs, so it refers to the current
    /// analysis, which Restore may have swapped.
    /// </summary>
    protected override void BeforeExecuteAction(IAction action)
    {
      BaseModelSelection selection = action.Selection as BaseModelSelection;

      if (selection == null)
      {
        return;
      }

      selection.Reconnect(this);
    }

    protected override void AfterExecuteAction(IAction action)
    {
      // Nothing to do when the action neither modifies an entry nor needs linked protocols
      // synchronised.
      if (!ShouldPerformAfterExecute ||
        (!action.ModifiesWorklistEntry && action.SkipsProtocolSynchronization))
      {
        return;
      }
      
      // Handle the case where the action is modifying the worklist but ignoring the selection.
      if (action.ModifyWorklistEntryIgnoresActionSelection && action.ModifiesWorklistEntry)
      {
        // Marks every selected worklist entry as modified, regardless of what the action's own
        // selection covers.
        foreach (WorklistEntry entry in Worklist.SelectedEntries)
        {
          entry.IsModified = true;
        }

        if (action.SkipsProtocolSynchronization)
        {
          return; // We should not synchronise the linked protocols
        }
      }

      if (action.Selection == null)
      {
        return;
      }

      {
        BaseModelSelection selection = action.Selection as BaseModelSelection;

        if (selection != null)
        {
          selection.Reconnect(this);
        }
      }

      {
        IProtocolSelection selection = action.Selection as IProtocolSelection;

        if (selection == null)
        {
          return;
        }

        // ToList takes a fixed copy before iterating, because synchronising linked protocols can
        // change what the selection yields.
        foreach (Protocol protocol in selection.GetAssociatedProtocols(this).ToList())
        {
          if (action.ModifiesWorklistEntry && !action.ModifyWorklistEntryIgnoresActionSelection)
          {
            protocol.Owner.IsModified = true;
          }

          // Linked protocols are never synchronised in Gallios acquisition mode.
          if (ApplicationType != ApplicationType.GalliosAcquisition &&
            !action.SkipsProtocolSynchronization)
          {
            protocol.SynchronizeLinkedProtocols();
          }
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisModel"/> class.
    /// </summary>
    public AnalysisModel()
      : this(true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisModel"/> class.
    /// </summary>
    public AnalysisModel(bool undoable)
    {
      _Analysis = new Analysis(this);
      _Repository = new FileSystemRepository(this);
      _Undoable = undoable;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisModel"/> class.
    /// </summary>
    public AnalysisModel(bool undoable, bool isQCMode = false)
      : this(undoable)
    {
      _IsQCMode = isQCMode;
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      if (disposing)
      {
        if (_Analysis != null)
        {
          _Analysis.Dispose();
        }

        if (_Cache != null)
        {
          _Cache.Dispose();
        }

        if (_Snapshot != null)
        {
          _Snapshot.Dispose();
        }
      }

      // Fields are cleared even when disposing is false, so CheckNotDisposed throws on any later
      // use.
      _Analysis = null;
      _Cache = null;
      _Repository = null;
      _Snapshot = null;
    }

    /// <summary>
    /// Determines whether the specified <see cref="AnalysisModel"/> is equal to the current <see cref="AnalysisModel" />.
    /// </summary>
    /// <param name="other">The <see cref="AnalysisModel"/> to compare with the current <see cref="AnalysisModel" />.</param>
    /// <returns><b>true</b> if the specified <see cref="AnalysisModel"/> is equal to the current <see cref="AnalysisModel" />; otherwise, <b>false</b>.</returns>
    public bool Equals(AnalysisModel other)
    {
      CheckNotDisposed();

      if (other == null)
      {
        return false;
      }

      other.CheckNotDisposed();

      // Two models are equal when their analyses are equal, so GetHashCode must stay based on
      // _Analysis as well.
      return Object.Equals(_Analysis, other._Analysis);
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="AnalysisModel" />.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="AnalysisModel" />.</param>
    /// <returns><b>true</b> if the specified <see cref="System.Object"/> is equal to the current <see cref="AnalysisModel" />; otherwise, <b>false</b>.</returns>
    override public bool Equals(object obj)
    {
      return Equals(obj as AnalysisModel);
    }

    /// <summary>
    /// Serves as a hash function for a particular type. 
    /// </summary>
    /// <returns>A hash code for the current <see cref="AnalysisModel"/>.</returns>
    override public int GetHashCode()
    {
      CheckNotDisposed();

      return _Analysis.GetHashCode();
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public static void Initialize()
    {
      Initialize(ApplicationType.Analysis);
    }

    public static void Initialize(ApplicationType application)
    {
      ApplicationType = application;

      List<string> directories = new List<string>();
      // Clears leftover temporary folders at start-up, including ones already renamed for deletion
      // whose earlier delete failed.
      directories.AddRange(Directory.GetDirectories(Path.GetTempPath(), "Kaluza", SearchOption.TopDirectoryOnly));
      directories.AddRange(Directory.GetDirectories(Path.GetTempPath(), "Kaluza.delete", SearchOption.TopDirectoryOnly));
      directories.AddRange(Directory.GetDirectories(Path.GetTempPath(), "Kaluza.d*.delete", SearchOption.TopDirectoryOnly));
      directories.AddRange(Directory.GetDirectories(Path.GetTempPath(), "Kaluza.0?????", SearchOption.TopDirectoryOnly));
      directories.AddRange(Directory.GetDirectories(Path.GetTempPath(), "Kaluza.0?????.delete", SearchOption.TopDirectoryOnly));
      directories.AddRange(Directory.GetDirectories(Path.GetTempPath(), "Kaluza.0?????.d*.delete", SearchOption.TopDirectoryOnly));

      foreach (string directory in directories)
      {
        // Folders that are locked or otherwise fail to delete are moved back and left for a later
        // run.
        DeleteDirectory(directory);
      }
    }

    IEnumerable<int> DataSetEngineIds(Worklist worklist)
    {
      foreach (WorklistEntry entry in worklist)
      {
        if (entry.DataSet.EngineID != null)
        {
          yield return (int)entry.DataSet.EngineID;
        }

        // Engine IDs of child entries are yielded as well.
        foreach (int childId in DataSetEngineIds(entry.Children))
        {
          yield return childId;
        }
      }
    }

    /// <summary>
    /// Renames before deleting so that a partially deleted folder is never left under its original
    /// name; a failed rename means the folder is skipped.
    /// </summary>
    static void DeleteDirectory(string name)
    {
      string newName = name + ".delete";

      if (SafeNativeMethods.MoveFile(name, newName))
      {
        try
        {
          DirectoryInfo dirInfo = new DirectoryInfo(newName);
          foreach (FileInfo fileInfo in dirInfo.GetFiles())
          {
            // Clears read-only and other attributes on top-level files only, because
            // Directory.Delete fails on read-only files.
            fileInfo.Attributes = FileAttributes.Normal;
          }
          Directory.Delete(newName, true);
        }
        catch
        {
          // Moves the folder back to its original name if the delete fails partway.
          SafeNativeMethods.MoveFile(newName, name);
        }
      }
    }

    /// <summary>
    /// Called after the model has changed.
    /// </summary>
    protected override void OnAfterChanged(EventArgs e)
    {
      base.OnAfterChanged(e);

      List<int> ids = new List<int>(DataSetEngineIds(_Analysis.Worklist));
      StringBuilder buff = new StringBuilder();
      string separator = "";

      foreach (int id in ids.OrderBy(n => n))
      {
        buff.Append(separator);
        buff.Append(id);
        separator = ", ";
      }

      Logger.DebugModel("Info : Data Set Engine IDs are: {0}", buff.ToString());

      // Engine IDs must be unique across the whole worklist; a duplicate throws after every
      // change, once the IDs have been logged.
      if (ids.GroupBy(n => n).Where(n => n.Count() > 1).Any())
      {
        throw new NotSupportedException("found one or more duplicate data set engine IDs");
      }
    }

    public void PurgeFileCache()
    {
      foreach (WorklistEntry entry in _Analysis.Worklist)
      {
        // Clears engine IDs on top-level entries only, before the cache purge.
        entry.DataSet.EngineID = null;
      }

      // Uses the field directly, not the lazy Cache property, so this throws if the cache was
      // never created.
      _Cache.Purge();
      _Cache.ScavengeAll();
    }

    public void PurgeWorklistEntry(WorklistEntry entry)
    {
      // Purges children first, so a child's cached files are deleted before those of its parent.
      foreach (WorklistEntry child in entry.Children)
      {
        PurgeWorklistEntry(child);
      }

      foreach (DataSegment dataSegment in entry.DataSet.Segments)
      {
        dataSegment.CacheItem.DeleteFile();
      }

      foreach (ImageSheetItem imageItem in entry.Protocol.Sheets.AllNodes.Select(a => a.Item).OfType<ImageSheetItem>())
      {
        imageItem.CacheItem.DeleteFile();
      }

      _Cache.ScavengeAll();
    }

    /// <summary>
    /// Restores the undo snapshot from the specified stream.
    /// </summary>
    public override IDisposable Restore(Stream stream)
    {
      CheckNotDisposed();

      if (_Undoable)
      {
        // Undoable models restore from the serialized stream; the old analysis is returned for the
        // caller to dispose.
        Serializer serializer = Serializer.Create(this, SerializerMode.Undo, stream);
        Analysis undoSnapshot = new Analysis(this);

        // The underlying FileSystemRepository communicates between snapshot and original analysis using namespace folders and _Cache
        // In particular: the loader replaces namespace paths with the actual file paths from repository (same for saving)
        // so its important to do snapshot save/restore at the same (analysis) level
        serializer.Load(undoSnapshot);

        Analysis oldAnalysis = _Analysis;
        _Analysis = undoSnapshot;

        return oldAnalysis;
      }

      // Non-undoable models swap in the in-memory snapshot, which can be restored only once
      // because the field is then cleared.
      if (_Snapshot != null)
      {
        Analysis oldAnalysis = _Analysis;
        _Analysis = _Snapshot;
        _Snapshot = null;

        return oldAnalysis;
      }

      if (_Snapshot == null && _IsQCMode == true)
      { 
        // No snapshot here, just return.
        return null;
      }

      throw new NotSupportedException("The model cannot be restored.");
    }
 
    /// <summary>
    /// Takes a current snapshot of the model and writes it to the specified stream.
    /// </summary>
    public override void Snapshot(Stream stream)
    {
      // QC mode never takes a snapshot, so Restore returns null in this mode instead of throwing.
      if (_IsQCMode == true)
      {
        // No need to snapshot in QC Mode. 
        return;
      }

      CheckNotDisposed();

      if (_Undoable)
      {
        Serializer serializer = Serializer.Create(this, SerializerMode.Undo, stream);
        serializer.Dump(_Analysis);
      }
      else
      {
        // Only one in-memory snapshot is kept; the previous one is disposed first.
        if (_Snapshot != null)
        {
          _Snapshot.Dispose();
        }

        _Snapshot = new Analysis(this);
        _Snapshot.CompensationMode = _Analysis.CompensationMode;
        _Analysis.Worklist.CopyTo(_Snapshot.Worklist);

        // Engine IDs are copied separately from the worklist copy, which requires both trees to
        // have the same shape.
        CopyEngineIds(_Analysis.Worklist, _Snapshot.Worklist);
      }
    }

    static void CopyEngineIds(Worklist source, Worklist destination)
    {
      // Both null is allowed at a leaf; only one null, or different counts, means the trees differ
      // and the copy fails.
      if (source == null && destination == null)
      {
        return;
      }

      if (source == null)
      {
        throw new InvalidOperationException();
      }

      if (destination == null)
      {
        throw new InvalidOperationException();
      }

      if (source.Count != destination.Count)
      {
        throw new InvalidOperationException();
      }

      for (int i = 0; i < source.Count; i++)
      {
        destination[i].DataSet.EngineID = source[i].DataSet.EngineID;
        CopyEngineIds(source[i].Children, destination[i].Children);
      }
    }

    public static void Terminate()
    {
    }

    public bool IsQCMode
    {
      get { return _IsQCMode; }
    }

    internal FileCache Cache
    {
      get
      {
        if (_Cache == null)
        {
          // Created lazily on first access and owned by this model, which disposes it.
          _Cache = new FileCache();
        }

        return _Cache;
      }
    }

    void CheckNotDisposed()
    {
      // Dispose clears these fields, so a null here means the model has been disposed.
      if (_Analysis == null || _Repository == null)
      {
        throw new ObjectDisposedException("AnalysisModel");
      }
    }
  }
}
