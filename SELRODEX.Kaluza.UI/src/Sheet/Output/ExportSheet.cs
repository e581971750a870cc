/*
 * Holds one sheet row under an ExportEntry in the export tree: its ID, name and check state, with
 * each change of the check state reported to the parent entry so it can recompute its tri-state
 * value.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    public class ExportSheet:BaseViewModel
    {
        private int _SheetID;
        private String _SheetName;
        private bool _IsExpanded;
        private ExportEntry _Parent;
        private bool _IsSheetChecked = true;
        private bool _IsSelected;
        public bool IsSheetChecked
        {
            get
            { return this._IsSheetChecked; }
            set
            {
                // Parent must be assigned before this changes to a different value, because the
                // change calls _Parent.SetChecked; assigning the current value does nothing at
                // all.
                if (this._IsSheetChecked != value)
                {
                    this._IsSheetChecked = value;
                    _Parent.SetChecked();
                    base.OnPropertyChanged("IsSheetChecked");
                }
            }
        }
        public string DisplayName
        {
            get { return _SheetName; }
            set { _SheetName = value; }
        }
        public int SheetID
        {
            get { return _SheetID; }
            set { _SheetID = value; }
        }

        public ExportEntry Parent
        {
            get { return _Parent; }
            set { _Parent = value;}
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value;}
        }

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
    }
}
