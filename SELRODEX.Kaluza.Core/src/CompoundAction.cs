using SELRODEX.Kaluza.Core.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides a base class for actions composed of coalesced actions.
    /// </summary>
    [Serializable]
    public class CompoundAction : IAction, IDisposable
    {
        #region Internal State

        /// <summary>
        /// Child actions are kept in insertion order and are owned by this compound action, which
        /// disposes them.
        /// </summary>
        private List<IAction> _Actions = new List<IAction>();
        private string         _Description;
        private bool           Disposed;

        #endregion

        #region Life Cycle

        /// <summary>
        /// Creates a new instance of the <see cref="CompoundAction" /> class.
        /// </summary>
        /// <param name="description">
        /// Description of the compound action.
        /// </param>
        public CompoundAction(string description)
        {
            _Description = description;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CompoundAction" /> class.
        /// </summary>
        /// <param name="description">
        /// Description of the compound action.
        /// </param>
        /// <param name="action">
        /// The action to add initially to the compound action.
        /// </param>
        public CompoundAction(string description, IAction action)
            : this(description)
        {
            Add(action);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CompoundAction" /> class.
        /// </summary>
        /// <param name="description">
        /// Description of the compound action.
        /// </param>
        /// <param name="actions">
        /// A list of <see cref="IAction" /> objects to add initially 
        /// to the compound action.
        /// </param>
        public CompoundAction(string description, IEnumerable<IAction> actions)
            : this(description)
        {
            AddRange(actions);
        }

        /// <summary>
        /// Releases the resources owned by this object.
        /// </summary>
        ~CompoundAction()
        {
            Dispose(false);
        }

        #endregion

        #region Object Model

        /// <summary>
        /// Adds an action to the compound action.
        /// </summary>
        /// <param name="action">
        /// The action to add.
        /// </param>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="action" /> is <see langword="null" />.
        /// </exception>
        public void Add(IAction action)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("CompoundAction");

            if (action == null)
                throw new ArgumentNullException("action");

            // All children whose selection is set must share one presenter. Children with a null
            // selection pass the check on either side.
            if (_Actions.Count > 0 && action.Selection != null)
            {
                foreach (IAction a in _Actions)
                {
                    // Presenters are compared by reference, not with IsSameSelection.
                    if (a.Selection != null && a.Selection.Presenter != action.Selection.Presenter)
                        throw new ArgumentException("Actions in a compound action must operate on the same presenter.", "action");
                }
            }

            _Actions.Add(action);
        }

        /// <summary>
        /// Adds a range of actions to the compound action.
        /// </summary>
        /// <param name="actions">
        /// A list of <see cref="IAction" /> objects to add to the compound action.
        /// </param>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="actions" /> is <see langword="null" />.
        /// </exception>
        public void AddRange(IEnumerable<IAction> actions)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("CompoundAction");

            if (actions == null)
                throw new ArgumentNullException("actions");

            // Actions are added one by one. If a later one fails the presenter check, the earlier
            // ones stay added.
            foreach (IAction action in actions)
            {
                Add(action);
            }
        }

        #endregion

        #region IAction Interface

        /// <summary>
        /// Gets the list of actions in this compound action.
        /// </summary>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public IList<IAction> Actions
        {
            get 
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("CompoundAction");

                // A read-only wrapper over the live list: it reflects later Add calls but cannot
                // be used to change the list.
                return _Actions.AsReadOnly(); 
            }
        }

        /// <summary>
        /// Gets the selection associated with this action.
        /// </summary>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public ISelection Selection
        {
            get 
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("CompoundAction");

                // The first child represents the whole compound; its selection may be null even
                // when later children have one.
                return _Actions.Count == 0 ? null : _Actions[0].Selection; 
            }
        }

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This value can be used by models and user interfaces to provide user-friendly 
        /// descriptions about what this action does.
        /// </para>
        /// <para>
        /// The description should be a string that is applicable as human-readable 
        /// sentence following words such as "Redo" or "Undo". To emphasize sentence beginnings,
        /// the first letter in this text should be capitalized, unless the sentence begins 
        /// with a lower-case-only term.
        /// </para>
        /// </remarks>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public string Description
        {
            get 
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("CompoundAction");

                return _Description; 
            }
        }

        /// <summary>
        /// Performs the action.
        /// </summary>
        /// <param name="model">
        /// The model on which to perform the action.
        /// </param>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="model" /> is <see langword="null" />.
        /// </exception>
        public void Perform(IModel model)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("CompoundAction");

            if (model == null)
                throw new ArgumentNullException("model");

            // Null for models that do not derive from BaseModel; the hooks are then skipped.
            BaseModel bModel = model as BaseModel;

            Activity.WithActivity("Action", delegate
            {
                try
                {
                    foreach (IAction action in _Actions)
                    {
                        // Inform the model that it is about to run. This is to ensure that
                        // all child actions are processed the same way from the model and
                        // from the front end
                        if (bModel != null) bModel.BeforeExecuteAction(action);

                        // Children run in insertion order. An exception stops the rest, and the
                        // children that already ran are not rolled back here.
                        action.Perform(model);

                        if (bModel != null) bModel.AfterExecuteAction(action);

                        // The first canceled child stops the sequence and cancels the whole
                        // compound.
                        if (action.IsCanceled)
                        {
                            IsCanceled = true;
                            break;
                        }
                    }
                }
                finally
                {
                    // Logged in finally, like BaseAction, so failures are recorded with the cancel
                    // state.
                    Activity.LogAction(this.GetType().Name, this.Description, this.IsCanceled);
                }
            });
        }

        /// <summary>
        /// Coalesces adjacent actions when possible.
        /// </summary>
        /// <param name="action">
        /// The action to be coalesced with this one. After the call, if coalesced, that
        /// action is no longer valid and any references to it should be cleared.
        /// </param>
        /// <returns>
        /// <see langword="true" /> to indicate that the action was coalesced or 
        /// <see langword="false"/> otherwise.
        /// </returns>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public virtual bool Coalesce(IAction action)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("CompoundAction");

            // Compounds never merge with later actions unless a subclass overrides this.
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the action can be undone.
        /// </summary>
        /// <exception cref="T:System.ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public virtual bool CanUndo
        {
            get 
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("CompoundAction");

                // Undoable if any child is undoable. An empty compound is not undoable and is kept
                // as the transient action.
                foreach (IAction action in _Actions)
                {
                    if (action.CanUndo)
                        return true;
                }
                return false; 
            }
        }

        /// <summary>
        /// Gets a value indicating whether the action was or should be canceled.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets a value indicating whether the action modifies a worklist entry.
        /// </summary>
        public virtual bool ModifiesWorklistEntry
        {
            // Unlike BaseAction, compounds report no worklist change by default.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the ModifyWorklistEntry operation should
        /// ignore the selection of this action.
        /// </summary>
        public virtual bool ModifyWorklistEntryIgnoresActionSelection
        {
            get { return false; }
        }

        /// <summary>
        /// Not used by compound actions since its inner actions are prepared individually.
        /// </summary>
        public virtual bool SkipsProtocolSynchronization
        {
            get { return false; }
        }

        #endregion

        #region Dispose Behavior

        /// <summary>
        /// Releases the resources owned by the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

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
                // Dispose of each action in the order of the collection.
                int ii = _Actions.Count;
                // Walks backwards so RemoveAt never shifts the indexes still to be visited.
                // Children are disposed in reverse order of addition.
                while (ii-- > 0)
                {
                    IAction action = _Actions[ii];
                    // Each child is removed before it is disposed, so an exception from Dispose
                    // never leaves a disposed child in the list.
                    _Actions.RemoveAt(ii);
                    action.Dispose();
                }
            }

            // Also set on the finalizer path, where the children are left alone because they may
            // already have been finalized.
            Disposed = true;
        }

        /// <summary>
        /// Gets a value indicating whether the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return Disposed; }
        }

        #endregion
    }
}
