/*
 * Builds output file paths and display names from worklist entries, their data set identifiers,
 * protocol names and sheet names. Instance methods share two counter maps, one keyed by full file
 * path and one by document name. A name seen before gets a " (n)" suffix, so names stay distinct
 * until Reset clears both maps. The static statistics-file methods touch neither map, so the same
 * input always yields the same CSV path. Every root name passes through GetDataSetName, which
 * reads the entry itself or the first child that has a non-empty identifier.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Provides file names ensuring they are unique for a given session
    /// </summary>
    public class OutputNameGenerator
    {
        #region Fields

        /// <summary>
        /// Character limit applied by CheckFileNameLength; longer names are cut to this many
        /// characters and then get "..." appended, so a result can be 103 characters long.
        /// </summary>
        const int MaxFileNameLength = 100;
        /// <summary>
        /// Keyed by the full path from BuildFileName (folder, root and extension); the value is how
        /// many suffixed duplicates of that path have been handed out, starting at 0 for the first
        /// plain use.
        /// </summary>
        Dictionary<string, int> FileNameToCountMap = new Dictionary<string, int>();
        /// <summary>
        /// Same scheme as the file map, but keyed by the bare root name with no folder or
        /// extension; only DetermineUniqueSheetDocumentName uses it.
        /// </summary>
        Dictionary<string, int> DocumentNameToCount = new Dictionary<string, int>();

        #endregion Fields

        #region Methods

        /// <summary>
        /// Returns the file-safe data set identifier used as the first part of a root name. It
        /// falls back to the localized blank-data-set label when no identifier is found.
        /// </summary>
        private static string GetDataSetName(WorklistEntry worklistEntry)
        {
            string dataSetName = string.Empty;

            // Only None, Batch and QCReport container types are handled; any other value throws
            // NotImplementedException.
            switch (worklistEntry.ContainerType)
            {
                case ContainerType.None:
                    dataSetName = worklistEntry.DataSet.GetFileSafeDataSetIdentifier();
                    break;

                case ContainerType.Batch:
                case ContainerType.QCReport:
                    // A container has no data set of its own, so the first child with a non-empty
                    // identifier names it. For example, children with "" and "S2" give "S2"; later
                    // children are ignored.
                    foreach (WorklistEntry childWorklistEntry in worklistEntry.Children)
                    {
                        if (!string.IsNullOrEmpty(childWorklistEntry.DataSet.GetFileSafeDataSetIdentifier()))
                        {
                            dataSetName = childWorklistEntry.DataSet.GetFileSafeDataSetIdentifier();
                            break;
                        }
                    }

                    break;

                default:
                   throw new System.NotImplementedException();
            }

            // Covers a standalone entry with an empty identifier, a container with no children,
            // and a container whose children all lack identifiers.
            if (string.IsNullOrEmpty(dataSetName))
            {
                dataSetName = BatchResources.Batch_BlankDataSetLabel;
            }

            return dataSetName;
        }

        /// <summary>
        /// Produces "dataset-protocol". For example, data set "S1" with protocol "P" gives "S1-P".
        /// </summary>
        private static string DetermineOutputRootName(WorklistEntry worklistEntry)
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}-{1}", GetDataSetName(worklistEntry), worklistEntry.Protocol.Name);
        }
        /// <summary>
        /// Adds the file-safe sheet name after a comma, e.g. "S1-P, Sheet1".
        /// </summary>
        private static string DetermineOutputRootNameWithSheet(WorklistEntry worklistEntry,SELRODEX.Kaluza.Model.Sheet sheet)
        {
            // In QC mode the data set part is left out, giving "P, Sheet1", since a QC report
            // spans many data sets. A null Analysis counts as not QC mode.
            if (worklistEntry.Analysis != null && worklistEntry.Analysis.Model.IsQCMode)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}, {1}", worklistEntry.Protocol.Name, sheet.Name.GetFileSafeString());
            }
            return string.Format(CultureInfo.CurrentCulture, "{0}-{1}, {2}", GetDataSetName(worklistEntry), worklistEntry.Protocol.Name, sheet.Name.GetFileSafeString());
        }

        /// <summary>
        /// Joins each entry's data set name with '&amp;'. For example, S1, S2 and S3 give
        /// "S1&amp;S2&amp;S3", and an empty list gives "". Protocol names are not included here.
        /// </summary>
        private static string DetermineOutputRootName(List<WorklistEntry> entries)
        {
            string name = "";
            for (int index = 0; index < entries.Count; index++)
            {
                name += GetDataSetName(entries[index]);
                if (index < entries.Count - 1)
                {
                    name += '&';
                }
            }
            return name;
        }

        /// <summary>
        /// Root and extension are joined with no separator, so the extension must carry its own dot
        /// if one is wanted.
        /// </summary>
        private static string BuildFileName(string path, string root, string extension)
        {
            return Path.Combine(path, string.Format(CultureInfo.CurrentCulture, "{0}{1}", root, extension));
        }

        /// <summary>
        /// Returns the plain path on first use and a numbered variant afterwards. The count is
        /// keyed on the unsuffixed path, so three calls for "S1-P" with ".pdf" give "S1-P.pdf",
        /// "S1-P (1).pdf" and "S1-P (2).pdf".
        /// </summary>
        private string GetUniqueFileName(string path, string root, string extension)
        {
            string fileName = BuildFileName(path, root, extension);
            // The suffixed names are not added to the map themselves; only the count for the base
            // path grows.
            if (FileNameToCountMap.ContainsKey(fileName))
            {
                int count = FileNameToCountMap[fileName];
                FileNameToCountMap[fileName] = ++count;
                return BuildFileName(path, string.Format(CultureInfo.CurrentCulture, "{0} ({1})", root, count.ToString(CultureInfo.CurrentCulture)), extension);
            }
            else
            {
                // A count of 0 means the base name is taken, so the next request for it gets "
                // (1)".
                FileNameToCountMap.Add(fileName, 0);
                return fileName;
            }
        }
        /// <summary>
        /// To limit naming conventions based on the length of filename
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>updated filename</returns>
        public static string CheckFileNameLength(string filename)
        {
            string fileName = filename;
            // For example, a 130-character name becomes its first 100 characters plus "...". Names
            // of 100 characters or fewer are returned unchanged.
            if (filename.Length > MaxFileNameLength)
            {
                fileName = filename.Substring(0, MaxFileNameLength) + "...";
            }

            return fileName;
        }

        /// <summary>
        /// To determine the file name with sheet name as well
        /// </summary>
        /// <param name="path">Statistics file path</param>
        /// <param name="extension">Extension for statistics file</param>
        /// <param name="worklistEntry">A worklist entry that has a protocol and assoicated statistics</param>
        /// <param name="sheet">Statistics are present in a sheet</param>
        /// <returns>Statistics file name</returns>
        public string DetermineUniqueSheetFileName(string path, string extension,
            WorklistEntry worklistEntry, SELRODEX.Kaluza.Model.Sheet sheet)
        {
            // An empty path or extension is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(path))
            {
                throw new System.ArgumentNullException("path");
            }
            if (string.IsNullOrEmpty(extension))
            {
                throw new System.ArgumentNullException("extension");
            }
            if (worklistEntry == null)
            {
                throw new System.ArgumentNullException("worklistEntry");
            }
            if (sheet == null)
            {
                throw new System.ArgumentNullException("sheet");
            }
            // The sheet name is part of the counter key, so different sheets of the same entry do
            // not consume each other's suffixes.
            string uniqueName = GetUniqueFileName(path, DetermineOutputRootNameWithSheet(worklistEntry,sheet), extension);
            return uniqueName;
        }

        /// <summary>
        /// To determine unique name for sheet output
        /// </summary>
        /// <param name="path">Root folder to output file</param>
        /// <param name="extension">Filename extension</param>
        /// <param name="entries">worklist entries</param>
        /// <returns>Unique sheet name based on worklist entries</returns>
        public string DetermineUniqueSheetFileName(string path, string extension,
            List<WorklistEntry> entries)
        {
            // Neither this overload nor DetermineOutputRootName checks its arguments, so a null
            // list throws NullReferenceException inside the loop.
            string uniqueName = GetUniqueFileName(path, DetermineOutputRootName(entries),
                extension);
            return uniqueName;
        }

        /// <summary>
        /// To define unique filename for Batch output
        /// </summary>
        /// <param name="path">Root folder to output file</param>
        /// <param name="extension">Filename extension</param>
        /// <param name="worklistEntry">Worklist entry</param>
        /// <returns>constructed unique name</returns>
        public string DetermineUniqueWorklistEntryFileName(string path, string extension,
            WorklistEntry worklistEntry)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new System.ArgumentNullException("path");
            }
            if (string.IsNullOrEmpty(extension))
            {
                throw new System.ArgumentNullException("extension");
            }
            if (worklistEntry == null)
            {
                throw new System.ArgumentNullException("worklistEntry");
            }

            // The root uses the entry's data set and protocol name and no sheet name, so repeated
            // output of one entry is numbered.
            string uniqueName = GetUniqueFileName(path, DetermineOutputRootName(worklistEntry), extension);
            return uniqueName;
        }

        /// <summary>
        /// To publish sheet  based on the worklistentry and sheet and it associated count
        /// </summary>
        /// <param name="worklistEntry">Worklist entry</param>
        /// <param name="sheet">Sheet</param>
        /// <returns>File name</returns>
        public string DetermineUniqueSheetDocumentName(WorklistEntry worklistEntry, SELRODEX.Kaluza.Model.Sheet sheet)
        {
            // Unlike the file-name methods, this needs no folder or extension and returns a bare
            // display name.
            if (worklistEntry == null)
            {
                throw new System.ArgumentNullException("worklistEntry");
            }
            if (sheet == null)
            {
                throw new System.ArgumentNullException("sheet");
            }

            // The root comes from the same builder as DetermineUniqueSheetFileName, including the
            // QC-mode form, but it is counted in the separate document map.
            string rootName = DetermineOutputRootNameWithSheet(worklistEntry,sheet);

            // For example, two requests for "S1-P, Sheet1" give "S1-P, Sheet1" and then "S1-P,
            // Sheet1 (1)".
            if (DocumentNameToCount.ContainsKey(rootName))
            {
                int count = DocumentNameToCount[rootName];
                DocumentNameToCount[rootName] = ++count;
                return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", rootName, count.ToString(CultureInfo.CurrentCulture));
            }
            else
            {
                // The first use of a root name records 0 and returns the name unchanged.
                DocumentNameToCount.Add(rootName, 0);
                return rootName;
            }
        }

        /// <summary>
        /// To reset file name count map and document name count map for the current session
        /// </summary>
        public void Reset()
        {
            // After this call, every name starts again without a suffix; names handed out earlier
            // may therefore be repeated.
            FileNameToCountMap.Clear();
            DocumentNameToCount.Clear();
        }

        /// <summary>
        /// Used for statistics output
        /// </summary>
        /// <param name="directoryName">Directory where statistics will be exported to</param>
        /// <param name="outputType">Statistics type</param>
        /// <param name="entries">List of entries which either belongs to batch or standalone worklist of files</param>
        /// <param name="isBatch">Flag to check if the output is based on batch or worklist</param>
        /// <returns>Statistics File Name</returns>
        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypesRule",
            Justification = "This type is used by external components.")]
        public static string DetermineStatisticsFileName(string directoryName,
        StatisticsFileOutput outputType, List<WorklistEntry> entries, bool isBatch = false)
        {
            // fileNameRoot is the final root including the statistics-type suffix; sFileNameRoot
            // is the part built from the entries, which stays empty in batch mode.
            string fileNameRoot = "";
            string sFullFilePathName = "";
            string sFileNameRoot = string.Empty;

            // In batch mode the entries are ignored, so only the resource default root names the
            // file. The same happens when entries is null or empty, because
            // DetermineOutputStatisticRootName then returns "".
            if (!isBatch)
            {
                sFileNameRoot = DetermineOutputStatisticRootName(entries);
                sFileNameRoot = CheckFileNameLength(sFileNameRoot);
            }
            //before coming here ensure that we check whether it being configured to econfigure export format. Here we simply create a file name
            switch (outputType)
            {
                // Each case follows one pattern: with no entry-based root it uses only that type's
                // resource default, otherwise it uses "root-default". The CSV type's first
                // extension is appended in every case.
                case StatisticsFileOutput.PopulationAndParameterStatistics:

                   if(string.IsNullOrEmpty(sFileNameRoot))
                   {
                       fileNameRoot = Resources.Sheet_StatisticsCsvDefaultFileNameRoot;
                   }
                    else{
                     fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_StatisticsCsvDefaultFileNameRoot;
                   }

                    // The path is not passed through GetUniqueFileName, so it is not numbered; the
                    // same inputs give the same path.
                    sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                    break;

                case StatisticsFileOutput.InformationTableStatistics:
                      if(string.IsNullOrEmpty(sFileNameRoot)){
                        fileNameRoot = Resources.Sheet_InformationCsvDefaultFileNameRoot;
                      }
                      else{
                        fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_InformationCsvDefaultFileNameRoot;
                      }

                    sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                    break;

                case StatisticsFileOutput.ComparisonPlotStatistics:

                    if (string.IsNullOrEmpty(sFileNameRoot))
                    {
                        fileNameRoot = Resources.Sheet_ComparisonCsvDefaultFileNameRoot;
                    }
                    else
                    {
                        fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_ComparisonCsvDefaultFileNameRoot;
                    }

                    sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                    break;

                case StatisticsFileOutput.CellCycleStatistics:

                    if (string.IsNullOrEmpty(sFileNameRoot))
                    {
                        fileNameRoot = Resources.Sheet_CellCycleCsvDefaultFileNameRoot;
                    }
                    else
                    {
                        fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_CellCycleCsvDefaultFileNameRoot;
                    }

                    sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                    break;

                case StatisticsFileOutput.InformationSheetStatistics:

                    if (string.IsNullOrEmpty(sFileNameRoot))
                    {
                        fileNameRoot = Resources.Sheet_InformationSheetCsvDefaultFileNameRoot;
                    }
                    else
                    {
                        fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_InformationSheetCsvDefaultFileNameRoot;
                    }

                    sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                    break;

                // Any output type outside the five listed ones throws InvalidOperationException.
                default:
                    throw new System.InvalidOperationException();
            }

            return sFullFilePathName;
        }

        /// <summary>
        /// To determine file names based on the list of worklist files with '&' as concatenation
        /// </summary>
        /// <param name="entries">Worklist entity files</param>
        /// <returns>file name based on the entries belonging to batch or worklist</returns>
        private static string DetermineOutputStatisticRootName(List<WorklistEntry> entries)
        {
            // Unlike the data-set-only join above, each part here is "dataset-protocol". For
            // example, S1 and S2 under protocol P give "S1-P&S2-P".
            string name = "";

            // A null list, as passed by batch callers, yields an empty root instead of throwing.
            if (entries == null)
            {
                return name;
            }

            for (int index = 0; index < entries.Count; index++)
            {
                name += DetermineOutputRootName(entries[index]);
                if (index < entries.Count - 1)
                {
                    name += '&';
                }
            }
            return name;
        }

        /// <summary>
        /// For output statistics with sheet
        /// </summary>
        /// <param name="directoryName">Directory where statistics will be exported to</param>
        /// <param name="outputType">Statistics type</param>
        /// <param name="entry">entry worklist entry that has protocol and associatd statistsics</param>
        /// <returns>statistics file name</returns>
        public static string DetermineStatisticsFileNameWithSheet(string directoryName,
            StatisticsFileOutput outputType, WorklistEntry entry)
        {

            // The sheet is always the protocol's currently selected sheet, not one chosen by the
            // caller.
            SELRODEX.Kaluza.Model.Sheet sheet=entry.Protocol.Sheets.SelectedSheet;
            // This root always contains protocol and sheet, so every case below prefixes it with
            // '-' and there is no default-only branch.
            string sFileNameRoot = DetermineOutputRootNameWithSheet(entry,sheet);
            // Truncation happens before the type suffix is added, so only the entry part is
            // limited to 100 characters plus "...".
            sFileNameRoot = CheckFileNameLength(sFileNameRoot);
            string fileNameRoot = "";
            string sFullFilePathName = "";
            // These are the same resource default roots as in DetermineStatisticsFileName,
            // appended after the sheet-based root.
            switch (outputType)
            {
            case StatisticsFileOutput.PopulationAndParameterStatistics:
                fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_StatisticsCsvDefaultFileNameRoot;
                sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                break;
            
            case StatisticsFileOutput.InformationTableStatistics:
                fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_InformationCsvDefaultFileNameRoot;
                sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                break;
            
            case StatisticsFileOutput.ComparisonPlotStatistics:
                fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_ComparisonCsvDefaultFileNameRoot;
                sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                break;

            case StatisticsFileOutput.CellCycleStatistics:
                fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_CellCycleCsvDefaultFileNameRoot;
                sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
                break;

            case StatisticsFileOutput.InformationSheetStatistics:
                fileNameRoot = sFileNameRoot + '-' + Resources.Sheet_InformationSheetCsvDefaultFileNameRoot;
                sFullFilePathName = BuildFileName(directoryName, fileNameRoot, FileType.CSV.Extensions[0]);
            break;
            }

            return sFullFilePathName; 
        }

        #endregion Methods
    }
}
