/*
 * Holds keyword entries for a selectable list, groups them by data set, and keeps one shared list
 * of those groups. KeyWordItem carries a key/value pair, an ID fixed at construction and a
 * selection flag. Only IsSelected raises PropertyChanged, so bound views see selection changes but
 * not edits to the other fields. DataSetKeyWordItem owns an observable list of KeyWordItems
 * together with the data set's index and name, and builds shortened display labels from them.
 * LISKeyWordDataSource hands out one lazily created instance whose DataSetList holds those groups,
 * although its public constructor still allows separate instances.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// This KeyWordItem is for display Key word with a  checkbox  an so on .
    /// </summary>
    [Serializable]
    public class KeyWordItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Key, Value and ID come straight from the arguments. DataSetIndex and DataSetName keep
        /// their defaults, 0 and an empty string, until they are set.
        /// </summary>
        public KeyWordItem(string key, string Value,int ID)
        {
            _Key = key;
            _Value = Value;
            _ID = ID;
        }


        private string _Key = "";
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        private string _Value = "";
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                // The event fires after the field is stored, so handlers read the new value. It
                // also fires when the value has not changed.
                OnPropertyChanged("IsSelected");
            }
        }

        private int _DataSetIndex;
        public int DataSetIndex
        {
            get { return _DataSetIndex; }
            set { _DataSetIndex = value; }
        }


        private string _DataSetName =String.Empty;
        public string DataSetName
        {
            get { return _DataSetName; }
            set { _DataSetName = value; }
        }

        private int _ID;
        /// <summary>
        /// There is no setter, so the value given to the constructor is the only one.
        /// </summary>
        public int ID { get { return _ID; } }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    //------------------------------------
    // This DataSetKeyWordItem is for Seperate KeyWordItem according to dataset index
    //---------------------------------
    public class DataSetKeyWordItem
    {
        /// <summary>
        /// These are public fields that back the properties below, so writing them directly has the
        /// same effect as using the properties.
        /// </summary>
        public int _DataSetIndex = 0;
        public string _DataSetName = "";
        /// <summary>
        /// The list starts empty and is filled by the caller.
        /// </summary>
        public ObservableCollection<KeyWordItem> KeyWordItemList = new ObservableCollection<KeyWordItem>();

        public DataSetKeyWordItem(string Name, int Index)
        {
            _DataSetName = Name;
            _DataSetIndex = Index;
        }

        public int DataSetIndex
        {
            get { return _DataSetIndex; }
            set { _DataSetIndex = value; }
        }

        public string DataSetName
        {
            get { return _DataSetName; }
            set { _DataSetName = value; }
        }

        public string DataSetDisplayName
        {
            get
            {
                // The label is the resource text and the one-based index, then " : " and the name.
                // For example, index 0 gives "… 1". A name is kept whole up to 15 characters. A
                // 20-character name is cut to its first 15 characters followed by "...". The name
                // must not be null, because its Length is read directly.
                String name = Model.Properties.Resources.DataSet + " " + (_DataSetIndex + 1);
                if (_DataSetName.Length > 15)
                {
                    name = name + " : " + _DataSetName.Substring(0,15)+"...";
                }
                else
                {
                    name = name + " : " + _DataSetName;
                }
                return name;
            }
        }

         /// <summary>
        /// This String is used for Report Export Form
        /// </summary>
        public string DataSetDisplaySingleName
        {
            get
            {
                // This applies the same 15-character cut as DataSetDisplayName, but without the
                // data set prefix.
                string name = string.Empty;
                if (_DataSetName.Length > 15)
                {
                    name =  _DataSetName.Substring(0, 15) + "...";
                }
                else
                {
                    name =  _DataSetName;
                }
                return name;
            }
        }
    }
    //--------------------------------------------
    // This LISKeyWordDataSource is for Provide resource for LIS Export Form,
    //--------------------------------------------
    public class LISKeyWordDataSource
    {
        public LISKeyWordDataSource()
        {

        }
        /// <summary>
        /// The instance is created on the first GetInstance call, and every later call returns that
        /// same object.
        /// </summary>
        static private LISKeyWordDataSource _Self;
        static public LISKeyWordDataSource GetInstance()
        {
            if (_Self == null)
            {
                _Self = new LISKeyWordDataSource();
            }

            return _Self;
        }
        /// <summary>
        /// This is an instance field, so only lists reached through GetInstance are shared.
        /// </summary>
        public ObservableCollection<DataSetKeyWordItem> DataSetList = new ObservableCollection<DataSetKeyWordItem>();
    }
}
