using SELRODEX.Kaluza.Core;
using System.Collections.Generic;
using System.Printing;
using SELRODEX.Kaluza.UI.Common;

using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Holds the output settings and statistics collectors for one output session. Reset clears
    /// them between sessions; Dispose releases them for good.
    /// </summary>
    public class ProcessorOutputAccumulator: System.IDisposable
    {
        #region Instances

        string _OutputFileName;
        LockFile _OutputDirectory;
        OutputNameGenerator _OutputNameGenerator;
        StatisticsAccumulator _StatisticsCsvAccumulator;
        StatisticsAccumulator _InformationCsvAccumulator;
        StatisticsAccumulator _ComparisonCsvAccumulator;
        StatisticsAccumulator _CellCycleCsvAccumulator;
        StatisticsAccumulator _InformationSheetCsvAccumulator;
        PrintQueue _PrintQueue;
        PrintTicket _PrintTicket;

        #endregion Instances

        #region Constructor

        /// <summary>
        /// One collector is created per statistics export type, and each lives as long as this
        /// object.
        /// </summary>
        public ProcessorOutputAccumulator() : base()
        {
            _OutputNameGenerator = new OutputNameGenerator();
            _StatisticsCsvAccumulator = new StatisticsAccumulator();
            _InformationCsvAccumulator = new StatisticsAccumulator();
            _ComparisonCsvAccumulator = new StatisticsAccumulator();
            _CellCycleCsvAccumulator = new StatisticsAccumulator();
            _InformationSheetCsvAccumulator = new StatisticsAccumulator();
        }

        /// <summary>
        /// Gets a reference to the output name generator
        /// </summary>
        public OutputNameGenerator OutputNameGenerator
        {
            get
            {
                return _OutputNameGenerator;
            }
        }

        /// <summary>
        /// Gets a reference to the statistics accumulator
        /// </summary>
        public StatisticsAccumulator StatisticsCsvAccumulator
        {
            get
            {
                return _StatisticsCsvAccumulator;
            }
        }

        /// <summary>
        /// Gets a reference to the information accumulator
        /// for batch output
        /// </summary>
        public StatisticsAccumulator InformationCsvAccumulator
        {
            get
            {
                return _InformationCsvAccumulator;
            }
        }       
        /// <summary>
        /// Gets a reference to the comparison accumulator
        /// both for the worklist and batch output
        /// </summary>
        public StatisticsAccumulator ComparisonCsvAccumulator
        {
            get
            {
                return _ComparisonCsvAccumulator;
            }
        }

        /// <summary>
        /// Gets a reference to the cellcycle accumulator
        /// both for the worklist and batch output
        /// </summary>
        public StatisticsAccumulator CellCycleCsvAccumulator
        {
            get
            {
                return _CellCycleCsvAccumulator;
            }
        }
        public StatisticsAccumulator InformationSheetCsvAccumulator
        {
            get
            {
                return _InformationSheetCsvAccumulator;
            }
        }  
        public string OutputFileName
        {
            get
            {
                return _OutputFileName;
            }
            set
            {
                _OutputFileName = value;
            }
        }
        /// <summary>
        /// Gets or sets the output directory for the current output session.  May return
        /// null if not set.
        /// </summary>
        public LockFile OutputDirectory
        {
            get
            {
                return _OutputDirectory;
            }
            set
            {
                _OutputDirectory = value;
            }
        } 
        /// <summary>
        /// Gets or sets the selected for the current session.  May return
        /// null if not set.
        /// </summary>
        public PrintQueue PrintQueue
        {
            get
            {
                return _PrintQueue;
            }
            set
            {
                _PrintQueue = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected print ticket for the current session.  May return
        /// null if not set.
        /// </summary>
        public PrintTicket PrintTicket
        {
            get
            {
                return _PrintTicket;
            }
            set
            {
                _PrintTicket = value;
            }
        }
        
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets the target Statistics Pathway for the current output session.  If a path is
        /// specified in the _OutputFileName, that path will be returned
        /// </summary>
        /// <param name="output">Statistics type</param>
        /// <param name="entries">worklist entries</param>
        /// <returns>Path for getting statistics</returns>
        public string GetStatisticsPath(StatisticsFileOutput output, List<WorklistEntry> entries)
        {
            // An explicit output file name takes precedence over the directory and is returned
            // whatever the statistics type, so every type then shares that single path.
            if (!string.IsNullOrEmpty(OutputFileName))
            {
                return OutputFileName;
            }
            else if (OutputDirectory != null)
            {
                return OutputNameGenerator.DetermineStatisticsFileName(OutputDirectory.DirectoryName, output, entries);
            }
            // An empty string means no destination has been configured yet.
            return string.Empty;
        }
        /// <summary>
        /// Gets the target Statistics Pathway for the batch output session.  
        /// </summary>
        /// <param name="output">Statistics type</param>
        /// <returns>Path for getting statistics for batch worklist</returns>
        public string GetStatisticsBatchPath(StatisticsFileOutput output)
        {
            if (OutputDirectory != null)
            {
                // No entries are passed and the batch flag is set, so the name carries only the
                // default root for the type.
                return OutputNameGenerator.DetermineStatisticsFileName(OutputDirectory.DirectoryName, output, null, true);
            }
            return string.Empty;
        }
        /// <summary>
        /// For worklist when output statistics is choses as 'combined with sheet' in the export setting
        /// </summary>
        /// <param name="output">Statistics type</param>
        /// <param name="entry">entry Worklist entry</param>
        /// <returns>constructed path</returns>
        public string GetStatisticsCurrentSheetPath(StatisticsFileOutput output,
            WorklistEntry entry)
        {
            if (!string.IsNullOrEmpty(OutputFileName))
            {
                return OutputFileName;
            }
            else if (OutputDirectory != null)
            {
                string currentSheetName = OutputNameGenerator.DetermineStatisticsFileNameWithSheet(OutputDirectory.DirectoryName, output, entry);
                return currentSheetName;
            }
            return string.Empty;
        }
        /// <summary>
        /// Disposes the locked directory and the print queue it holds, then empties every CSV
        /// collector, the information sheet's among them, and clears the counters so names start
        /// fresh.
        /// </summary>
        public void Reset()
        {
            OutputFileName = null;
            PrintTicket = null;
            if (OutputDirectory != null)
            {
                OutputDirectory.Dispose();
                OutputDirectory = null;
            }
            if (PrintQueue != null)
            {
                PrintQueue.Dispose();
                PrintQueue = null;
            }
            StatisticsCsvAccumulator.Reset();
            InformationCsvAccumulator.Reset();
            ComparisonCsvAccumulator.Reset();
            CellCycleCsvAccumulator.Reset();
            InformationSheetCsvAccumulator.Reset();
            this.OutputNameGenerator.Reset();
        }

        /// <summary>
        /// The finalizer passes false, so managed members are left alone when collected without
        /// Dispose.
        /// </summary>
        ~ProcessorOutputAccumulator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// All release work is under disposing; a finalizer call does nothing. Setting each field
        /// to null makes a repeated Dispose call harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OutputFileName = null;
                PrintTicket = null;
                if (OutputDirectory != null)
                {
                    OutputDirectory.Dispose();
                    OutputDirectory = null;
                }
                if (PrintQueue != null)
                {
                    PrintQueue.Dispose();
                    PrintQueue = null;
                }
                if (_StatisticsCsvAccumulator != null)
                {
                    _StatisticsCsvAccumulator.Dispose();
                    _StatisticsCsvAccumulator = null;
                }
                if (_InformationCsvAccumulator != null)
                {
                    _InformationCsvAccumulator.Dispose();
                    _InformationCsvAccumulator = null;
                }
                if (_ComparisonCsvAccumulator != null)
                {
                    _ComparisonCsvAccumulator.Dispose();
                    _ComparisonCsvAccumulator = null;
                }
                if (_CellCycleCsvAccumulator != null)
                {
                    _CellCycleCsvAccumulator.Dispose();
                    _CellCycleCsvAccumulator = null;
                }
                if (_InformationSheetCsvAccumulator != null)
                {
                    _InformationSheetCsvAccumulator.Dispose();
                    _InformationSheetCsvAccumulator = null;
                }
                _OutputNameGenerator = null;
                // Clears a static shared by all printing, so disposing any one instance affects
                // every user of it.
                BasePrintConstituent.TempXpsDirectory = null;
            }
        }
        #endregion Methods
    }
}
