using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Used to cache formula customized by user.
  /// </summary>
  public class DataColumnCustomizedInfo
  {
    /// <summary>
    /// Indicate the calculating formula
    /// </summary>
    public string Formular { get; set; }
    /// <summary>
    /// Indicate parameters
    /// </summary>
    public List<DataColumn> RelatedDataColumns { get; set; }

    /// <summary>
    /// Starts with an empty formula and an empty column list, so CopyTo can clear and refill the
    /// list without a null check.
    /// </summary>
    public DataColumnCustomizedInfo()
    {
      this.Formular = string.Empty;
      this.RelatedDataColumns = new List<DataColumn>();
    }

    /// <summary>
    /// Copies the column references into the target's existing list. The columns themselves are
    /// shared, not duplicated.
    /// </summary>
    public void CopyTo(DataColumnCustomizedInfo other)
    {
      DataColumnCustomizedInfo newInfo = other;

      if (newInfo == null)
        throw new ArgumentNullException("other");

      newInfo.Formular = this.Formular;
      newInfo.RelatedDataColumns.Clear();
      newInfo.RelatedDataColumns.AddRange(this.RelatedDataColumns);
    }
  }

  public class QCDataSetSetting
  {
    /// <summary>
    /// Flag the settings should be display in quality control plots.
    /// </summary>
    public bool ShowInLJPlot
    {
      get { return this._ShowInLJPlot; }
      set { this._ShowInLJPlot = value; }
    }

    /// <summary>
    /// Additional description for QC data.
    /// </summary>
    public string Comment
    {
      get { return this._Comment; }
      set { this._Comment = value; }
    }

    /// <summary>
    /// Writes the backing fields directly. A null target throws NullReferenceException, not
    /// ArgumentNullException.
    /// </summary>
    public void CopyTo(QCDataSetSetting other)
    {
      other._ShowInLJPlot = this._ShowInLJPlot;
      other._Comment = this._Comment;
    }

    #region Private Members
    /// <summary>
    /// Defaults to shown, so new settings appear in the plots until switched off.
    /// </summary>
    private bool _ShowInLJPlot = true;
    private string _Comment = string.Empty;
    #endregion
  }

  /// <summary>
  ///   Quality control result data in data set.
  /// </summary>
  public class QCDataSetResultData
  {
    /// <summary>
    ///   Gets or sets the values of quality control result.
    /// </summary>
    /// <value>It's consist several QCResultData with a unique ID number.</value>
    public Dictionary<QCIndex, double> QCValues { get; set; }

    /// <summary>
    /// Lookups go through this comparer, while the dictionary itself hashes with the key's default
    /// equality. Indexing can therefore still throw KeyNotFoundException when the comparer matches
    /// a key the dictionary does not.
    /// </summary>
    private QCIndexComparer _comparer = new QCIndexComparer();
    /// <summary>
    ///   Gets the value of quality control result data.
    /// </summary>
    /// <param name="datasetRef">DataSetRef of associated worklist entry.</param>
    /// <param name="qcIndex">The ID number identific the quality control parameter.</param>
    public System.Nullable<double> GetValue(DataSetRef datasetRef, QCIndex qcIndex)
    {
      // Null means the value is absent. The dataset reference is not used.
      if (!this.QCValues.Keys.Contains(qcIndex, this._comparer))
      {
        // Return a daft value if QC value doesn't exist in dataset. 
        return null;
      }

      return this.QCValues[qcIndex];
    }

    /// <summary>
    ///   Add a <see cref="QCDataSetResultData" /> to collection or update the value if QCIndex
    ///   is alread existed.
    /// </summary>
    /// <param name="datasetRef">DataSetRef of associated worklist entry.</param>
    /// <param name="qcIndex">We use QCIndex as the indentifer for qualitt control result value.</param>
    public void AddQCValue(DataSetRef datasetRef, QCIndex qcIndex, double value)
    {
      // Add new quality control result data and set its value.
      if (!this.QCValues.Keys.Contains(qcIndex, this._comparer))
      {
        // Add goes through the dictionary's own equality, so it throws if a default-equal key
        // already exists that the comparer did not match.
        this.QCValues.Add(qcIndex, value);
        return;
      }

      // Update the current quality control result data if QCIndex has been existed in collection.
      this.QCValues[qcIndex] = value;
    }

    /// <summary>
    ///   Removes the pair of quality control result value and QCIndex from dictionary by its qcIndex value.
    /// </summary>
    /// <param name="datasetRef">DataSetRef of associated worklist entry.</param>
    /// <param name="qcIndex">qcIndex is unique and uesd as the identifer for quality control result value.</param>
    public void RemoveQCValue(DataSetRef datasetRef, QCIndex qcIndex)
    {
      // Just return if qcIndex is not existed in dictionary.
      if (!this.QCValues.Keys.Contains(qcIndex, _comparer))
        return;

      // Or remove the result value from dictionary.
      this.QCValues.Remove(qcIndex);
    }

    /// <summary>
    ///   Update the quality control result data according to its QCIndex.
    /// </summary>
    /// <param name="qcIndex">We use QCIndex as the indentifer for qualitt control result value.</param>
    /// <param name="value">The value of quality control result.</param>
    /// <exception cref="KaluzaException">Occurs when pair of QCIndex and QC value is not existed in dictionary or reference dataset is locked.</exception>
    public void UpdateQCValue(DataSetRef datasetRef, QCIndex qcIndex, double value)
    {
      // If reference dataset is locked, we don't alow QC value to be updated.
      if (datasetRef.DataSet.IsQCLocked)
        throw new KaluzaException("value can not be updated in locked dataset");

      // Throw if QC value doesn't exist in dataset.
      if (!this.QCValues.Keys.Contains(qcIndex, this._comparer))
        throw new KaluzaException("qcindex is not exsited in collection");

      // Updates the existing value.
      this.QCValues[qcIndex] = value;
    }

    /// <summary>
    ///   Check whether this dictionary contains the specified QCIndex at this point in time. 
    /// </summary>
    /// <param name="qcIndex">A <see cref="QCIndex"/> to search for.</param>
    public bool ContainsKey(QCIndex qcIndex)
    {
      // Linear scan over the keys using the comparer, not a hash lookup.
      if (!this.QCValues.Keys.Contains(qcIndex, _comparer))
        return false;

      return true;
    }

    /// <summary>
    ///  Check whether the properties of two <see cref="QCIndex"/> are equal.
    /// </summary>
    /// <param name="a">The first QCindex to equal.</param>
    /// <param name="b">The second QCIndex to equal.</param>
    public bool IndexEquals(QCIndex a, QCIndex b)
    {
      // Equality as defined by the comparer used for every lookup in this class.
      return _comparer.Equals(a, b);
    }

    /// <summary>
    ///  Deep clone all <see cref="QCIndex"/>.
    /// </summary>
    internal QCDataSetResultData Clone()
    {
      // Keys are cloned, so the copy's QCIndex objects can change without touching this instance.
      // The values are doubles and are copied.
      var qcResultData = new QCDataSetResultData() { QCValues = new Dictionary<QCIndex, double>() };
      QCIndex newKey;
      foreach (var item in this.QCValues)
      {
        // Clone new QCIndex with its all properties.
        newKey = item.Key.Clone();

        // Add new pair and corresponding value to collection.
        qcResultData.QCValues.Add(newKey, item.Value);
      }
      return qcResultData;
    }

  }
}
