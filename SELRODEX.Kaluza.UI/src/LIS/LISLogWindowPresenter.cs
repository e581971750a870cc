/*
 * Holds the values the LIS log window binds to: the info list, the error list and the detail text
 * for the selected error. Each setter raises PropertyChanged with the property's name. InfoItem
 * and ErrorItem are plain holders that the window fills from log records, one per record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// The window is the only writer of these properties in this code, and it always replaces whole
    /// values rather than changing them in place.
    /// </summary>
    public class LISLogWindowPresenter : INotifyPropertyChanged
    {        
        #region Field

        private List<InfoItem> _InfoList;
        private List<ErrorItem> _ErrorList;
        private string _DetailContent;
        #endregion

        #region Property

        public string DetailContent
        {
            get { return _DetailContent; }
            set
            {
                // The event is raised on every set, even when the value is unchanged.
                _DetailContent = value;
                OnChanged("DetailContent");
            }
        }

        public List<ErrorItem> ErrorList
        {
            get { return _ErrorList; }
            set
            {
                // Null is accepted and is what the clear button assigns. Items added to an
                // existing List<T> raise no event, so callers must assign a new list to refresh
                // the grid.
                _ErrorList = value;
                OnChanged("ErrorList");
            }
        }

        public List<InfoItem> InfoList
        {
            get { return _InfoList; }
            set
            {
                _InfoList = value;
                OnChanged("InfoList");
            }
        }
        #endregion
       


        #region INotifyPropertyChanged Methods

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string passed in must match the property name exactly, or a binding on that property
        /// will not refresh.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// 记录LIS中的命令的执行情况
    /// </summary>
    public class InfoItem
    {
        #region Field

        /// <summary>
        /// None of these properties raises PropertyChanged, so a value changed after the item is
        /// bound is not shown in the grid.
        /// </summary>
        private DateTime _Time;
        private string _LISCode;
        private string _SampleID;
        private string _MessageID;
        private string _ItemContent;
        private string _Type;
        /// <summary>
        /// Holds display text with its unit already added, such as "120ms", not a number.
        /// </summary>
        private string _ElaspedTime;
        /// <summary>
        /// Holds the localized success or failure text, not the numeric status code from the log
        /// record.
        /// </summary>
        private string _Status;        
        #endregion

        #region Property

        public DateTime Time
        {
            get { return _Time; }
            set { _Time = value; }
        }

        public string LISCode
        {
            get { return _LISCode; }
            set { _LISCode = value; }
        }

        public string SampleID
        {
            get { return _SampleID; }
            set { _SampleID = value; }
        }

        public string MessageID
        {
            get { return _MessageID; }
            set { _MessageID = value; }
        }

        public string ItemContent
        {
            get { return _ItemContent; }
            set { _ItemContent = value; }
        }

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string ElaspedTime
        {
            get { return _ElaspedTime; }
            set { _ElaspedTime = value; }
        }
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        #endregion
    }

    /// <summary>
    /// LIS使用过程中发生错误时（LOG 与 数据 采集 和 LIS消息处理  软件报错）
    /// </summary>
    public class ErrorItem
    {
         #region Field

        private DateTime _Time;
        private string _SampleID;
        private string _MessageID;
        private string _Description;
        /// <summary>
        /// Detail and MessageText are joined into the detail pane when the row is selected.
        /// MessageText is shown under a heading, and an empty one is left out.
        /// </summary>
        private string _Detail;
        private string _MessageText;
        #endregion

        #region Property

        public DateTime Time
        {
            get { return _Time; }
            set { _Time = value; }
        }
        public string SampleID
        {
            get { return _SampleID; }
            set { _SampleID = value; }
        }

        public string MessageID
        {
            get { return _MessageID; }
            set { _MessageID = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string Detail
        {
            get { return _Detail; }
            set { _Detail = value; }
        }
        public string MessageText
        {
            get { return _MessageText; }
            set { _MessageText = value; }
        }
        #endregion
    }
}
