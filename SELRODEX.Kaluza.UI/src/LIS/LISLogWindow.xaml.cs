/*
 * Shows the LIS log in two grids, one for command info records and one for error records, through
 * a LISLogWindowPresenter set as DataContext. On construction it takes the LISLog singleton,
 * registers a callback for each record kind and asks it to read, and each callback converts the
 * records into display items and replaces the presenter's list. Selecting an error row builds the
 * detail text, and the clear button deletes the stored log and empties every bound value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using SELRODEX.LISLib.Log;
using System.Text;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// Interaction logic for LISLogWindow.xaml
    /// </summary>
    public partial class LISLogWindow : AdvWindow
    {
        private LISLogWindowPresenter _LogPresenter;
        private SELRODEX.LISLib.Log.LISLog _logDataBaseInstance;
        public LISLogWindow()
        {
            InitializeComponent();
            Init();
        }
        private void Init()
        {
            _logDataBaseInstance = SELRODEX.LISLib.Log.LISLog.GetInstance();
            _LogPresenter = new LISLogWindowPresenter();
            DataContext = _LogPresenter;
            LoadLogDatabase();
        }
        private void LoadLogDatabase()
        {
            // Each handler is set just before its matching Read call. The handlers are the only
            // place that fills the presenter's lists.
            _logDataBaseInstance.InfoRecordChanged = this.InfoRecordChanged;
            _logDataBaseInstance.ReadInfo();
            _logDataBaseInstance.ErrorRecordChanged = this.ErrorRecordChanged;
            _logDataBaseInstance.ReadError();            
        }
        private void InfoRecordChanged(List<LogInfoRecord> records)
        {
            List<InfoItem> infoList = new List<InfoItem>();
            foreach (LogInfoRecord info in records)
            {
                InfoItem item = new InfoItem();
                // Record times are stored as Int64, and the log instance converts them to DateTime
                // for display.
                item.Time = _logDataBaseInstance.Int64ToDateTime(info.Time);
                item.LISCode = info.Liscode;
                item.SampleID = info.Sampleid;
                item.MessageID = info.Controlid;
                item.ItemContent = info.Item;
                item.Type = info.Type;
                // The elapsed time is shown as text with its unit, for example 120 becomes
                // "120ms".
                item.ElaspedTime = string.Format("{0}ms", info.Eslapedtime);
                // A status of 0 shows the success text. Any other value, such as 1 or -1, shows
                // the failure text.
                item.Status = (info.Status == 0 ? Properties.Resources.LIS_Log_Window_Success_Status : Properties.Resources.LIS_Log_Window_Failure_Status);
                infoList.Add(item);
            }
            // A new list is assigned each time, because the presenter raises PropertyChanged only
            // when the property is set, not when items are added.
            _LogPresenter.InfoList = infoList;      
        }
        private void ErrorRecordChanged(List<LogErrorRecord> records)
        {
            List<ErrorItem> errorList = new List<ErrorItem>();
            foreach (LogErrorRecord info in records)
            {
                ErrorItem item = new ErrorItem();
                item.Time = _logDataBaseInstance.Int64ToDateTime(info.Time);
                item.SampleID = info.Sampleid;
                item.MessageID = info.Controlid;
                item.Description = info.Description;
                item.Detail = info.Details;
                item.MessageText = info.Messagetext;
                errorList.Add(item);
            }
            _LogPresenter.ErrorList = errorList;  
        }        

        private void dgError_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Microsoft.Windows.Controls.DataGrid errorGrid = e.Source as Microsoft.Windows.Controls.DataGrid;
            // If no row is current, the method returns and the detail pane keeps its previous
            // text.
            ErrorItem currentItem = errorGrid.CurrentItem as ErrorItem;
            StringBuilder textBuilder = new StringBuilder();
            if(null == currentItem)
            {
                return;
            }
            // The text is Detail on one line, then a message heading and MessageText. Either part
            // is left out when empty, so with both empty the pane becomes an empty string.
            if(!string.IsNullOrEmpty(currentItem.Detail))
            {
                textBuilder.AppendLine(currentItem.Detail);
            }
            if(!string.IsNullOrEmpty(currentItem.MessageText))
            {
                textBuilder.AppendLine(Properties.Resources.LISLOG_ERROR_Message);
                textBuilder.AppendLine(currentItem.MessageText);
            }
            _LogPresenter.DetailContent = textBuilder.ToString();
        }

        private void _ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            // The stored log is deleted first, then the lists are set to null and the detail is
            // cleared, so the grids and pane show nothing.
            LISLog.DeleteLog();
            _LogPresenter.InfoList = null;            
            _LogPresenter.DetailContent = string.Empty;
            _LogPresenter.ErrorList = null;
        }
    }
}
