using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Represents an selecting Spillover matrix.
    /// </summary>
    [Serializable]
    public class SpilloverSelection : BaseSelection, IProtocolSelection
    {
        /// <summary>
        /// Gets the index of the selected worklist entry.
        /// </summary>
        public int WorklistIndex { get; private set; }

        /// <summary>
        /// Gets the index of the selected data set.
        /// </summary>
        public int DataSetIndex { get; private set; }

        /// <summary>
        /// Gets the index of the selected Parameter 1.
        /// </summary>
        public int Parameter1Index { get; private set; }

        /// <summary>
        /// Gets the index of the selected Parameter 2.
        /// </summary>
        public int Parameter2Index { get; private set; }


        /// <summary>
        /// Initializes a new instance of the SpilloverSelection class.
        /// </summary>
        /// <param name="presenter">Presenter.</param>
        /// <param name="worklistIndex">Worklist index.</param>
        /// <param name="dataSet">Data set index.</param>
        /// <param name="parameter1Index">Paraemter 1 index.</param>
        /// <param name="parameter2Index">Parameter 2 index.</param>
        public SpilloverSelection(IPresenter presenter, int worklistIndex, DataSetRef dataSet, int parameter1Index, int parameter2Index)
            : base(presenter)
        {
            WorklistIndex = worklistIndex;
            // Only the data set index is kept, not the DataSetRef itself, so equality and
            // serialization depend on plain ints.
            DataSetIndex = dataSet.Index;
            Parameter1Index = parameter1Index;
            Parameter2Index = parameter2Index;
        }

        #region IProtocolSelection members

        /// <summary>
        /// Retrieves the protocols in the worklist that are associated with this selection.
        /// </summary>
        /// <param name="model">The object model.</param>
        /// <returns>The associated protocols.</returns>
        public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
        {
            // Only an AnalysisModel is accepted; any other model type throws instead of returning
            // an empty list.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new InvalidOperationException("invalid model");
            }
         
            // Always returns exactly one protocol. WorklistIndex must still be in range when this
            // is called.
            return new List<Protocol> { analysisModel.Worklist[WorklistIndex].Protocol };
        }

        #endregion

        /// <summary>
        /// There is nothing to highlight for this selection.
        /// </summary>
        public override void Highlight()
        {
        }

        public override bool IsSameSelection(ISelection otherSelection)
        {
            SpilloverSelection otherSpilloverSelection = otherSelection as SpilloverSelection;

            if (otherSpilloverSelection == null)
            {
                return false;
            }

            // Two selections are equal only when all four indexes match; the presenter passed in
            // is not compared.
            return WorklistIndex == otherSpilloverSelection.WorklistIndex &&
                DataSetIndex == otherSpilloverSelection.DataSetIndex &&
                Parameter1Index == otherSpilloverSelection.Parameter1Index &&
                Parameter2Index == otherSpilloverSelection.Parameter2Index;
        }
    }
}
