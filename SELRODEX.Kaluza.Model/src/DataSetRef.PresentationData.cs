/*
 * Builds the title text for a data set reference from its data set's display name, or a not-loaded
 * resource string when that name is empty, and adds a one-based data set number only when the
 * owning collection holds more than one reference.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model
{
    partial class DataSetRef
    {        
        /// <summary>
        /// Gets the text displayed in the data set title.
        /// </summary>
        public string GenerateDataSetTitleText
        {
            get
            {
                string dataSetText = string.IsNullOrEmpty(DataSet.DisplayName) ? Resources.DataSetNotLoaded : DataSet.DisplayName;
                return Owner.Count <= 1 ? dataSetText : string.Format(CultureInfo.CurrentCulture, Resources.HeaderAndIndexAndValue, Resources.DataSet, Index + 1, dataSetText);
            }
        }
    }
}
