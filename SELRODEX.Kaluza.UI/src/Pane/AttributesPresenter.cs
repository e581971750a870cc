using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections;
using System.ComponentModel;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Base for attribute panes. It reloads from the model on every model change and marks that
    /// reload with Updating.
    /// </summary>
    public abstract class AttributesPresenter : BasePresenter, INotifyPropertyChanged
    {
        #region Model
        /// <summary>
        /// Gets the typed model.
        /// </summary>
        /// <value>The model.</value>
        public AnalysisModel Model { get { return (AnalysisModel)base.Model; } }
        #endregion

        #region CanOperate
        /// <summary>
        /// Gets a value indicating whether [can operate].
        /// </summary>
        /// <value><c>true</c> if [can operate]; otherwise, <c>false</c>.</value>
        protected bool CanOperate
        {
            get
            {
                // Editing is allowed only while linked and with exactly one worklist entry
                // selected; zero or several selected entries disable it.
                return IsMVPLinked && Model.Worklist.SelectedEntryCount == 1;
            }
        }
        #endregion

        #region SelectedEntry
        /// <summary>
        /// Gets the selected entry.
        /// </summary>
        /// <value>The selected entry.</value>
        internal WorklistEntry SelectedEntry
        {
            // Returns null whenever CanOperate is false, so callers must check for null.
            get
            {
                if (!CanOperate)
                {
                    return null;
                }

                return Model.Worklist[Model.Worklist.SelectedEntryIndex];
            }
        }
        #endregion

        #region CurrentDataSetIndex
        /// <summary>
        /// Gets or sets the index of the current data set.
        /// </summary>
        /// <value>The index of the current data set.</value>
        public virtual int CurrentDataSetIndex
        {
            get
            {
                if (!IsMVPLinked)
                {
                    // -1 means no current data set, which is what is returned while the presenter
                    // is unlinked.
                    return -1;
                }

                return CommonUtilities.GetSelectedChildIndex(Model);
            }
            set
            {
                // The current data set is changed through SetSelectedChildIndex, never through
                // this setter.
                throw new NotSupportedException();
            }
        }
        #endregion

        #region GenericDataSets

        public abstract IList GenericDataSets { get; }

        #endregion

        #region IsContainer
        /// <summary>
        /// Gets a value indicating whether this instance is container.
        /// </summary>
        /// <value><c>true</c> if this instance is container; otherwise, <c>false</c>.</value>
        internal bool IsContainer
        {
            get
            {
                // Uses SelectedEntry, so it may only be read while CanOperate is true; otherwise
                // SelectedEntry is null.
                return SelectedEntry.Children.Count > 0;
            }
        }
        #endregion

        #region Updating
        /// <summary>
        /// Gets a value indicating whether this instance is updating.
        /// </summary>
        /// <value><c>true</c> if this instance is updating; otherwise, <c>false</c>.</value>
        public bool Updating { get; private set; }
        #endregion

        #region Methods
        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);
            // Subscribes before the first load so that no model change is missed after linking.
            Model.Changed += new EventHandler<ModelChangedEventArgs>(Model_Changed);
            LoadFromModel();
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // A new delegate for the same method and target still removes the earlier
            // subscription.
            Model.Changed -= new EventHandler<ModelChangedEventArgs>(Model_Changed);
            base.OnUnlinked(e);
        }

        /// <summary>
        /// Loads from model.
        /// </summary>
        protected abstract void LoadFromModel();

        /// <summary>
        /// Handles the Changed event of the Model control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Model_Changed(object sender, ModelChangedEventArgs e)
        {
            try
            {
                // Subclasses can check Updating to tell a reload from user edits. The finally
                // block resets it even if LoadFromModel throws.
                Updating = true;
                LoadFromModel();
            }
            finally
            {
                Updating = false;
            }
        }

        /// <summary>
        /// Determines whether [is selected child index valid] [the specified index].
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public bool IsSelectedChildIndexValid(int index)
        {
            return CommonUtilities.IsSelectedChildIndexValid(Model, index);
        }

        /// <summary>
        /// Sets the index of the selected child.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public bool SetSelectedChildIndex(int index)
        {
            // Invalid indices return false without touching the model.
            if (!IsSelectedChildIndexValid(index))
            {
                return false;
            }
            return CommonUtilities.SetSelectedChildIndex(Model, index);
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="property">The property.</param>
        protected void OnPropertyChanged(string property)
        {
            // The null check skips raising the event when there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
