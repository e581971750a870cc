#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

#endregion

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Represents the base representation of an activity.
    /// </summary>
    public class BaseActivity : IActivity, IDisposable
    {

        /// <summary>
        /// Gets the model.
        /// </summary>
        public IModel Model { get; protected set; }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public IView View { get; protected set; }

        /// <summary>
        /// Gets the presenter.
        /// </summary>
        public IPresenter Presenter { get; protected set; }
        /// <summary>
        /// Gets the name of the activity for display in the application ribbon.
        /// </summary>
        public virtual string DisplayName { get { return string.Empty; } }

        /// <summary>
        /// Gets application menu of the activity.
        /// </summary>
        public virtual IEnumerable<object> ApplicationMenuItems
        {
            get { return null; }
        }

        /// <summary>
        /// Gets Most-Recently-Used items for the activity.
        /// </summary>
        private MruManager _MruManager = new MruManager();
        public virtual IList<string> MruMenuItems
        {
            get { return _MruManager.Mru; }
        }

        public virtual ICommand MruCommand
        {
            get { return null; }
        }

        /// <summary>
        /// Gets context menu of the activity.
        /// </summary>
        public virtual IEnumerable<object> QatMenuItems
        {
           get { return null; }
        }

        /// <summary>
        /// Save the state for the activity.
        /// </summary>
        public virtual void SaveState()
        {
        }

        /// <summary>
        /// Load the state for the activity.
        /// </summary>
        public virtual void LoadState()
        {
        }

        public ComputeEngineNotifierProxy ComputeEngineNotifierProxy { get; set; }
        public MruManager MruManager { get { return _MruManager; } }
        public virtual void Activate(Window mainWindow)
        {
        }
        public virtual void Deactivate(Window mainWindow)
        {
        }
        public virtual void HandleActivitySelectionError(KaluzaException ex)
        {
        }
        /// <summary>
        /// The base yields no concerns, so an activity closes without prompting unless a subclass
        /// adds some.
        /// </summary>
        public virtual IEnumerable<ActivityCloseConcern> CloseConcerns()
        {
            yield break;
        }
        /// <summary>
        /// Closing is refused by default, so subclasses must override this to allow it.
        /// </summary>
        public virtual bool AllowsActivityClose { get { return false; } }


        #region IDisposable Members
        /// <summary>
        /// Use C# destructor syntax for finalization code.
        /// This destructor will run only if the Dispose method does not get called.
        /// It gives your base class the opportunity to finalize.
        /// Do not provide destructors in types derived from this class.
        /// </summary>
        ~BaseActivity()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal for readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            // Always use SuppressFinalize() in case a subclass
            // of this type implements a finalizer.
            Dispose(true);
            // Prevents the finalizer from running again once the object has been disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlinks the view from the presenter, then disposes the view, the notifier proxy and the
        /// model, in that order, and drops the presenter.
        /// </summary>
        protected void DisposeLinkedParts()
        {
            Factory.Unlink(View, Presenter);

            if (View != null)
            {
                ((IDisposable)View).Dispose();
                View = null;
            }

            if (ComputeEngineNotifierProxy != null)
            {
                ComputeEngineNotifierProxy.Dispose();
                ComputeEngineNotifierProxy = null;
            }

            if (Model != null)
            {
                ((IDisposable)Model).Dispose();
                Model = null;
            }

            Presenter = null;
        }

        /// <summary>
        /// If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed.
        /// If disposing equals false, the method has been called by the runtime from inside the finalizer and you should not reference other objects.
        /// Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // References are dropped only when called from Dispose and never from the finalizer,
            // since other objects may already be finalized by then.
            if (disposing)
            {
                // Dispose managed resources.
                this.Model = null;
                Presenter = null;
                View = null;
            }
        }
        #endregion
    }
}
