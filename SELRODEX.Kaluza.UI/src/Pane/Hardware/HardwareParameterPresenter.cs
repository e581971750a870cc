/*
 * Keeps one ParametersHardwareDataSet per child of the selected entry, or a single one when the
 * entry is not a container, and fills the view's parameter list from the data set at
 * CurrentDataSetIndex. LoadFromModel drives the flow: it rebuilds or refreshes _DataSets first,
 * then UpdateHardwareParameterInfo reads from them, and finally a "CurrentDataSetIndex" change is
 * raised. When the presenter cannot operate, both _DataSets and the view's list are emptied.
 */
namespace SELRODEX.Kaluza.UI.Pane.Hardware
{
    using System.Collections.ObjectModel;
    using SELRODEX.Kaluza.Model;
    using Kaluza.UI.Pane.Hardware;
    using System.Collections;
    public class HardwareParameterPresenter : AttributesPresenter
    {
        #region public
        /// <summary>
        /// 获取View
        /// </summary>
        public new HardwareParameterView View
        {
            get
            {
                return (HardwareParameterView)base.View;
            }
        }

        /// <summary>
        /// 获取数据集
        /// </summary>
        public ObservableCollection<ParametersHardwareDataSet> DataSets
        {
            get
            {
                return _DataSets;
            }
        }

        /// <summary>
        /// 获取数据集
        /// </summary>
        public override IList GenericDataSets 
        {
            get
            {
                return _DataSets;
            }
        }
        #endregion

        /// <summary>
        /// 数据集
        /// </summary>
        private ObservableCollection<ParametersHardwareDataSet> _DataSets = new ObservableCollection<ParametersHardwareDataSet>();

        /// <summary>
        /// DataSetRef
        /// </summary>
        private DataSetRef CurrentDataSetRef
        {
            get 
            {
                // Yields null when nothing can be operated on or no data set is selected (-1);
                // otherwise it looks the index up in the selected entry's protocol.
                if (!CanOperate || CurrentDataSetIndex == -1)
                {
                    return null;
                }

                return SelectedEntry.Protocol.DataSetRefs.Find(CurrentDataSetIndex);
            }
        }

        /// <summary>
        /// Load from model
        /// </summary>
        protected override void LoadFromModel()
        {
            if (this.CanOperate)
            {
                // A container has one data set per child, and any other entry has exactly one.
                var count = this.IsContainer ? SelectedEntry.Children.Count : 1;
                // The collection is rebuilt only when the count changes; otherwise each existing
                // element is overwritten through CopyFrom, so the objects already in the
                // collection stay in place.
                if (count != this._DataSets.Count)
                {
                    this._DataSets.Clear();
                    if (!this.IsContainer)
                    {
                        // The single data set is always flagged as current, whatever
                        // CurrentDataSetIndex holds.
                        this._DataSets.Add(new ParametersHardwareDataSet(this.SelectedEntry, 0, true));
                    }
                    else
                    {
                        for (int i = 0; i < this.SelectedEntry.Children.Count; i++)
                        {
                            this._DataSets.Add(new ParametersHardwareDataSet(this.SelectedEntry, i, i == this.CurrentDataSetIndex));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this._DataSets.Count; i++)
                    {
                        // With three children and CurrentDataSetIndex 1, only element 1 is
                        // refreshed with the current flag set to true.
                        this._DataSets[i].CopyFrom(new ParametersHardwareDataSet(this.SelectedEntry, i, i == this.CurrentDataSetIndex));
                    }
                }//else

                // This must follow the data-set refresh, because it reads _DataSets at
                // CurrentDataSetIndex.
                this.UpdateHardwareParameterInfo();
                this.OnPropertyChanged("CurrentDataSetIndex");
            }
            else
            {
                this._DataSets.Clear();
                this.View.ParameterHardwareInfoList.Clear();
            }
        }//LoadFromModel

        #region private methods

        private void UpdateHardwareParameterInfo()
        {
            this.View.ParameterHardwareInfoList.Clear();
            // The value -1 means no selection, and the list is left empty. Any other index must be
            // below _DataSets.Count.
            if (this.CurrentDataSetIndex == -1)
                return;
            var parameters = _DataSets[this.CurrentDataSetIndex].Parameters;
            foreach (ParameterHardwareInfo parameter in parameters)
            {
                this.View.ParameterHardwareInfoList.Add(parameter);
            }
        }
        #endregion
    }//class
}//namespace
