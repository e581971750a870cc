using SELRODEX.Kaluza.Core.Properties;
using System;
using System.Collections.Generic;
using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides a base class for MVP models.
    /// </summary>
    public abstract class BaseModel : IModel, IDisposable
    {
        #region Internal State

        /// <summary>
        /// Top holds the most recent undoable action, which is also the only candidate for
        /// coalescing.
        /// </summary>
        private UndoableActionStack    UndoStack;
        private UndoableActionStack    RedoStack;
        /// <summary>
        /// Holds the last non-undoable action so later non-undoable actions can coalesce into it.
        /// It is disposed whenever an undo, redo or undoable execute happens.
        /// </summary>
        private UndoableAction         TransientAction;
        /// <summary>
        /// Actions queued by re-entrant Execute calls during processing; they run in order after
        /// the current one finishes.
        /// </summary>
        private Queue<IAction> Actions;
        /// <summary>
        /// Re-entrancy guard: a nested Execute only enqueues, and the outermost call drains the
        /// queue.
        /// </summary>
        private bool                   Executing;
        /// <summary>
        /// Set while Changed listeners run so that a listener trying to raise another change is
        /// rejected.
        /// </summary>
        private bool                   Notifying;
        private bool                   _ShouldPerformAfterExecute;

        #endregion

        #region Abstract Members

        /// <summary>
        /// Snapshots the model to the specified stream.
        /// </summary>
        /// <param name="stream">
        /// The stream to which to snapshot the model.
        /// </param>
        /// <remarks>
        /// This method snapshots the model to the specified stream. The stream is infinite and therefore 
        /// no length is defined although the implementation must store its with the model so it can
        /// correctly restore it.
        /// </remarks>
        public abstract void Snapshot(Stream stream);

        /// <summary>
        /// Restores the model from the specified stream.
        /// </summary>
        /// <param name="stream">
        /// The stream from which to restore the model. The implementation will read exactly the bytes 
        /// necessary to properly restore it.
        /// </param>
        /// <remarks>
        /// This method restores the model from the specified stream from a previously snapshotted one. The 
        /// stream is infinite and therefore no length is defined, although the implementation must guarantee
        /// that it doesn't read more than the necessary bytes.
        /// </remarks>
        public abstract IDisposable Restore(Stream stream);

        #endregion        

        #region Life Cycle

        /// <summary>
        /// Initializes a new instance of <see cref="BaseModel" />.
        /// </summary>
        protected BaseModel()
        {
            UndoStack = new UndoableActionStack();
            RedoStack = new UndoableActionStack();

            Actions = new Queue<IAction>();

            // Goes through the setter, so construction already logs the initial value.
            ShouldPerformAfterExecute = true;
        }

        /// <summary>
        /// Releases resources owned by the instance.
        /// </summary>
        ~BaseModel()
        {
            Dispose(false);
        }

        #endregion

        #region Behaviors

        /// <summary>
        /// Executes the specified action on the model.
        /// </summary>
        /// <param name="action">
        /// The action to execute on the model.
        /// </param>
        public void Execute(IAction action)
        {
            Execute(action, true);
        }

        /// <summary>
        /// Executes the specified action on the model.
        /// </summary>
        /// <param name="action">
        /// The action to execute on the model.
        /// </param>
        /// <param name="clearRedo">
        /// <see langword="true" /> to clear the redo stack when the action is executed.
        /// </param>
        public virtual void Execute(IAction action, bool clearRedo)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // Queue the action and process the queue
            Actions.Enqueue(action);

            // If not already executing, process the actions queue
            if (!Executing)
            {
                // Only the outermost call gets here; nested calls from inside an action return
                // after enqueueing.
                Executing = true;
                try
                {
                    while (Actions.Count > 0)
                    {
                        // Dequeue the action and execute it
                        action = Actions.Dequeue();
                        // Every queued action uses the clearRedo value of the outermost call, not
                        // the value passed by the nested call that queued it.
                        ExecuteAction(action, clearRedo);
                        if (action.IsCanceled)
                        {
                            // A cancel drops the rest of the queue without disposing the dropped
                            // actions.
                            Actions.Clear();
                            break;
                        }
                    }
                }
                finally
                {
                    // Reset in finally so that an exception does not leave the model refusing to
                    // process later Execute calls.
                    Executing = false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the model can be undone.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the model can be undone or <see langword="false" /> otherwise.
        /// </returns>
        public virtual bool CanUndo()
        {
            return UndoStack.Count > 0;
        }

        /// <summary>
        /// Undoes the last action executed.
        /// </summary>
        public void Undo()
        {
            Undo(true);
        }

        /// <summary>
        /// Undoes the last action executed.
        /// </summary>
        /// <param name="redoable">
        /// <see langword="true" /> to add the action to the redo stack or 
        /// <see langword="false" /> otherwise.
        /// </param>
        public virtual void Undo(bool redoable)
        {
            // Before and after notifications come in pairs; AfterChanged fires even when the undo
            // throws.
            OnBeforeChanged(EventArgs.Empty);
            try
            {
                // Reads UndoStack.Top with no emptiness check, so callers should check CanUndo
                // first.
                UndoAction(redoable);
            }
            finally
            {
                OnAfterChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the model can redo an action.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the model can be redone or <see langword="false" /> otherwise.
        /// </returns>
        public virtual bool CanRedo()
        {
            return RedoStack.Count > 0;
        }

        /// <summary>
        /// Redoes the last action done.
        /// </summary>
        public void Redo()
        {
            Redo(true);
        }

        /// <summary>
        /// Redoes the last action done.
        /// </summary>
        /// <param name="undoable">
        /// <see langword="true" /> to add the action to the undo stack or 
        /// <see langword="false" /> otherwise.
        /// </param>
        public virtual void Redo(bool undoable)
        {
            OnBeforeChanged(EventArgs.Empty);
            try
            {
                // Reads RedoStack.Top with no emptiness check, so callers should check CanRedo
                // first.
                RedoAction(undoable);
            }
            finally
            {
                OnAfterChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets the model and disposes of any undone actions.
        /// </summary>
        public virtual void Reset()
        {
            // Disposes everything the model holds for undo and redo. The pending action queue is
            // left as it is.
            DisposeTransientAction();
            ClearStack(UndoStack);
            ClearStack(RedoStack);
        }

        /// <summary>
        /// Occurs then the model has changed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> Changed;

        /// <summary>
        /// Applies the side effects of the action passed as parameter to the model.
        /// </summary>
        /// <param name="e">
        /// The event associated to the event that originated the change, if available.
        /// </param>
        public void PerformChange(ModelChangedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            try
            {
                // The transient action is disposed even when a listener throws.
                OnChanged(e);
            }
            finally
            {
                DisposeTransientAction();
                // Callers that send AfterChanged themselves set TriggerAfterChanged to false to
                // avoid a second notification.
                if (e.TriggerAfterChanged)
                    OnAfterChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the model encounters low memory resources
        /// </summary>
        public event EventHandler<LowMemoryResourcesEventArgs> LowMemoryResources;

        #endregion

        #region Overridables

        /// <summary>
        /// Called after all listeners have handled the <see cref="Changed" />.
        /// </summary>
        /// <param name="e">
        /// The event associated to the event that originated the change, if available.
        /// </param>
        /// <remarks>
        /// The base method calls all the <see cref="Changed" /> event listeners passing 
        /// a <see cref="ModelChangedEventArgs" /> as their parameter.
        /// </remarks>
        protected virtual void OnChanged(ModelChangedEventArgs e)
        {
            if (Changed != null)
            {
                // Raising a change while listeners are still running would interleave
                // notifications, so it throws instead.
                if (Notifying)
                    throw new InvalidOperationException("Model changed event handlers are not allowed to change the model!");
                Notifying = true;
                try
                {
                    // The arguments are shared by all listeners, so a cancel set by one listener
                    // is visible to the loop below.
                    var args = new object[]{this, e};
                    foreach (Delegate listener in Changed.GetInvocationList())
                    {
                        // DynamicInvoke wraps listener exceptions in TargetInvocationException.
                        // The memory and Kaluza checks walk InnerException, so they still find the
                        // cause.
                        listener.DynamicInvoke(args);
                        // Remaining listeners are skipped after a cancel, even when the args were
                        // created with CanCancel false.
                        if (e.IsCanceled)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Cleared in finally so that a throwing listener does not block all later
                    // notifications.
                    Notifying = false;
                }
            }
        }

        /// <summary>
        /// Called before an action is executed.
        /// </summary>
        /// <param name="action">
        /// The action that will be executed.
        /// </param>
        protected internal virtual void BeforeExecuteAction(IAction action)
        { }

        /// <summary>
        /// Called after an action has been executed.
        /// </summary>
        /// <param name="action">
        /// The action that was executed.
        /// </param>
        protected internal virtual void AfterExecuteAction(IAction action)
        { }

        /// <summary>
        /// Implements the descriptive string of the 
        /// last action performed on the model.
        /// </summary>
        /// <returns>
        /// The description of the last action performed on the model, if one can 
        /// be undone, otherwise an empty string.
        /// </returns>
        public virtual string UndoDescription()
        {
            if (CanUndo())
                return UndoStack.Top.Action.Description;
            return String.Empty;
        }

        /// <summary>
        /// Implements the descriptive string of the 
        /// next action that can be redone on the model.
        /// </summary>
        /// <returns>
        /// The description of the last action that can be 
        /// redone on the model, if one exists, otherwise an 
        /// empty string.
        /// </returns>
        public virtual string RedoDescription()
        {
            if (CanRedo())
                return RedoStack.Top.Action.Description;
            return String.Empty;
        }

        /// <summary>
        /// Forces the model to release all temporary noncritical memory resources that
        /// can be released.
        /// </summary>
        /// <remarks>
        /// This method can be used by models to force cleanup of memory that is not
        /// essential for the model to operate, but that can help when re-trying 
        /// failed operations due to lack of memory resources.
        /// </remarks>
        public virtual bool ReleaseNoncriticalMemoryResources()
        {
            LowMemoryResourcesEventArgs args = new LowMemoryResourcesEventArgs();
            OnLowMemoryResources(args);
            // Retry defaults to false, so with no handler or an unhelpful handler the failed
            // operation is not run again.
            return args.Retry;
        }

        /// <summary>
        /// Called before the model is successfully Executed, Undone, or Redone.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void OnBeforeChanged(EventArgs e)
        {
            if (BeforeChanged != null)
                BeforeChanged(this, e);
        }

        /// <summary>
        /// Called after the model is successfully Executed, Undone, or Redone.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void OnAfterChanged(EventArgs e)
        {
            if (AfterChanged != null)
                AfterChanged(this, e);
        }

        /// <summary>
        /// Called when low memory resources are encountered when performing a model operation.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void OnLowMemoryResources(LowMemoryResourcesEventArgs e)
        {
            if (LowMemoryResources != null)
                LowMemoryResources(this, e);
        }

        #endregion

        #region Dispose Behavior

        /// <summary>
        /// Releases the resources owned by the object.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> if releasing managed and unmanaged resources, 
        /// or <see langword="false" /> if releasing unmanaged resources only.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose of managed resources
            if (disposing)
            {
                // Release transient state and actions

                DisposeTransientAction();
                // Null after a first Dispose, so a repeated Dispose skips this.
                if (this.Actions != null)
                {
                    // The queued actions were never run, so the model disposes them here.
                    DisposePendingActions();
                    this.Actions = null;
                }

                // Release undo/redo stack associated data

                if (UndoStack != null)
                {
                    UndoStack.Dispose();
                    UndoStack = null;
                }

                if (RedoStack != null)
                {
                    RedoStack.Dispose();
                    RedoStack = null;
                }
            }
        }

        #endregion

        #region Internal Operations

        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <param name="action">
        /// The action to execute.
        /// </param>
        /// <param name="clearRedo">
        /// <see langword="true" /> to clear the redo stack when the action is executed.
        /// </param>
        private void ExecuteAction(IAction action, bool clearRedo)
        {
            OnBeforeChanged(EventArgs.Empty);
            try
            {
                ExecuteActionInternal(action, clearRedo);
            }
            finally
            {
                OnAfterChanged(EventArgs.Empty);
            }
        }

        private void ExecuteActionInternal(IAction action, bool clearRedo)
        {
            // An undoable action can merge only into the top of the undo stack; a non-undoable one
            // can merge only into the transient action. Coalesce is evaluated once, before the
            // retry loop.
            bool coalesce = action.CanUndo
                            ? CanUndo() && UndoStack.Top.Coalesce(action)
                            : CanCoalesceTransientAction(action);

            // This wrapper is created even when coalescing; it is then disposed at the end instead
            // of being kept.
            UndoableAction undoableAction = new UndoableAction(action);
            int ii = 0;

            while (true)
            {
                try
                {
                    // The hooks run again on each retry, so overrides must tolerate being called
                    // twice for one action.
                    BeforeExecuteAction(action);

                    undoableAction.Execute(this, coalesce);
                    if (undoableAction.Action.IsCanceled)
                    {
                        AbortExecuteActionInternal(null, undoableAction, coalesce, false);
                        return;
                    }

                    AfterExecuteAction(action);

                    // CanCancel is true here, so listeners may veto the change and cause it to be
                    // rolled back.
                    ModelChangedEventArgs args = new ModelChangedEventArgs(undoableAction.Selection, true);
                    OnChanged(args);
                    if (args.IsCanceled)
                    {
                        // Marks the action itself canceled so that the Execute loop stops
                        // processing the queue.
                        action.IsCanceled = true;
                        AbortExecuteActionInternal(null, undoableAction, coalesce, false);
                        return;
                    }
                }
                catch (Exception e)
                {
                    // ii counts earlier attempts: 0 allows one memory retry, and the second
                    // failure is rethrown.
                    if (HandleExecuteActionInternalException(e, undoableAction, ii, coalesce))
                    {
                        ii++;
                        continue;
                    }

                    throw;
                }
                break;
            }

            // Ownership rule: the wrapper is kept only when it is pushed or becomes the transient
            // action; otherwise finally disposes it.
            bool dispose = true;

            try
            {
                if (undoableAction.CanUndo)
                {
                    // A new undoable change ends any transient action chain.
                    DisposeTransientAction();
                    if (clearRedo)
                        ClearStack(RedoStack);
                    if (!coalesce)
                    {
                        // When coalescing, the work is already merged into the existing top entry,
                        // so nothing is pushed.
                        UndoStack.Push(undoableAction);
                        dispose = false;
                    }
                }
                else
                {
                    if (!coalesce)
                    {
                        DisposeTransientAction();
                        // The previous transient action is disposed first; only one transient
                        // action is held at a time.
                        TransientAction = undoableAction;
                        dispose = false;
                    }
                }
            }
            finally
            {
                if (dispose)
                    undoableAction.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when the operation should be run again, after its partial effects have
        /// been rolled back.
        /// </summary>
        private bool HandleExecuteActionInternalException(Exception ex, UndoableAction undoableAction, int tries, bool coalesce)
        {
            // If memory running out, try to release memory and re-run the failed operation once
            if (KaluzaException.IsOutOfMemoryException(ex) && 
                tries == 0 &&
                ReleaseNoncriticalMemoryResources())
            {
                // On retry the partial work is aborted with coalesce false and the wrapper stays
                // alive for the next attempt.
                AbortExecuteActionInternal(ex, undoableAction, false, true);
                return true;
            }

            // If it's a Kaluza exception, try to abort the operation and return exception to the UI 
            if (KaluzaException.IsKaluzaException(ex))
            {
                // Kaluza errors are rolled back before rethrowing. Other exceptions propagate with
                // no rollback.
                AbortExecuteActionInternal(ex, undoableAction, coalesce, false);
            }
            return false;
        }

        /// <summary>
        /// With retry true, only the model changes are undone; there is no notification, queue
        /// flush or wrapper disposal.
        /// </summary>
        private void AbortExecuteActionInternal(Exception originalException, UndoableAction undoableAction, bool coalesce, bool retry)
        {
            IDisposable dataToDispose = null;
            try
            {
                if (retry)
                {
                    // Execute abort of current operation
                    dataToDispose = undoableAction.Abort(this);
                }
                else
                {
                    // Abort the execution of the model changes and aux state. Note that the 
                    // action that wasn't successfully executed is not added to the undo/redo stack.
                    if (!coalesce)
                    {
                        // Restores the model to its state before the action; the returned data is
                        // released in finally.
                        dataToDispose = undoableAction.Abort(this);

                        ModelChangedEventArgs args = new ModelChangedEventArgs(undoableAction.Selection);
                        // Listeners are told the model changed again. These args cannot be
                        // canceled.
                        OnChanged(args);
                    }
                    else
                    {
                        // Execute undo but no redo one after to clear current operation state
                        if (undoableAction.CanUndo)
                        {
                            // The merged action sits in the top undo entry, so undoing it without
                            // redo removes the whole merged entry.
                            Undo(false);
                        }
                        else
                        {
                            // Abort
                            dataToDispose = TransientAction.Abort(this);

                            ModelChangedEventArgs args = new ModelChangedEventArgs(undoableAction.Selection);
                            OnChanged(args);

                            DisposeTransientAction();
                        }
                    }

                    // After a failed or canceled action, the actions queued behind it are disposed
                    // rather than run.
                    DisposePendingActions();
                }
            }
            catch (Exception inner)
            {
                // Abort failed. Fatal situation. Cannot ensure data consistency
                throw new AbortActionException("Fatal error!", inner, originalException);
            }
            finally
            {
                // The restore data is released even when the abort itself failed.
                DisposeModelData(dataToDispose);
                if (!retry)
                {
                    undoableAction.Dispose();
                }
            }
        }

        /// <summary>
        /// Undoes an action on the model.
        /// </summary>
        /// <param name="redoable">
        /// <see langword="true" /> to add the action to the redo stack or 
        /// <see langword="false" /> otherwise.
        /// </param>
        private void UndoAction(bool redoable)
        {
            UndoableAction undoableAction = UndoStack.Top;

            // Redo auxiliar state to put it back to its final state and get the state when undoing
            // Undo redoes the state to be set after redo so we can avoid allocations each time actions
            // are undone.
            IDisposable dataToDispose = null;
            bool dispose = false;
            try
            {
                // Undo runs before the stack is popped; if it throws, the entry stays on the stack
                // and is not disposed.
                dataToDispose = undoableAction.Undo(this, redoable);

                DisposeTransientAction();
            
                // The popped wrapper is owned here and disposed unless it moves onto the redo
                // stack.
                UndoStack.Pop();
                dispose = true;
                if (redoable)
                {
                    RedoStack.Push(undoableAction);
                    dispose = false;
                }

                // Listeners see the new stack state, so UndoDescription and RedoDescription are
                // already up to date.
                OnChanged(new ModelChangedEventArgs(undoableAction.Selection));

                undoableAction.HighlightSelection();
            }
            finally
            {
                DisposeModelData(dataToDispose);
                if (dispose)
                    undoableAction.Dispose();
            }
        }

        /// <summary>
        /// Redoes an action on the model.
        /// </summary>
        /// <param name="undoable">
        /// <see langword="true" /> to add the action to the undo stack or 
        /// <see langword="false" /> otherwise.
        /// </param>
        private void RedoAction(bool undoable)
        {
            UndoableAction undoableAction = RedoStack.Top;

            // Perform redo first to go to state after operation (redo state), and then undo back
            // to get the aux state after the Undo operation
            IDisposable dataToDispose = null;
            bool dispose = false;
            try
            {
                // If Redo throws, the entry stays on the redo stack and is not disposed.
                dataToDispose = undoableAction.Redo(this);

                DisposeTransientAction();
            
                RedoStack.Pop();
                dispose = true;
                if (undoable)
                {
                    UndoStack.Push(undoableAction);
                    dispose = false;
                }

                OnChanged(new ModelChangedEventArgs(undoableAction.Selection));

                undoableAction.HighlightSelection();
            }
            finally
            {
                DisposeModelData(dataToDispose);
                if (dispose)
                    undoableAction.Dispose();
            }
        }

        /// <summary>
        /// Disposes the specified model data.
        /// </summary>
        /// <param name="dataToDispose">
        /// The model data to dispose.
        /// </param>
        private static void DisposeModelData(IDisposable dataToDispose)
        {
            if (dataToDispose != null)
            {
                dataToDispose.Dispose();
            }
        }

        /// <summary>
        /// Clears the stack and disposes all actions old actions associated with it.
        /// </summary>
        /// <param name="stack">
        /// The stack to clear.
        /// </param>
        protected static void ClearStack(UndoableActionStack stack)
        {
            // Entries are popped and disposed one at a time, so a throwing Dispose leaves the
            // remaining entries on the stack.
            while (stack.Count > 0)
            {
                UndoableAction action = stack.Pop();
                action.Dispose();
            }
        }

        /// <summary>
        /// Disposes all pending actions.
        /// </summary>
        private void DisposePendingActions()
        {
            while (Actions.Count > 0)
            {
                IAction action = Actions.Dequeue();
                action.Dispose();
            }
        }

        /// <summary>
        /// Disposes the transient action.
        /// </summary>
        private void DisposeTransientAction()
        {
            if (TransientAction != null)
            {
                TransientAction.Dispose();
                TransientAction = null;
            }
        }

        /// <summary>
        /// Coalesces the transient action, if any, with the specified action.
        /// </summary>
        /// <param name="action">
        /// The action with which to coalesce the transient action.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if the transient action coalesced with
        /// the specified one or <see langword="false" /> otherwise.
        /// </returns>
        private bool CanCoalesceTransientAction(IAction action)
        {
            // Short-circuits so that Coalesce is never called on a missing transient action.
            return TransientAction != null && TransientAction.Coalesce(action);
        }

        #region Model Events

        /// <summary>
        /// Occurs if the model is about to be Executed,
        /// Undone or Redone.
        /// </summary>
        public event EventHandler BeforeChanged;

        /// <summary>
        /// Occurs after the model is Executed,
        /// Undone or Redone.
        /// </summary>
        public event EventHandler AfterChanged;

        public bool ShouldClearUndoRedoStacksOnAcquisitionResetActions { get; set; }

        public bool ShouldPerformAfterExecute
        {
            get { return _ShouldPerformAfterExecute; }
            set
            {
                // Setting an unchanged value does not log.
                if (_ShouldPerformAfterExecute == value) return;
                _ShouldPerformAfterExecute = value;
                Activity.LogAction("Set ShouldPerformAfterExecute", _ShouldPerformAfterExecute.ToString(), false);
            }
        }

        #endregion

        #endregion == Internal Operations

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            // Once disposed explicitly, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
