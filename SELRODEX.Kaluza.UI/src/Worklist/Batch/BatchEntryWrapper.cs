/*
 * Wraps one worklist entry for the batch input list. It keeps a private Analysis whose worklist
 * holds the entry, a reference back to the source file contents, a processing state, a highlight
 * flag and a list of errors. Setting Entry copies the given entry into that worklist, and the
 * display properties read from it. Changes to the state, the highlight or the errors raise
 * PropertyChanged with an empty name. After Dispose, most members throw ObjectDisposedException
 * through CheckNotDisposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	public class BatchEntryWrapper : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Also serves as the disposed flag: CheckNotDisposed treats a null _Analysis as disposed.
		/// </summary>
		private Analysis _Analysis;
		private FileContentsRef _FileContentsRef;
		private ProcessedState _ProcessedState;
		private bool _GroupHighlight;
		private List<KaluzaException> _Errors;

		public BatchEntryWrapper(AnalysisModel model, FileContentsRef fileContentsRef)
		{
			if (fileContentsRef == null)
			{
				throw new ArgumentNullException("fileContentsRef");
			}
			_Analysis = new Analysis(model);
			_ProcessedState = ProcessedState.NotProcessed;
			_FileContentsRef = fileContentsRef;
			_GroupHighlight = true;
			_Errors = new List<KaluzaException>();
		}

		// ------------------------------------- PROPERTIES

		public FileContentsRef FileContentsRef
		{
			get
			{
				CheckNotDisposed();
				return _FileContentsRef;
			}
		}

		public WorklistEntry Entry
		{
			get
			{
				CheckNotDisposed();
				return (_Analysis.Worklist.Count == 0 ? null : _Analysis.Worklist[0]);
			}

			set
			{
				CheckNotDisposed();
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Clearing first keeps the worklist to at most one item, so the getter's index 0
				// is always the latest entry set.
				_Analysis.Worklist.Clear();
				// The stored entry is a fresh AddNew item filled through CopyTo, not the caller's
				// object.
				value.CopyTo(_Analysis.Worklist.AddNew());
			}
		}

		public string DataSetName
		{
			get
			{
				CheckNotDisposed();
				// A missing entry or an empty data set name shows the blank-label resource instead
				// of DisplayName.
				if (Entry == null || string.IsNullOrEmpty(Entry.DataSet.Name))
				{
					return BatchResources.Batch_BlankDataSetLabel;
				}
				return Entry.DataSet.DisplayName;
			}
		}

		public bool IsDataSetDisplayNameErrored
		{
			get
			{
				CheckNotDisposed();
				if (Entry == null || string.IsNullOrEmpty(Entry.DataSet.Name))
				{
					return false;
				}
				return !(Entry.DataSet.DisplayNameError == null);
			}
		}

		public ProcessedState ProcessedState
		{
			get
			{
				CheckNotDisposed();
				return _ProcessedState;
			}

			set
			{
				CheckNotDisposed();
				if (_ProcessedState != value)
				{
					_ProcessedState = value;
					// Resetting to NotProcessed discards earlier errors so a rerun starts empty;
					// other transitions keep them.
					if (_ProcessedState == ProcessedState.NotProcessed)
					{
						_Errors.Clear();
					}
					OnChanged();
				}
			}
		}

		public bool GroupHighlight
		{
			get
			{
				CheckNotDisposed();
				return _GroupHighlight;
			}

			set
			{
				CheckNotDisposed();
				if (_GroupHighlight != value)
				{
					_GroupHighlight = value;
					OnChanged();
				}
			}
		}

		public string ToolTip
		{
			get
			{
				CheckNotDisposed();
				return (Entry == null ? null : Entry.FileName);
			}
		}

		public IEnumerable<KaluzaException> Errors
		{
			get
			{
				CheckNotDisposed();
				return _Errors;
			}
		}

		public bool HasErrors
		{
			get
			{
				CheckNotDisposed();
				return (ErrorCount > 0);
			}
		}

		public bool ContainsNonRecoverableErrors
		{
			get
			{
				CheckNotDisposed();
				// An error with a null InnerException also counts as non-recoverable; an empty
				// list gives false.
				foreach (KaluzaException ex in _Errors)
				{
					if (!(ex.InnerException is BatchRecoverableKaluzaException))
					{
						return true;
					}
				}
				return false;
			}
		}

		public int ErrorCount
		{
			get
			{
				CheckNotDisposed();
				return _Errors.Count;
			}
		}

		// ------------------------------------- METHODS

		public void AddError(KaluzaException ex)
		{
			// The null check runs before the disposal check, so a null argument throws
			// ArgumentNullException even after disposal.
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}
			CheckNotDisposed();
			_Errors.Add(ex);
			OnChanged();
		}

		public void RemoveError(int index)
		{
			CheckNotDisposed();
			_Errors.RemoveAt(index);
			OnChanged();
		}

		public KaluzaException GetErrorAt(int index)
		{
			CheckNotDisposed();
			return _Errors[index];
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnChanged()
		{
			if (PropertyChanged != null)
			{
				// An empty property name tells bindings that every property may have changed.
				PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
			}
		}

		~BatchEntryWrapper()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The Analysis is disposed only on an explicit Dispose; the finalizer path only drops
			// the file reference and the errors.
			if (disposing)
			{
				if (_Analysis != null)
				{
					_Analysis.Dispose();
					_Analysis = null;
				}
			}
			_FileContentsRef = null;
			_Errors = null;
		}

		private void CheckNotDisposed()
		{
			if (_Analysis == null)
			{
				throw new ObjectDisposedException("BatchEntryWrapper");
			}
		}
	}
}
