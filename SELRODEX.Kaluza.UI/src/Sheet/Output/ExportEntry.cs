/*
 * Models one worklist entry as a tri-state checkbox node over its ExportSheet children for the
 * export tree. Checking or unchecking the entry pushes the value down to every child through
 * SetChild. Each child change calls back into SetChecked, which recomputes the entry state from
 * ChildrenStatus as true, false, or null for a mixed set. The isUpateing flag breaks that loop
 * while the entry writes to its children, and every real change of IsDataSetChecked raises
 * DataSetChecked and a property-change notification.
 */
using System;
using System.Collections.ObjectModel;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    public enum ChildStatus
    {
        Allchecked,
        Nonechecked,
        Partchecked
    }
    public class ExportEntry : BaseViewModel
    {
        public event EventHandler DataSetChecked;
        /// <summary>
        /// Starts checked, matching the default of ExportSheet.IsSheetChecked, so a freshly built
        /// entry and its children agree.
        /// </summary>
        private bool? _IsDataSetChecked=true;
        public bool? IsDataSetChecked
        {
            get
            { return this._IsDataSetChecked; }
            set
            {
                // Only a real change propagates: children are updated first, and only then do
                // listeners see the final state; setting null leaves each child as it is because
                // SetChild falls back to the child's own value.
                if (this._IsDataSetChecked != value)
                {
                    this._IsDataSetChecked = value;
                    SetChild();
                    this.DataSetChecked(this,EventArgs.Empty);
                    base.OnPropertyChanged("IsDataSetChecked");
                }
            }
        }
        private Boolean _IsExpanded;
        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                _IsExpanded = value;
            }
        }

        public string DisplayName
        {
            get { return _EntryName; }
            set { _EntryName = value; }
        }

        public Guid WorklistEntryId
        {
            get { return _WorklistEntryId; }
            set { _WorklistEntryId = value;}
        }

        private Guid _WorklistEntryId;
        private string _EntryName;
        private ObservableCollection<ExportSheet> _Children=new ObservableCollection<ExportSheet>();
        public ObservableCollection<ExportSheet> Children
        {
            get { return _Children; }
        }
        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; }
        }
        /// <summary>
        /// Works in two passes. The first looks for any checked child and returns Nonechecked if
        /// there is none, which includes an empty list; the second downgrades to Partchecked at the
        /// first unchecked child. For checks [true, false] the first pass gives Partchecked and the
        /// second goes Allchecked, then Partchecked; for [true, true] it ends Allchecked.
        /// </summary>
        public ChildStatus ChildrenStatus()
        {
            ChildStatus Status = ChildStatus.Nonechecked;
            foreach (var child in this.Children)
            {
                if (!child.IsSheetChecked)
                {
                    Status = ChildStatus.Nonechecked;
                }
                else
                {
                    Status = ChildStatus.Partchecked;
                    break;
                }
            }
            if (Status == ChildStatus.Nonechecked)
            {
                return Status;
            }
            foreach (var child in this.Children)
            {
                if (child.IsSheetChecked)
                {
                    Status = ChildStatus.Allchecked;
                }
                else
                {
                    Status = ChildStatus.Partchecked;
                    break;
                }
            }
            return Status;
        }

        private void SetChild()
        {
            // While this is set, the child setters' calls to SetChecked return at once; otherwise
            // the first child written would make the entry recompute its state from a half-updated
            // list and overwrite the value being applied.
            isUpateing = true;
            foreach (var child in this.Children)
            {
                child.IsSheetChecked = this._IsDataSetChecked??child.IsSheetChecked;
            }
            isUpateing = false;
        }

	    private bool isUpateing = false;
        public void SetChecked()
        {
            if (isUpateing)
                return;
            ChildStatus Status = ChildrenStatus();
            switch (Status)
            {
                case ChildStatus.Allchecked:
                    this.IsDataSetChecked = true;
                    break;
                case ChildStatus.Nonechecked:
                    this.IsDataSetChecked = false;
                    break;
                case ChildStatus.Partchecked:
                    this.IsDataSetChecked = null;
                    break;
            }
        }
    }
}
