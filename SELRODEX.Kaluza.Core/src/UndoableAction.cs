using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace SELRODEX.Kaluza.Core
{
	/// <summary>
	/// Represents an <see cref="IAction"/> that can be undone and redone.
	/// </summary>
	/// <remarks>
	/// By maintaining a snapshot of the model before
	/// each action is to be performed, the UndoableActionStack can undo and redo
	/// arbitrary actions. We don't do anything clever with ActionMap's here since
	/// all that code should reside in the individual actions. We just snapshot the
	/// model before each action is performed and are done.
	/// </remarks>
	/// <seealso cref="UndoableActionStack"/>
	[Serializable]
	public class UndoableAction : IDisposable
	{
		private IAction _Action; // The action we might or might not undo.
		/// <summary>
		/// Null until the first non-coalesced Execute; Undo and Redo throw
		/// InvalidOperationException while it is null, and Abort returns null.
		/// </summary>
		private MemoryStream _State; // The state of the model before the action was done.
		private bool Disposed;

		/// <param name="action">The action being done.</param>
		public UndoableAction(IAction action)
		{
			Action = action;
		}

		/// <summary>
		/// Destructor of UndoableAction.
		/// </summary>
		/// <remarks>
		/// This destructor will run only if the Dispose method 
		/// does not get called. It gives the base class the opportunity to finalize.
		/// Do not provide destructors in types derived from this class.
		/// </remarks>
		~UndoableAction()
		{
			// From the finalizer only Disposed is set; the state stream and the action are left
			// alone, because other managed objects must not be touched here.
			Dispose(false);
		}

		/// <summary>
		/// Get the action being done.
		/// </summary>
		public IAction Action
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("UndoableAction");
				}

				return _Action;
			}

			private set
			{
				_Action = value;
			}
		}

		/// <summary>
		/// Get the selection over which the action was performed.
		/// </summary>
		public ISelection Selection
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("UndoableAction");
				}

				return Action.Selection;
			}
		}

		/// <summary>
		/// Identifies whether this is undoable (some actions aren't!)
		/// </summary>
		public bool CanUndo
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("UndoableAction");
				}

				return Action.CanUndo;
			}
		}

		/// <summary>
		/// Gets the state of the model before the action.
		/// </summary>
		private MemoryStream State
		{
			get
			{
				return _State;
			}

			set
			{
				_State = value;
			}
		}

		internal bool HasState
		{
			get
			{
				return _State != null;
			}
		}

		/// <summary>
		/// Snapshots the model for future undo and performs the action.
		/// </summary>
		/// <param name="model">The state of the model.</param>
		/// <param name="coalesce">Whether this action is part of a coalesced set of actions.</param>
		public void Execute(BaseModel model, bool coalesce)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("UndoableAction");
			}

			// A coalesced action keeps the snapshot taken before the first action of its group, so
			// one undo goes back past the whole group.
			if (!coalesce)
			{
				SnapshotModel(model);
			}

			// The snapshot is taken before Perform, so if Perform throws, the model can still be
			// restored with Abort.
			Activity.WithActivity("Execute", () => { Action.Perform(model); });
		}

		/// <summary>
		/// Undoes the experimental state back to what it was before this action was done.
		/// </summary>
		/// <param name="model">The current state of the experiment.</param>
		/// <param name="redoable">Whether this action can be redone afterwards.</param>
		/// <returns>An IDisposable that restores the model to its prior state.</returns>
		public IDisposable Undo(BaseModel model, bool redoable)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("UndoableAction");
			}

			// Undo without a snapshot is refused instead of restoring an empty stream.
			if (!HasState)
			{
				throw new InvalidOperationException();
			}

			return RestoreModel("Undo", model, redoable);
		}

		/// <summary>
		/// Redoes the action.
		/// </summary>
		/// <param name="model">The current state of the experiment.</param>
		/// <returns>An IDisposable that restores the model to its prior state.</returns>
		public IDisposable Redo(BaseModel model)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("UndoableAction");
			}
      
			if (!HasState)
			{
				throw new InvalidOperationException();
			}

			return RestoreModel("Redo", model, true);
		}

		[SuppressMessage(
			"Microsoft.Reliability",
			"CA2000:Dispose objects before losing scope",
			Justification = "No code path exits this method without restoring the model.")]
		public IDisposable Abort(BaseModel model) {
			if (IsDisposed) {
				throw new ObjectDisposedException("UndoableAction");
			}
      
			// With no snapshot there is nothing to roll back, and the caller gets null instead of
			// a disposable.
			if (!HasState) {
				return null;
			}

			// The stream was left at its end by Snapshot or by an earlier restore, so it is
			// rewound before reading.
			State.Seek(0, SeekOrigin.Begin);
			return model.Restore(State);
		}

		/// <summary>
		/// Invoked by the UndoableActionStack to combine two contiguous actions
		/// of the same type into one undoable action.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Some actions are intuitively undone as a group. For example, if you drag
		/// a gate the gate moves in a steady motion with the mouse. If undo could only
		/// restore the gate to its state before each Move, the gate could only move back
		/// in discrete steps. It is much nicer to take all of the individual moves and 
		/// group them into one large "coalesced" action.
		/// </para>
		/// <para>
		/// In order for this to work, concrete IAction classes have to
		/// implement Coalesce so that it figures out whether combining
		/// two actions results in a single move. The above example would
		/// be acheived by checking the selection (to make sure we're dealing with the same
		/// gate) and then keep the original state and replacing the action with the new one.
		/// </para>
		/// </remarks>
		/// <param name="undoableAction">The new action that we can test for coalescing.</param>
		/// <returns>Whether 'undoableAction' was coalesced into our current state.</returns>
		public bool Coalesce(UndoableAction undoableAction)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("UndoableAction");
			}

			if (undoableAction == null)
			{
				return false;
			}

			return Coalesce(undoableAction.Action);
		}

		public bool Coalesce(IAction undoableAction)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("UndoableAction");
			}

			if (undoableAction == null)
			{
				return false;
			}

			return Action.Coalesce(undoableAction);
		}

		/// <summary>
		/// Highlights the selection on the current Presenter.
		/// </summary>
		public void HighlightSelection()
		{
			if (Action.Selection != null)
			{
				Action.Selection.Highlight();
			}
		}

		public bool IsDisposed
		{
			get
			{
				return Disposed;
			}
		}

		private void SnapshotModel(BaseModel model)
		{
			// A repeated Execute replaces the older snapshot, and the older stream is disposed so
			// it is not leaked.
			if (HasState)
			{
				State.Dispose();
				State = null;
			}

			var state = new MemoryStream();
			try
			{
				model.Snapshot(state);
				State = state;
				// Ownership has moved to State; clearing the local stops the finally block from
				// disposing the stored stream.
				state = null;
			}
			finally
			{
				if (state != null)
				{
					state.Dispose();
				}
			}
		}

		private IDisposable RestoreModel(string activity, BaseModel model, bool redoable)
		{
			// This swaps the snapshots. The model's current state becomes the new State, so the
			// opposite operation can run next. The old snapshot is applied and then disposed in
			// the finally block.
			MemoryStream oldState = State;

			IDisposable oldModel = null;

			MemoryStream currentModelState = null;
			try
			{
				// Without redo, State becomes null, so a later Undo or Redo on this action throws.
				if (redoable)
				{
					currentModelState = new MemoryStream();
					model.Snapshot(currentModelState);
					State = currentModelState;
					// Cleared so that the finally block disposes only the old snapshot and never
					// the newly stored one.
					currentModelState = null;
				}
				else
				{
					State = null;
				}

				// Apply old state of model
				currentModelState = oldState;
				currentModelState.Seek(0, SeekOrigin.Begin);

				// The old stream is disposed right after Restore returns, so Restore must read
				// everything it needs before then.
				Activity.WithActivity(activity, () => { oldModel = model.Restore(currentModelState); });
			}
			finally
			{
				if (currentModelState != null)
				{
					currentModelState.Dispose();
				}
			}

			return oldModel;
		}

		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by UndoableAction.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose(bool disposing) executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the 
		/// runtime from inside the finalizer and you should not reference 
		/// other objects. Only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing">Whether managed resources are released too.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Disposed is set even from the finalizer path, so every later member call throws
			// ObjectDisposedException.
			if (disposing && (!Disposed))
			{
				// Clean up all managed resources
				if (HasState)
				{
					State.Dispose();
					State = null;
				}

				// The wrapped action is owned by this object and is disposed along with it.
				Action.Dispose();
				Action = null;
			}

			Disposed = true;
		}

		#endregion
	}
}
