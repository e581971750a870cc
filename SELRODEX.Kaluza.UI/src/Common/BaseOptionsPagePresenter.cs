using System;
using System.Linq.Expressions;
using System.ComponentModel;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Base for one page of the options dialog: a category name, apply and restore-defaults
    /// actions, and an error flag.
    /// </summary>
    public abstract class BaseOptionsPagePresenter : BaseOptionsPresenter, INotifyPropertyChanged
    {
        public abstract string CategoryName { get; }

        public abstract void Apply();

        public abstract void RestoreDefaults();

        public virtual bool HasErrors { get { return false; } }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnChanged()
        {
            if (this.PropertyChanged != null)
            {
                // An empty property name tells WPF bindings that every property may have changed,
                // so one call refreshes the whole page.
                this.PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Keeps the array free of duplicates: if the new value already sits in another slot, that
        /// slot receives the old value. For example, setting index 0 of [A,B,C] to C gives [C,B,A].
        /// Returns false and changes nothing when the value is already there.
        /// </summary>
        protected static bool SetAndSwap<T>(T[] array, int index, T value)
        {
            if (!Object.Equals(array[index], value))
            {
                //first find the index that holds the new value, so we can swap if found
                //if not found, firstIdx == -1 and then we don't have to swap anything
                int firstIdx = array.FirstIndex(val => Object.Equals(val, value));

                if (firstIdx >= 0 && firstIdx < array.Length)
                {
                    array[firstIdx] = array[index];
                }

                array[index] = value;

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
