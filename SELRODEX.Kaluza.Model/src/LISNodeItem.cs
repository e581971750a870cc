/*
 * Represents one item in an export list. Channel, Description and Value raise PropertyChanged
 * whenever they are set. The item also carries an ID fixed at construction, a sheet node ID, and
 * links to the statistic item or keyword item it came from. LISItemType tags which kind of item it
 * is, and Type turns that tag into localized display text.
 */
using System;
using System.ComponentModel;


namespace SELRODEX.Kaluza.Model
{
    public class LISNodeItem : INotifyPropertyChanged
    {

        /// <summary>
        /// The constructor writes the backing fields directly, so no PropertyChanged events fire
        /// during construction. ID can only be set here.
        /// </summary>
        public LISNodeItem(string Channel, string Description, String Value,int id)
        {
            _Channel = Channel;
            _Description = Description;
            _Value = Value;
            _ID = id;
        }

        /// <summary>
        /// This leaves the strings empty, ID at 0, both sources null and LISItemType at the enum's
        /// default value.
        /// </summary>
        public LISNodeItem()
        {
        }

        private string _Channel = "";
        public String Channel
        {
            get { return _Channel; }

            // Every set raises the event, even when the value has not changed.
            set  {
                _Channel = value;
                OnPropertyChanged("Channel");
            }
        }
        private string _Description = "";
        public String Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _Value = "";
        public String Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                OnPropertyChanged("Value");
            }
        }

        private int _ID;
        public int ID
        {
            get { return _ID; }
        }

        private int _LISSheetItemNodeID;
        public int LISSheetItemNodeID
        {
            get { return _LISSheetItemNodeID; }
            set { _LISSheetItemNodeID = value; }
        }

        private SelectStatisticItem _LISStatisticItemSource;
        /// <summary>
        /// Neither source setter raises PropertyChanged or changes LISItemType, so the caller keeps
        /// the tag and the filled-in source consistent.
        /// </summary>
        public SelectStatisticItem LISStatisticItemSource
        {
            get { return _LISStatisticItemSource; }
            set { _LISStatisticItemSource = value; }
        }

        private KeyWordItem _LISKeyWordItemSource;
        public KeyWordItem LISKeyWordItemSource
        {
            get { return _LISKeyWordItemSource; }
            set { _LISKeyWordItemSource = value; }
        }

        private ItemType _LISItemType;
        public ItemType LISItemType
        {
            get { return _LISItemType; }
            set { _LISItemType = value; }
        }

        public string Type
        {
            // Type is computed on every read, and no event announces a change to it when
            // LISItemType changes.
            get
            {
                string name = "";
                // Any ItemType value that is not listed below falls through and yields an empty
                // string.
                switch (_LISItemType)
                {
                    case ItemType.StatisticItem:
                        name = Model.Properties.Resources.LIS_ExportItemType_Statistic;
                        break;
                    case ItemType.KeyWordItem:
                        name = Model.Properties.Resources.LIS_ExportItemType_KeyWord;
                        break;
                    case ItemType.Information:
                        name = Model.Properties.Resources.LIS_ExportItemType_Information;
                        break;
                }
                return name;
            }
        }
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
}
