using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides event args for handling <see cref="IModel.Changed" /> events.
    /// </summary>
    public class ModelChangedEventArgs : EventArgs
    {
        #region Internal State

        private ISelection _Selection;

        #endregion

        #region Life Cycle

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ModelChangedEventArgs" />
        /// class.
        /// </summary>
        /// <param name="selection">
        /// The selection associated with the model change event.
        /// </param>
        public ModelChangedEventArgs(ISelection selection) :
            this(selection, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ModelChangedEventArgs" />
        /// class.
        /// </summary>
        /// <param name="selection">
        /// The selection associated with the model change event.
        /// </param>
        /// <param name="canCancel">
        /// <see langword="true" /> if the action causing this event can be canceled or
        /// <see langword="false" /> otherwise.
        /// </param>
        public ModelChangedEventArgs(ISelection selection, bool canCancel)
        {
            // The selection may be null; the model passes along whatever the action supplied.
            _Selection = selection;
            // Only the execute path creates cancellable args. Abort, undo and redo notifications
            // cannot be canceled.
            CanCancel = canCancel;
        }

        #endregion

        #region Object Model

        /// <summary>
        /// Gets the selection associated with this event.
        /// </summary>
        public ISelection Selection
        {
            get { return _Selection; }
        }

        /// <summary>
        /// Gets a value indicating whether the event can be canceled.
        /// </summary>
        public bool CanCancel { get; private set; }

        /// <summary>
        /// Gets and sets a value indicating whether the event was
        /// canceled.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the AfterChanged
        /// event should be sent from within the PerformChange method.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the AfterChanged event should be
        /// sent from within the PerformChange method or <see langword="false"/>
        /// if the code will send it.
        /// </value>
        public bool TriggerAfterChanged 
        {
            get { return _TriggerAfterChanged; }
            set { _TriggerAfterChanged = value; }
        }
        /// <summary>
        /// Defaults to true, so PerformChange sends AfterChanged unless the caller turns it off.
        /// </summary>
        private bool _TriggerAfterChanged = true;

        #endregion
    }
}
