namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// What differs between the analysis application and the acquisition application: which
    /// measurements are available and used, and how the model reacts to changed entries.
    /// </summary>
    internal interface IApplicationStrategy
    {
        int MaximumSheetCount { get; }

        int GetMaximumWorklistCount(int level);
        int GetMeasurementSourceIndex(Measurement measurement);
        bool MeasurementIsAvailable(Measurement measurement);
        bool MeasurementIsUsed(Measurement measurement);
        bool MeasurementIsUsedInPlot(Measurement measurement);
        bool MeasurementIsValid(Measurement measurement);
        void MeasurementRenamed(Measurement source, string originalName);
        void DataSetChanged(WorklistEntry entry);
        void ProtocolChanged(WorklistEntry entry);
        void WorklistEntryChanged(WorklistEntry entry);
        void WorklistEntryLoaded(string path, WorklistEntry entry, bool isImportOnly);
    }
}
