namespace SELRODEX.Kaluza.UI.Common.Controls
{
    using System.ComponentModel;

    /// <summary>
    /// Used by both MarkerTreeView and ManageMarkersWindow.
    /// </summary>
    public class Node : INotifyPropertyChanged
    {
        /// <summary>
        /// Bindable item that raises change notifications for its title and selection state.
        /// </summary>
        private string _title;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class.
        /// </summary>
        /// <param name="title">The title of the node.</param>
        public Node(string title)
        {
            // Goes through the setter, but nothing can be subscribed yet, so no event reaches
            // anyone.
            this.Title = title;
        }

        /// <summary>
        /// A notification triggered once I need to notify the ViewModel about the changes to the title.
        /// </summary>
        public string Title
        {
            get { return this._title; }
            set
            {
                // The event is raised on every set, even when the value is unchanged.
                this._title = value;
                this.NotifyPropertyChanged("Title");
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // The event is raised on every set, even when the value is unchanged.
                this._isSelected = value;
                this.NotifyPropertyChanged("IsSelected");
            }
        }


        /// <summary>
        /// Trapping changes of the selection and notifying the parent.
        /// </summary>
        /// <param name="propertyName">The name of the property for which there is change(s).</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
