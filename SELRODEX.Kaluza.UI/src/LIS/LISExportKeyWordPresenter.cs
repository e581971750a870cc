/*
 * Builds and manages the FCS keyword lists shown for LIS export, keeping them in the DataSetList
 * of the LISKeyWordDataSource obtained from GetInstance. LoadData reads the current worklist
 * entry, creates one DataSetKeyWordItem per data set reference and fills each one through
 * LoadKeyWords from LISKeyWordService. The view then picks a data set through SelectDataSetIndex
 * and toggles IsSelected on keyword items. GetSelectKeyWord gathers the checked items from every
 * data set, and AddToLISPreview passes them to the export item. Members that index by
 * SelectDataSetIndex need it to be a valid position in DataSetList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SELRODEX.Kaluza.UI.LIS
{
    public class LISExportKeyWordPresenter
    {
        #region Properties and Constructor

        private int _SelectDataSetIndex;

        private AnalysisModel _Model;
        private LISExportItem _ExportItem;
        /// <summary>
        /// All data set and keyword state is read from and written to this source's DataSetList;
        /// the presenter itself keeps only the selected index.
        /// </summary>
        private LISKeyWordDataSource _Source = LISKeyWordDataSource.GetInstance();

        public LISExportKeyWordPresenter(AnalysisModel model, LISExportItem exportItem)
        {
            _Model = model;
            _ExportItem = exportItem;
        }
        #endregion

        #region Method

        public void LoadData()
        {
            WorklistEntry entry = LISUtilities.GetCurrentWorklistEntry(_Model);
            if (null == entry)
            {
                return;
            }

            // Appends to DataSetList without clearing it, so ClearData must run before a reload or
            // every data set appears twice.
            List<DataSetRef> datasetlist = entry.Protocol.DataSetRefs.ToList();
            for (int i = 0; i < datasetlist.Count; i++)
            {
                DataSetRef dataSetRef = datasetlist[i];
                string datasetname = dataSetRef.DataSet.Name;
                int index = dataSetRef.Index;
                DataSetKeyWordItem dataset = new DataSetKeyWordItem(datasetname, index);

                // The data set's Index is passed on so the keyword service reads that data set's
                // values and each item records which data set it came from.
                LoadKeyWords(dataset, dataSetRef.Index, datasetname);
                _Source.DataSetList.Add(dataset);
            }
        }

        public void ClearData()
        {
            _Source.DataSetList.Clear();
        }
        
        public void LoadKeyWords(DataSetKeyWordItem parent, int datasetIndex, string datasetname)
        {           
            WorklistEntry entry = LISUtilities.GetCurrentWorklistEntry(_Model);
            if (null == entry)
            {
                return;
            }
            LISKeyWordService keyWordService = new LISKeyWordService();
            Dictionary<string, string> keyWordDic = keyWordService.GetAllFcsKeywordValue(entry, datasetIndex);

            // IDs restart at 0 for every data set; for example, keywords loaded in order A, B, C
            // get IDs 0, 1, 2, so an ID is unique only within one data set.
            int id = 0;
            foreach (KeyValuePair<string, string> keyWordPair in keyWordDic)
            {
                string key = keyWordPair.Key;
                string value = keyWordPair.Value;
                KeyWordItem keyWordItem = new KeyWordItem(key, value, id++);
                keyWordItem.DataSetIndex = datasetIndex;
                keyWordItem.DataSetName = datasetname;
                parent.KeyWordItemList.Add(keyWordItem);
            }
        }

        public KeyWordItem GetKeyWordItem(int ID)
        {
            // Searches only the selected data set, which matches the per-data-set IDs from
            // LoadKeyWords, and returns null when no item has that ID.
            KeyWordItem result = _Source.DataSetList[this.SelectDataSetIndex].KeyWordItemList.FirstOrDefault(
                it =>{return it.ID == ID;});
            return result;
        }

        public List<KeyWordItem> GetSelectKeyWord()
        {
            List<KeyWordItem> template = new List<KeyWordItem>();

            // Items come out in data set order and, within each data set, in keyword load order.
            foreach (DataSetKeyWordItem dataset in _Source.DataSetList)
            {
                foreach (KeyWordItem eachItem in dataset.KeyWordItemList)
                {
                    if (eachItem.IsSelected)
                    {
                        template.Add(eachItem);
                    }
                }
            }

            return template;
        }

        /// <summary>
        /// Force this value to all key words of the selected data set
        /// </summary>
        /// <param name="select">True or False</param>
        public void SetAllSelectKeyWords(bool select)
        {
            DataSetKeyWordItem datasetkeyword = _Source.DataSetList[this.SelectDataSetIndex];
            foreach (KeyWordItem eachItem in datasetkeyword.KeyWordItemList)
            {
                eachItem.IsSelected = select;
            }
        }

        /// <summary>
        /// Unlike SetAllSelectKeyWords, this clears selections in every data set, not only the
        /// selected one.
        /// </summary>
        public void UncheckAllKeyWord()
        {
            foreach(DataSetKeyWordItem datasetkeyword in _Source.DataSetList)
            {
                foreach (KeyWordItem eachItem in datasetkeyword.KeyWordItemList)
                {
                    eachItem.IsSelected = false;
                }
            }
        }

        public void AddToLISPreview(List<KeyWordItem> keywordlist)
        {
            string description;
            string valueText;
            foreach(KeyWordItem keyWordItem in keywordlist)
            {
                #region Add to Preview

                // The description is built from the data set name and key stored on the item by
                // LoadKeyWords, so items from different data sets can be added in one call.
                description = LISUtilities.BuildKeyWordDescription(keyWordItem.DataSetName, keyWordItem.Key);
                valueText = keyWordItem.Value;

                _ExportItem.AddKeyWord(description, valueText, keyWordItem);
                #endregion
            }
        }

        #endregion

        #region Presenter

        public int SelectDataSetIndex
        {
            set { _SelectDataSetIndex = value; }
            get { return _SelectDataSetIndex; }
        }

        public bool IsSingleDataSet
        {
            get
            {
                // True only when exactly one data set is loaded; an empty list gives false.
                if (1 != _Source.DataSetList.Count)
                {
                    return false;
                }
                return true;
            }
        }

        public string SingleDataSetName
        {
            get
            {
                return _Source.DataSetList[this.SelectDataSetIndex].DataSetDisplaySingleName;
            }
        }

        public string SelectDataSetName
        {
            get
            {
                return _Source.DataSetList[this.SelectDataSetIndex].DataSetName;
            }
        }

        public ObservableCollection<DataSetKeyWordItem> DataSetKeyWordList
        {
            get { return _Source.DataSetList; }
        }

        public ObservableCollection<KeyWordItem> KeyWordItemList
        {
            get { return _Source.DataSetList[this.SelectDataSetIndex].KeyWordItemList; }
        }

        #endregion
    }
}
