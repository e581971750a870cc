/*
 * Drives a batch run in which one analysis template, the single entry in the model's worklist, is
 * applied to the batch input data sets in consecutive groups whose size is NumberTemplateDataSets.
 * CurrentEntryIndex marks the last input of the group being processed, and the start and end
 * indexes, button label, activity state, highlighting and error logging all take their ranges from
 * it. Between groups, PersistCascadedValues copies the template into a private Analysis and
 * ApplyCascadedValues writes its parameters or compensation back into the template. OnLinked must
 * run before most members are used, because it creates the input list and that store and
 * subscribes to model changes, which rebuild the printable sheet list. Errors are kept per input
 * entry or under a batch-level key, appended to the exception log, and announced through
 * PropertyChanged with an empty name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    using Sheet = SELRODEX.Kaluza.Model.Sheet;

    public class BatchPresenter : BasePresenter, INotifyPropertyChanged, IDisposable
    {
        #region Private fields
        private FileInteraction _FileInteraction;
        /// <summary>
        /// Created in OnLinked from the model, so it stays null until the presenter is linked.
        /// </summary>
        private BatchEntryWrapperCollection _BatchInputList;
        /// <summary>
        /// Wraps the first worklist entry's protocol sheets. ModelChanged replaces the whole
        /// instance when that sheet list changes by reference, so callers should not hold on to an
        /// old instance.
        /// </summary>
        private UpdateableCollection<Model.Sheet, PrintSheetWrapper> _SheetsToPrint;
        private ProcessorOutputAccumulator _OutputAccumulator;
        /// <summary>
        /// Separate Analysis on the same model that holds at most one copied worklist entry, the
        /// values carried from one group to the next.
        /// </summary>
        private Analysis _CascadedValuesStore;
        /// <summary>
        /// Index of the last input in the group being processed, or -1 before processing starts.
        /// </summary>
        private int _CurrentEntryIndex;
        /// <summary>
        /// Errors not tied to one input entry, keyed by caller-chosen strings, with one exception
        /// kept per key.
        /// </summary>
        private Dictionary<string, KaluzaException> _BatchLevelErrors;
        #endregion

        public BatchPresenter(MruManager mruManager)
        {
            this._FileInteraction = new FileInteraction(mruManager);
            // Starts with no source sheets and no names to preselect. ModelChanged supplies both
            // once the model has a template.
            this._SheetsToPrint = new UpdateableCollection
                <Sheet, PrintSheetWrapper>(null, (a, b) => ReferenceEquals(a, b.Sheet), (a) => new PrintSheetWrapper(a, null));
            this._OutputAccumulator = new ProcessorOutputAccumulator();
            this._BatchLevelErrors = new Dictionary<string, KaluzaException>();
            // Assigned through the setter, not the field: the field defaults to 0, so the change
            // check passes and the field really becomes -1.
            this.CurrentEntryIndex = -1;
        }

        #region Properties

        /// <summary>
        /// Hard cast, so a base model that is not an AnalysisModel throws InvalidCastException
        /// here.
        /// </summary>
        public new AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        public new BatchView View
        {
            get
            {
                return (BatchView)base.View;
            }
        }

        public MruManager MruManager
        {
            get
            {
                return this.FileInteraction.MruManager;
            }
        }

        public FileInteraction FileInteraction
        {
            get
            {
                return this._FileInteraction;
            }
        }

        public BatchEntryWrapperCollection BatchInputList
        {
            get
            {
                return this._BatchInputList;
            }
        }

        public UpdateableCollection<Model.Sheet, PrintSheetWrapper> SheetsToPrint
        {
            get
            {
                return this._SheetsToPrint;
            }
        }

        public ProcessorOutputAccumulator OutputAccumulator
        {
            get
            {
                return this._OutputAccumulator;
            }
        }

        /// <summary>
        /// Raises a change notification only when the value actually differs.
        /// </summary>
        public int CurrentEntryIndex
        {
            get
            {
                return this._CurrentEntryIndex;
            }
            set
            {
                if (this._CurrentEntryIndex != value)
                {
                    this._CurrentEntryIndex = value;
                    this.OnChanged("CurrentEntryIndex");
                }
            }
        }

        public Boolean IsCascadingCompensation { get; set; }

        public Boolean IsCascadingParameters { get; set; }

        public Boolean IsSavingAnalysis { get; set; }

        public Boolean IsExportingStatistics { get; set; }

        public PrintMedia PrintMedia { get; set; }

        /// <summary>
        /// Protocol name of the first worklist entry, or an empty string when the worklist is
        /// empty.
        /// </summary>
        public String TemplateName
        {
            get
            {
                if (this.Model.Worklist.Count != 0)
                {
                    return this.Model.Worklist[0].Protocol.Name;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Returns a display symbol rather than a flag: the resource symbol when the first worklist
        /// entry is modified, otherwise empty.
        /// </summary>
        public String IsModified
        {
            get
            {
                if (this.Model.Worklist.Count > 0 && this.Model.Worklist[0].IsModified)
                {
                    return Resources.Common_ModifiedSymbol;
                }

                return String.Empty;
            }
        }

        public String NextButtonLabel
        {
            get
            {
                if (this.IsAnalysisTemplateConfigured && this.BatchInputList.Count > 0)
                {
                    // The group being processed ends at or past the last input. For example, with
                    // 6 inputs and 3 data sets per group, CurrentEntryIndex 5 shows Finish and 2
                    // shows Next.
                    if (this.CurrentEntryIndex >= this.BatchInputList.Count - 1)
                    {
                        return BatchResources.Batch_FinishButton;
                    }

                    return BatchResources.Batch_NextButton;
                }

                return BatchResources.Batch_NextButton;
            }
        }

        public String TemplateLabel
        {
            get
            {
                // Only Protocol and the two composite types are handled; any other container type
                // throws NotSupportedException.
                if (this.IsAnalysisTemplateConfigured)
                {
                    switch (this.Model.Worklist[0].ContainerType)
                    {
                        case ContainerType.Protocol:
                            return BatchResources.Batch_TemplateName_Protocol;

                        case ContainerType.FCS_Composite:
                            return BatchResources.Batch_TemplateName_Composite;

                        case ContainerType.ACS_Composite:
                            return BatchResources.Batch_TemplateName_Composite;

                        default:
                            throw new NotSupportedException();
                    }
                }

                return BatchResources.Batch_TemplateName_Template;
            }
        }

        public Boolean IsAnalysisTemplateConfigured
        {
            get
            {
                // Exactly one worklist entry counts as a configured template. An empty worklist or
                // several entries both count as unconfigured.
                return this.Model.Worklist.Count == 1;
            }
        }

        public Boolean IsCascadingCompensationEnabled
        {
            get
            {
                // False only for an ACS composite template, which matches ApplyCascadedValues
                // never applying compensation in that case.
                if (this.IsAnalysisTemplateConfigured)
                {
                    WorklistEntry analysisTemplate = this.Model.Worklist[0];
                    switch (analysisTemplate.ContainerType)
                    {
                        case ContainerType.Protocol:
                            return true;

                        case ContainerType.FCS_Composite:
                            return true;

                        case ContainerType.ACS_Composite:
                            return false;

                        default:
                            throw new NotSupportedException();
                    }
                }

                return true;
            }
        }

        public Boolean HasBatchInputs
        {
            get
            {
                return this.BatchInputList.Count > 0;
            }
        }

        /// <summary>
        /// Group size: 1 for a protocol, the child count for a composite, and -1 when no template
        /// is configured.
        /// </summary>
        public Int32 NumberTemplateDataSets
        {
            get
            {
                if (this.IsAnalysisTemplateConfigured)
                {
                    WorklistEntry analysisTemplate = this.Model.Worklist[0];
                    switch (analysisTemplate.ContainerType)
                    {
                        case ContainerType.Protocol:
                            return 1;

                        case ContainerType.FCS_Composite:
                            return analysisTemplate.Children.Count;

                        case ContainerType.ACS_Composite:
                            return analysisTemplate.Children.Count;

                        default:
                            throw new NotSupportedException();
                    }
                }

                return -1;
            }
        }

        public Boolean HasMoreOutputs
        {
            get
            {
                if (this.HasBatchInputs)
                {
                    // Returns true as soon as some index in the current group is below the input
                    // count, which amounts to StartCurrentEntryIndex < Count. For example, with 6
                    // inputs and a group size of 3, CurrentEntryIndex 5 gives true and 8 gives
                    // false. Before processing starts (-1) it is true. With a group size of -1 or
                    // 0 the loop never runs and the result is false.
                    for (int offset = 0; offset < this.NumberTemplateDataSets; offset++)
                    {
                        int index = this.CurrentEntryIndex - offset;
                        if (index < this.BatchInputList.Count)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public WorklistEntry CascadedValuesStore
        {
            get
            {
                // Reads as null unless the store holds exactly one entry. The backing Analysis
                // exists only after OnLinked.
                if (this._CascadedValuesStore.Worklist.Count != 1)
                {
                    return null;
                }

                return this._CascadedValuesStore.Worklist[0];
            }
            set
            {
                // Setting replaces any earlier copy. Null just empties the store, and any other
                // value is copied into a fresh entry.
                this._CascadedValuesStore.Worklist.Clear();
                if (value != null)
                {
                    value.CopyTo(this._CascadedValuesStore.Worklist.AddNew());
                }
            }
        }

        public int StartCurrentEntryIndex
        {
            get
            {
                // First input index of the current group. For example, CurrentEntryIndex 5 with a
                // group size of 3 gives 3, and EndCurrentEntryIndex gives the exclusive bound 6.
                return this.CurrentEntryIndex - this.NumberTemplateDataSets + 1;
            }
        }

        public int EndCurrentEntryIndex
        {
            get
            {
                return this.CurrentEntryIndex + 1;
            }
        }

        public BatchActivityState BatchActivityState
        {
            get
            {
                // Unconfigured covers both a worklist without exactly one entry and an empty input
                // list. Otherwise the state is Complete once HasMoreOutputs turns false.
                if (this.IsAnalysisTemplateConfigured && this.HasBatchInputs)
                {
                    if (!this.HasMoreOutputs)
                    {
                        return BatchActivityState.Complete;
                    }

                    return BatchActivityState.Processing;
                }

                return BatchActivityState.Unconfigured;
            }
        }

        #endregion

        protected override void OnLinked(EventArgs e)
        {
            // The input list and the cascade store are bound to the model here, and the handler is
            // attached before the base class runs its own link logic.
            this._BatchInputList = new BatchEntryWrapperCollection(this.Model);
            this._CascadedValuesStore = new Analysis(this.Model);
            this.Model.Changed += ModelChanged;

            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // Detaches the handler attached in OnLinked, so model changes no longer rebuild the
            // sheet list.
            this.Model.Changed -= ModelChanged;

            base.OnUnlinked(e);
        }

        private void ModelChanged(Object sender, ModelChangedEventArgs e)
        {
            // Source sheets come from the first worklist entry's protocol, or null when the
            // worklist is empty.
            SheetList configuredSheets = this.Model.Worklist.Count == 0 ? null : this.Model.Worklist[0].Protocol.Sheets;

            // A new sheet list, or a switch to or from null, needs a fresh wrapper collection. A
            // change within the same list only needs Update.
            if (!ReferenceEquals(this._SheetsToPrint.SourceCollection, configuredSheets))
            {
                // Keep track of the prints sheets as a list of names rather than returning references to PrintSheetWrappers
                List<String> configuredToPrint = new List<String>();
                foreach (PrintSheetWrapper existingSheetToPrint in this.SheetsToPrint)
                {
                    if (existingSheetToPrint.ShouldPrint)
                    {
                        configuredToPrint.Add(existingSheetToPrint.Name);
                    }
                }

                // The names of the sheets ticked before are passed to every new wrapper, so a
                // choice can carry over to a sheet of the same name in the new template.
                this._SheetsToPrint = new UpdateableCollection<Sheet, PrintSheetWrapper>(
                    configuredSheets,
                    (a, b) => ReferenceEquals(a, b.Sheet),
                    (a) => new PrintSheetWrapper(a, configuredToPrint));
            }
            else
            {
                this._SheetsToPrint.Update();
            }

            // Empty-name notification tells bindings that every property may have changed, which
            // covers the replaced SheetsToPrint and the template-derived labels.
            this.OnChanged();
        }

        public void SetupNextBatch()
        {
            // All three steps go through Model.Execute as actions. The always-true predicate
            // selects every input for removal.
            this.Model.Execute(new ClearBatchInputListAction(this, () => true));
            this.Model.Execute(new ClearWorklistAction()); // Clearing the worklist is also important to prepare the model data changes for next batch.
            this.Model.Execute(new ClearCascadedValuesAction(this));
        }

        internal void UpdateGroupHighlight()
        {
            if (!this.IsAnalysisTemplateConfigured)
            {
                return;
            }

            // Same group size as NumberTemplateDataSets, except that an unknown container type
            // throws NotImplementedException here.
            Int32 numberTemplateDataSets = 0;
            WorklistEntry analysisTemplate = this.Model.Worklist[0];
            switch (analysisTemplate.ContainerType)
            {
                case ContainerType.Protocol:
                    numberTemplateDataSets = 1;
                    break;

                case ContainerType.FCS_Composite:
                    numberTemplateDataSets = analysisTemplate.Children.Count;
                    break;

                case ContainerType.ACS_Composite:
                    numberTemplateDataSets = analysisTemplate.Children.Count;
                    break;

                default:
                    throw new NotImplementedException();
            }

            // Update the GroupHighlight
            for (int index = 0; index < this.BatchInputList.Count; index++)
            {
                // Integer division numbers the groups, and even groups are highlighted. For
                // example, with a group size of 2, indexes 0–1 are true, 2–3 false and 4–5 true.
                this.BatchInputList[index].GroupHighlight = (index / numberTemplateDataSets) % 2 == 0;
            }
        }

        internal void PersistCascadedValues()
        {
            if (!this.IsAnalysisTemplateConfigured)
            {
                return;
            }

            // Check if we are cascading compensation or parameters.
            if (this.IsCascadingCompensation || this.IsCascadingParameters)
            {
                // A copy is taken only mid-run and only when no input in the current group has a
                // non-recoverable error. Otherwise the values from an earlier group stay in the
                // store.
                if ((this.CurrentEntryIndex != -1
                    && this.BatchActivityState != BatchActivityState.Complete)
                    && !this.CurrentEntryContainsNonRecoverableErrors())
                {
                    this.CascadedValuesStore = this.Model.Worklist[0];
                }
            }
            else
            {
                // With neither kind of cascading selected, any stored values are dropped, so
                // ApplyCascadedValues becomes a no-op.
                this.CascadedValuesStore = null;
            }
        }

        internal void ApplyCascadedValues()
        {
            if (!this.IsAnalysisTemplateConfigured)
            {
                return;
            }

            // Nothing has been persisted yet, as on the first group, so the template is left as
            // loaded.
            if (this.CascadedValuesStore == null)
            {
                return;
            }

            WorklistEntry analysisTemplate = this.Model.Worklist[0];
            switch (analysisTemplate.ContainerType)
            {
                case ContainerType.Protocol:
                    // Parameters and compensation are applied independently, each only when both
                    // the stored copy and the template have data columns. The index list targets
                    // worklist entry 0.
                    if (this.IsCascadingParameters && this.CascadedValuesStore.HasDataColumns && analysisTemplate.HasDataColumns)
                    {
                        WorklistUtilities.ReplaceDataColumns(this.CascadedValuesStore, this.Model.Worklist, new List<Int32>() { 0 });
                    }

                    if (this.IsCascadingCompensation && this.CascadedValuesStore.HasDataColumns && analysisTemplate.HasDataColumns)
                    {
                        SELRODEX.Kaluza.UI.Common.Actions.ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(this.CascadedValuesStore, this.Model.Worklist, new List<Int32>() { 0 });
                    }

                    break;

                case ContainerType.FCS_Composite:
                    // Applied child by child. Each child key must exist in the stored copy as well
                    // as in the template, which holds when the copy was taken from a template of
                    // the same shape.
                    for (Int32 key = 0; key < this.NumberTemplateDataSets; key++)
                    {
                        if (this.IsCascadingParameters && this.CascadedValuesStore.Children[key].HasDataColumns && analysisTemplate.Children[key].HasDataColumns)
                        {
                            WorklistUtilities.ReplaceDataColumns(this.CascadedValuesStore.Children[key], analysisTemplate.Children, new List<Int32>() { key });
                        }

                        if (this.IsCascadingCompensation && this.CascadedValuesStore.Children[key].HasDataColumns && analysisTemplate.Children[key].HasDataColumns)
                        {
                            SELRODEX.Kaluza.UI.Common.Actions.ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(this.CascadedValuesStore.Children[key], analysisTemplate.Children, new List<Int32>() { key });
                        }
                    }

                    break;

                case ContainerType.ACS_Composite:
                    // ACS composites receive cascaded parameters only, never compensation.
                    for (Int32 key = 0; key < this.NumberTemplateDataSets; key++)
                    {
                        if (this.IsCascadingParameters && this.CascadedValuesStore.Children[key].HasDataColumns && analysisTemplate.Children[key].HasDataColumns)
                        {
                            WorklistUtilities.ReplaceDataColumns(this.CascadedValuesStore.Children[key], analysisTemplate.Children, new List<Int32>() { key });
                        }
                    }

                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        internal void ResetBatchProcessingState()
        {
            // Goes through the setter, so listeners see the return to -1. Clearing the batch-level
            // errors here raises no notification of its own.
            this.CurrentEntryIndex = -1;
            this._BatchLevelErrors.Clear();
            this.OutputAccumulator.Reset();
        }

        private String CurrentEntryIdentifier()
        {
            // No group is being processed, so there is no identifier and the BatchMessage gets
            // null.
            if (this.CurrentEntryIndex == -1)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();
            // Each data set name of the current group is formatted with the separator, skipping
            // indexes past the end of the input list.
            int originalEndCurrentEntryIndex = this.EndCurrentEntryIndex;
            for (int index = this.StartCurrentEntryIndex; index < Math.Min(originalEndCurrentEntryIndex, this.BatchInputList.Count); ++index)
            {
                stringBuilder.AppendFormat(
                    CultureInfo.CurrentCulture,
                    BatchResources.Batch_Error_DataSetIdentifierFormat,
                    this.BatchInputList[index].DataSetName,
                    Resources.Common_Comma_Separator);
            }

            String identifier = stringBuilder.ToString().Trim();
            // Trimming the whitespace and then any trailing separator characters leaves no
            // separator dangling after the last name.
            return identifier.TrimEnd(Resources.Common_Comma_Separator.ToCharArray());
        }

        internal bool IsBeforeOrWithinProcessingEntry(int index)
        {
            if (this.CurrentEntryIndex == -1)
            {
                return false;
            }

            // True for every index up to and including CurrentEntryIndex. For example, with
            // CurrentEntryIndex 5, indexes 0 to 5 are true and 6 is false.
            return index < this.EndCurrentEntryIndex;
        }

        internal void SetCurrentEntryIndexToPrevious()
        {
            // Steps back one whole group, never below -1. For example, with a group size of 3,
            // CurrentEntryIndex 5 becomes 2 and then -1.
            this.CurrentEntryIndex = Math.Max(-1, this.CurrentEntryIndex - this.NumberTemplateDataSets);
        }

        internal Boolean CurrentEntryContainsNonRecoverableErrors()
        {
            // Scans only the current group, clipped to the input count, and stops at the first
            // entry flagged with a non-recoverable error.
            for (int index = this.StartCurrentEntryIndex; index < Math.Min(this.EndCurrentEntryIndex, this.BatchInputList.Count); ++index)
            {
                if (this.BatchInputList[index].ContainsNonRecoverableErrors)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Iterates through all current batch entries and applied the exception to the BatchEntryWrapper.  Also,
        /// turns the messages of the KaluzaException parameter into BatchMessages e.g. adds the current batch entry
        /// identifier for better error display.
        /// </summary>
        internal void LogError(KaluzaException exception)
        {
            List<KaluzaMessage> messages = new List<KaluzaMessage>();
            foreach (KaluzaMessage message in exception.Messages)
            {
                // Each message is rebuilt as a BatchMessage carrying its type, code and text, plus
                // the names of the current group's data sets.
                messages.Add(new BatchMessage(message.MessageType, message.ErrorCode, message.Message, this.CurrentEntryIdentifier()));
            }

            KaluzaException tempException = new KaluzaException(messages, exception);
            // The same wrapped exception is attached to every input in the current group, so each
            // of its data sets shows the error.
            for (int index = this.StartCurrentEntryIndex; index < Math.Min(this.EndCurrentEntryIndex, this.BatchInputList.Count); ++index)
            {
                this.BatchInputList[index].AddError(tempException);
            }

            KaluzaExceptionLogger.AppendExceptionToLogFile(tempException);

            this.OnChanged();
        }

        internal void LogBatchLevelError(String key, KaluzaException exception)
        {
            // A repeated key replaces the earlier exception, so only the latest error per key is
            // kept, but every call still appends to the log.
            if (this._BatchLevelErrors.ContainsKey(key))
            {
                this._BatchLevelErrors[key] = exception;
            }
            else
            {
                this._BatchLevelErrors.Add(key, exception);
            }

            KaluzaExceptionLogger.AppendExceptionToLogFile(exception);

            this.OnChanged();
        }

        /// <summary>
        /// Gets the batch level errors.
        /// </summary>
        /// <returns>Returns the batch level errors.</returns>
        public IEnumerable<KaluzaException> BatchLevelErrors
        {
            get
            {
                return this._BatchLevelErrors.Values;
            }
        }


        /// <summary>
        /// Gets the batch level errors keys.
        /// Note this is useful for debugging batch level errors.
        /// </summary>
        /// <returns>Returns the batch level error keys.</returns>
        public IEnumerable<String> BatchLevelErrorKeys
        {
            get
            {
                return this._BatchLevelErrors.Keys;
            }
        }

        /// <summary>
        /// Indicates if batch errors exist.
        /// Note this is useful for debugging batch level errors.
        /// </summary>
        /// <returns>Returns a boolean value indicating if batch level errors exist.</returns>
        public Boolean HasBatchLevelErrors
        {
            get
            {
                return this._BatchLevelErrors.Count > 0;
            }
        }

        public void RemoveBatchLevelError(String key)
        {
            // Notifies only when something was actually removed. An unknown key does nothing.
            if (this._BatchLevelErrors.ContainsKey(key))
            {
                this._BatchLevelErrors.Remove(key);
                this.OnChanged();
            }
        }

        public KaluzaException GetBatchLevelError(String key)
        {
            KaluzaException exception = null;
            // A key that is not present leaves exception null, so callers get null rather than an
            // exception.
            this._BatchLevelErrors.TryGetValue(key, out exception);
            return exception;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised when no handler is attached.
        /// </summary>
        public void OnChanged(String property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public void OnChanged()
        {
            this.OnChanged(String.Empty);
        }

        #endregion

        #region IDisposable

        ~BatchPresenter()
        {
            // On the finalizer path only references are cleared; the owned objects are not
            // disposed.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);

            // Everything owned has been released, so the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Each owned object is disposed and then set to null, so a second Dispose call
                // finds it null and skips it.
                if (this._CascadedValuesStore != null)
                {
                    this._CascadedValuesStore.Dispose();
                    this._CascadedValuesStore = null;
                }

                if (this._BatchInputList != null)
                {
                    this._BatchInputList.Dispose();
                    this._BatchInputList = null;
                }

                if (this._OutputAccumulator != null)
                {
                    this._OutputAccumulator.Dispose();
                    this._OutputAccumulator = null;
                }
            }

            // These references are cleared on both the Dispose and finalizer paths. The MruManager
            // and FileInteraction properties are unusable afterwards.
            this._SheetsToPrint = null;
            this._FileInteraction = null;
            this._BatchLevelErrors = null;
        }

        #endregion
    }
}
