/*
 * Reports batch status to a view, all of it read on demand from the wrapped BatchPresenter:
 * whether the batch or any entry has errors, a formatted error report, and tooltips chosen by the
 * container type of the first worklist entry. Nothing is cached, so every getter re-reads the
 * presenter. Between OnLinked and OnUnlinked, each change on the batch presenter is raised again
 * here with an empty property name, so bound views refresh every property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System.Text;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    public class BatchAssistiveViewPresenter : BasePresenter, INotifyPropertyChanged
    {
        private BatchPresenter _BatchPresenter;
        public BatchAssistiveViewPresenter(BatchPresenter presenter)
        {
            this._BatchPresenter = presenter;
        }
        public BatchPresenter BatchPresenter { get { return this._BatchPresenter; } }
        /// <summary>
        /// Batch-level errors are checked first, and the scan stops at the first entry that reports
        /// errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (this.BatchPresenter.HasBatchLevelErrors)
                {
                    return true;
                }

                foreach (BatchEntryWrapper w in this.BatchPresenter.BatchInputList)
                {
                    if (w.HasErrors)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsAnalysisTemplateConfigured
        {
            get { return this.BatchPresenter.IsAnalysisTemplateConfigured; }
        }

        public bool HasBatchInputs
        {
            get { return this.BatchPresenter.HasBatchInputs; }
        }

        /// <summary>
        /// Builds the report in two parts. First comes one bulleted line for each message of every
        /// batch-level exception. Entry messages follow, collected in groups of
        /// NumberTemplateDataSets consecutive entries, with duplicates removed only within a group.
        /// For example, with NumberTemplateDataSets 2 and entries A, B and C, the messages of A and
        /// B are written as one distinct set just before C is read, and C's are written after the
        /// loop. A message shared by B and C therefore appears twice.
        /// </summary>
        public string ErrorText
        {
            get
            {
                var builder = new StringBuilder();
                foreach (KaluzaException exception in this.BatchPresenter.BatchLevelErrors)
                {
                    foreach (KaluzaMessage message in exception.Messages)
                    {
                        builder.AppendLine(string.Format(
                            CultureInfo.CurrentCulture,
                            BatchResources.Batch_Error_FormatString_BatchLevel,
                            Resources.Common_Bullet,
                            message.Message,
                            message.ErrorCode));
                    }
                }

                var templateDataSetCount = 0;
                var list = new List<string>();
                foreach (BatchEntryWrapper w in this.BatchPresenter.BatchInputList)
                {
                    // The flush runs before the next entry's messages are added. When
                    // NumberTemplateDataSets is 0, this matches only on the first pass, while the
                    // list is still empty, so all entries fall into one group that is deduplicated
                    // at the end.
                    if (templateDataSetCount == this.BatchPresenter.NumberTemplateDataSets)
                    {
                        foreach (var message in list.Distinct())
                        {
                            builder.AppendLine(message);
                        }
                        list.Clear();
                        templateDataSetCount = 0;
                    }

                    foreach (KaluzaException exception in w.Errors)
                    {
                        foreach (BatchMessage message in exception.Messages)
                        {
                            list.Add(string.Format(
                                CultureInfo.CurrentCulture,
                                BatchResources.Batch_Error_FormatString,
                                Resources.Common_Bullet,
                                message.Message,
                                message.ErrorCode,
                                message.DataSetIdentifier));
                        }
                    }
                    ++templateDataSetCount;
                }
                // Writes the last, possibly partial, group.
                foreach (var message in list.Distinct())
                {
                    builder.AppendLine(message);
                }

                // Trim drops the line break that AppendLine leaves after the last message, and
                // gives an empty string when there are no errors.
                return builder.ToString().Trim();
            }
        }

        /// <summary>
        /// Returns an empty string until a template is configured. Once one is, Worklist must hold
        /// at least one entry. RulesGate uses the Composite text, and any other container type
        /// throws NotSupportedException.
        /// </summary>
        public string SetupNextBatchTooltip
        {
            get
            {
                if (this.IsAnalysisTemplateConfigured)
                {
                    switch (this.BatchPresenter.Model.Worklist[0].ContainerType)
                    {
                        case ContainerType.Protocol:
                            return BatchResources.Batch_Complete_SetupNextBatchTooltip_Protocol;
                        case ContainerType.Composite:
                            return BatchResources.Batch_Complete_SetupNextBatchTooltip_Composite;
                        case ContainerType.RulesGate:
                            return BatchResources.Batch_Complete_SetupNextBatchTooltip_Composite;
                        default:
                            throw new NotSupportedException();
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Uses the same selection as SetupNextBatchTooltip, with the process-more texts.
        /// </summary>
        public string ProcessMoreTooltip
        {
            get
            {
                if (this.IsAnalysisTemplateConfigured)
                {
                    switch (this.BatchPresenter.Model.Worklist[0].ContainerType)
                    {
                        case ContainerType.Protocol:
                            return BatchResources.Batch_Complete_ProcessMoreTooltip_Protocol;
                        case ContainerType.Composite:
                            return BatchResources.Batch_Complete_ProcessMoreTooltip_Composite;
                        case ContainerType.RulesGate:
                            return BatchResources.Batch_Complete_ProcessMoreTooltip_Composite;
                        default:
                            throw new NotSupportedException();
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// OnUnlinked removes the same handler, so after unlinking the batch presenter holds no
        /// reference to this presenter.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            this.BatchPresenter.PropertyChanged += this.BatchPresenterPropertyChanged;
            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            this.BatchPresenter.PropertyChanged -= this.BatchPresenterPropertyChanged;
            base.OnUnlinked(e);
        }

        /// <summary>
        /// The empty name tells INotifyPropertyChanged listeners that all properties changed,
        /// because each getter here depends on several batch properties.
        /// </summary>
        private void BatchPresenterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnChanged(string.Empty);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(String property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
