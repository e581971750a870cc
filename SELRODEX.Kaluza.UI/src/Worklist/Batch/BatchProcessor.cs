/*
 * Runs one step of a batch over a BatchPresenter's input list. For the group of inputs currently
 * loaded into the model's first worklist entry, it prints or exports the chosen sheets, exports
 * statistics and saves the analysis, then opens and loads the next group. Each phase is wrapped so
 * that Kaluza exceptions are logged on the presenter and the next phase still runs, while any
 * other exception propagates. The static Process method builds the processor, can prompt for
 * outputs, and runs it inside a ProgressDialog. Afterwards it writes the accumulated statistics
 * CSV files and offers a retry for recoverable errors; the Phase field lets the dialog's error
 * callback restart a failed open or load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System.Windows.Threading;
using SELRODEX.Kaluza.Model;
using System.Windows;
using System.Printing;
using System.Globalization;
using SELRODEX.Kaluza.UI.Sheet.Output;
using System.IO;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza.UI.Worklist.Batch {
    public class BatchProcessor : BaseProcessor {
        /// <summary>
        /// Starts at 1 and advances by one per group opened, while CurrentEntryIndex advances by
        /// NumberTemplateDataSets, so this counts groups rather than inputs.
        /// </summary>
        private int _CurrentEntryDisplayIndex = 1;
        /// <summary>
        /// Stays 0 until CalculateProcessAllProgressMaximum fills it from CalculateRemainingCount.
        /// </summary>
        private int _TotalDisplayCount;
        /// <summary>
        /// Written just before each phase starts, so after a failure it names the phase that threw;
        /// the error callback in Process reads it.
        /// </summary>
        private BatchProcessor.ProcessingPhase Phase;
        private BatchPresenter Presenter { get; set; }

        public BatchProcessor( BatchPresenter presenter, BatchProcessType processType ) : base( processType, presenter.OutputAccumulator ) {
            this.Presenter = presenter;
        }

        /// <summary>
        /// The phases run in a fixed order: print, export sheets, export statistics, save, then
        /// open and load the next group. Cancellation is honoured only between phases, and only
        /// when CanCancel was true at the start. If opening or loading fails, the error is logged
        /// and the method calls itself again while the presenter still has outputs.
        /// </summary>
        protected override void PerformProcessing() {
            // Reset so that a phase left over from an earlier run is not seen by the error
            // callback in Process.
            this.Phase = BatchProcessor.ProcessingPhase.None;

            //don't want to log error if no analysis template defined for mid batch run
            if( !Presenter.IsAnalysisTemplateConfigured ) {
                return;
            }

            // Computed once, before any phase runs. If any input in the current group has errors,
            // a cancel request is ignored until every remaining phase, including opening and
            // loading the next group, has finished.
            var allowMidProcessCancel = this.CanCancel();
            if( this.IsCanceling && allowMidProcessCancel ) {
                return;
            }

            try {
                Phase = BatchProcessor.ProcessingPhase.Printing;
                this.PerformPrint();
            }
            catch( Exception ex ) {
                var kex = KaluzaException.GetKaluzaExceptionFromGenericException( ex );
                if( kex == null ) {
                    throw;
                }

                Presenter.LogError( kex );
            }

            if( this.IsCanceling && allowMidProcessCancel ) {
                return;
            }

            try {
                Phase = BatchProcessor.ProcessingPhase.ExportingSheets;
                this.PerformExportSheetToFile();
            }
            catch( Exception ex ) {
                var kex = KaluzaException.GetKaluzaExceptionFromGenericException( ex );
                if( kex == null ) {
                    throw;
                }

                Presenter.LogError( kex );
            }

            if( this.IsCanceling && allowMidProcessCancel ) {
                return;
            }

            try {
                Phase = BatchProcessor.ProcessingPhase.ExportingStatistics;
                this.PerformExportStatistics();
            }
            catch( Exception ex ) {
                var kex = KaluzaException.GetKaluzaExceptionFromGenericException( ex );
                if( kex == null ) {
                    throw;
                }

                Presenter.LogError( kex );
            }

            if( this.IsCanceling && allowMidProcessCancel ) {
                return;
            }

            try {
                Phase = BatchProcessor.ProcessingPhase.SavingAnalysis;
                this.PerformSave();
            }
            catch( Exception ex ) {
                var kex = KaluzaException.GetKaluzaExceptionFromGenericException( ex );
                if( kex == null ) {
                    throw;
                }

                Presenter.LogError( kex );
            }

			try {
				if( this.IsCanceling && allowMidProcessCancel ) {
					return;
				}

				// Opening and loading share one try block, so a failure while opening skips the
				// load.
				Phase = BatchProcessor.ProcessingPhase.OpeningDataSet;
				this.PerformOpenNext();

				Phase = BatchProcessor.ProcessingPhase.LoadingDataSet;
				this.PerformLoadNext();
			}
			catch( Exception ex ) {
				var kex = KaluzaException.GetKaluzaExceptionFromGenericException( ex );
				if( kex == null ) {
					throw;
				}

				Presenter.LogError( kex );

                Dispatcher.CurrentDispatcher.DoEvents( DispatcherPriority.Render );

				// PerformOpenNext advances CurrentEntryIndex before it opens anything. The
				// recursive call therefore runs the output phases for the group that failed, and
				// each of those checks CurrentEntryContainsNonRecoverableErrors first. It then
				// moves on to the following group. Each failing group adds one stack frame.
				if( Presenter.HasMoreOutputs ) {
					//Start the next process
					this.PerformProcessing();
				}
			}
		}

		/// <summary>
		/// Counts the enabled output phases plus 2 for open and load, multiplies by the groups
		/// remaining, and subtracts 2 because the last group has nothing after it to open or load.
		/// For example, with printing and saving enabled there are 4 phases; over 3 groups that
		/// gives 4 × 3 − 2 = 10.
		/// </summary>
		protected override int CalculateProcessAllProgressMaximum() {
            this._TotalDisplayCount = this.CalculateRemainingCount();
            var numberPhases = (this.IsExportingSheets ? 1 : 0) + (this.IsPrintingSheets ? 1 : 0) + (this.IsSavingAnalysis ? 1 : 0) + (this.IsExportingStatistics ? 1 : 0) + 2;
            return numberPhases * this._TotalDisplayCount - 2;
        }

        protected override int CalculateProcessNextProgressMaximum() {
			// With CurrentEntryIndex 0 and 2 data sets per template this is 3, so the two open and
			// load steps are counted only when the list holds more than 3 inputs.
			var numberEntriesToNext = this.Presenter.CurrentEntryIndex + this.Presenter.NumberTemplateDataSets + 1;
			var dataSetsToOpenNext = numberEntriesToNext < this.Presenter.BatchInputList.Count;

            var numberPhases = (this.IsExportingSheets ? 1 : 0) + (this.IsPrintingSheets ? 1 : 0) + (this.IsSavingAnalysis ? 1 : 0) + (this.IsExportingStatistics ? 1 : 0) + (dataSetsToOpenNext ? 2 : 0);
            return numberPhases;
		}

		/// <summary>
		/// Returns the first wrapper's sheet marked ShouldPrint; throws when no sheet is marked.
		/// </summary>
		protected override Model.Sheet DetermineFirstSheet() {
			foreach( var wrapper in Presenter.SheetsToPrint ) {
				if( wrapper.ShouldPrint ) {
					return wrapper.Sheet;
				}
			}

			throw new InvalidOperationException( "First sheet not found" );
        }

		protected override bool HasMoreEntriesToProcess {
			get { return Presenter.HasMoreOutputs; }
		}

		/// <summary>
		/// These flags only read presenter settings; their setters throw, so they cannot be changed
		/// through the processor.
		/// </summary>
		protected override bool IsExportingStatistics {
			get { return Presenter.IsExportingStatistics; }
			set { throw new InvalidOperationException(); }
		}

		protected override bool IsExportingSheets {
			// Exporting and printing depend on PrintMedia, so at most one of them is true at a
			// time. Either one also needs at least one sheet marked ShouldPrint.
			get { return Presenter.PrintMedia == PrintMedia.File && Presenter.SheetsToPrint.FirstIndex( s => s.ShouldPrint ) != -1; }
			set { throw new InvalidOperationException(); }
		}

		protected override bool IsPrintingSheets {
			get { return Presenter.PrintMedia == PrintMedia.Printer && Presenter.SheetsToPrint.FirstIndex( s => s.ShouldPrint ) != -1; }
			set { throw new InvalidOperationException(); }
		}

		protected override bool IsSavingAnalysis {
			get { return Presenter.IsSavingAnalysis; }
			set { throw new InvalidOperationException(); }
		}

		protected override string FolderBrowserDescription {
			get { return BatchResources.Batch_FolderBrowserDescription; }
		}

		protected override int CurrentEntryDisplayIndex {
			get { return this._CurrentEntryDisplayIndex; }
		}

		protected override int TotalDisplayCount {
			get { return this._TotalDisplayCount; }
        }

        protected override bool PerformUserPrompting() {
            if( this.Presenter.CurrentEntryIndex == -1 )
                return base.PerformUserPrompting();

            return base.PerformUserPrompting();
		}

		/// <summary>
		/// Prints only when printing is enabled, a print queue and ticket are both set, and the
		/// current entry has no non-recoverable errors; otherwise it does nothing.
		/// </summary>
		private void PerformPrint() {
			if( !IsPrintingSheets ) {
				return;
			}
                
            if( PrintQueue == null || PrintTicket == null ) {
				return;
			}

			if( Presenter.CurrentEntryContainsNonRecoverableErrors() ) {
				return;
			}

			this.PrintSpecifiedSheets( true );
		}

		/// <summary>
		/// Follows the same guards as PerformPrint, but it needs an output directory instead of a
		/// print queue.
		/// </summary>
		private void PerformExportSheetToFile() {
			if( !this.IsExportingSheets ) {
				return;
			}

			if( this.OutputDirectory == null ) {
				return;
			}

			if( this.Presenter.CurrentEntryContainsNonRecoverableErrors() ) {
				return;
			}

			this.PrintSpecifiedSheets( false );
		}

        /// <summary>
        /// Progress is broadcast once per call, not once per sheet. Each wrapper's sheet is looked
        /// up by ID in the protocol of the first worklist entry, so the copy belonging to the
        /// loaded entry is the one printed or exported.
        /// </summary>
        private void PrintSpecifiedSheets( bool printToPhysical ) {
			BroadcastProgressUpdate();

            var entry = Presenter.Model.Worklist[0];
			foreach( var sw in Presenter.SheetsToPrint ) {
			    if( !sw.ShouldPrint ) {
			        continue;
			    }

			    if( printToPhysical ) {
			        ExecuteSheetPrint( Presenter.Model, entry, entry.Protocol.Sheets.FindSheet( sw.Sheet.ID ) );
			    }
			    else {
			        ExecuteExportSheet( Presenter.Model, entry, entry.Protocol.Sheets.FindSheet( sw.Sheet.ID ) );
			    }
			}
		}

		private void PerformSave() {
			if( !IsSavingAnalysis ) {
				return;
			}

			if( OutputDirectory == null ) {
				return;
			}

			if( Presenter.CurrentEntryContainsNonRecoverableErrors() ) {
				return;
			}

			BroadcastProgressUpdate();

			// The name is built from the output folder, the first analysis file extension and the
			// first worklist entry.
			var fileName = NameGenerator.DetermineUniqueWorklistEntryFileName( OutputDirectory.DirectoryName, FileType.Analysis.Extensions[0], Presenter.Model.Worklist[0] );
			Presenter.FileInteraction.SaveBatchProcessOutput( Presenter.Model, fileName );
        }

		private void PerformExportStatistics() {
			if( !IsExportingStatistics ) {
				return;
			}

			if( OutputDirectory == null ) {
				return;
			}

			if( Presenter.CurrentEntryContainsNonRecoverableErrors() ) {
				return;
			}

			BroadcastProgressUpdate();

			// Statistics go into the processor's output accumulator. Process writes that
			// accumulator to disk only after the dialog finishes.
			ExecuteExportStatistics( Presenter.Model, Presenter.Model.Worklist[0], StatisticExportType.AllSheets );
		}

		/// <summary>
		/// Marks the current group Processed and advances CurrentEntryIndex by one group. It then
		/// marks the new group Processing and opens each of its inputs, from start up to end or the
		/// list count, whichever is smaller. When start is past the list, nothing is opened and no
		/// state is set.
		/// </summary>
		private void PerformOpenNext() {
			if( Presenter.BatchInputList.Count == 0 ) {
				return;
			}

            // Done before the index moves. PerformLoadNext later calls ApplyCascadedValues on the
            // newly loaded group.
            Presenter.PersistCascadedValues();

			// Has no effect on the first call, because the index is still -1 and
			// UpdateCurrentEntryProcessingState returns early.
			UpdateCurrentEntryProcessingState( ProcessedState.Processed );
			IncrementCurrentEntryIndex();

			var start = Presenter.StartCurrentEntryIndex;
			var end = Presenter.EndCurrentEntryIndex;

			if( start < Presenter.BatchInputList.Count ) {
				BroadcastProgressUpdate();

				UpdateCurrentEntryProcessingState( ProcessedState.Processing );
				for( var i = start; i < Math.Min( end, Presenter.BatchInputList.Count ); i++ ) {
					Presenter.BatchInputList.ExecuteOpen( i );
				}
			}
		}

		/// <summary>
		/// Places the opened group into the first worklist entry. An Analysis container has its
		/// whole entry replaced by the group's first input. DataSet and DataSetCollection
		/// containers have each child slot filled or cleared. When no group remains, the selected
		/// data set component is cleared instead.
		/// </summary>
		private void PerformLoadNext() {
			if( Presenter.BatchInputList.Count == 0 ) {
				return;
			}

			var container = Presenter.Model.Worklist[0];
			var start = Presenter.StartCurrentEntryIndex;
			var end = Presenter.EndCurrentEntryIndex;
            if( start < Presenter.BatchInputList.Count ) {
                BroadcastProgressUpdate();

                Presenter.Model.Worklist[0].IsSelected = true;

				switch( container.ContainerType ) {
					case ContainerType.Analysis:
						//For analysis mode, we still want to conform to batch presenter worklist requirements with the Worklist entry being the DataSetContainer
						WorklistUtilities.ReplaceWorklistUnit( Presenter.Model, Presenter.BatchInputList[start].Entry, new List<Int32>() {0}, WorklistUnit.DataSet );
						break;
					case ContainerType.DataSetCollection:
					case ContainerType.DataSet:
						var collectionIndex = 0;
                        // Runs up to end rather than the list count, so slots with no input get
                        // cleared. For example, with 2 data sets per template and 5 inputs, the
                        // last group is 4 to 6: slot 0 receives input 4 and slot 1 is cleared.
                        for( var i = start; i < end; i++ ) {
							if( i < this.Presenter.BatchInputList.Count ) {
								//plug it in after clearing the child
								WorklistUtilities.ReplaceChildWorklistUnit( Presenter.BatchInputList[i].Entry, container, collectionIndex, WorklistUnit.Analysis, false, false );
							}
							else {
								//clear the child, because there is no more files to load
								WorklistUtilities.ClearContainerChild( Presenter.Model, Presenter.Model.Worklist[0], collectionIndex );
							}
							collectionIndex++;
						}
						break;
					default:
						// Only Analysis, DataSet and DataSetCollection containers can be loaded;
						// any other type throws.
						throw new NotImplementedException();
                }

                Presenter.ApplyCascadedValues();

                Presenter.Model.PerformChange();

                Dispatcher.CurrentDispatcher.DoEvents( DispatcherPriority.Render );
			}
			else {
				new ClearSelectedComponentAction( WorklistUnit.DataSet, true ).Perform( Presenter.Model );
			}
		}

		/// <summary>
		/// Rounds the input count up to a whole number of groups, then counts the groups after
		/// CurrentEntryIndex and adds one. For example, 5 inputs with 2 per template round up to 6.
		/// At index -1 this gives (6 − 0) / 2 + 1 = 4, and at index 1 it gives (6 − 2) / 2 + 1 = 3.
		/// </summary>
		private Int32 CalculateRemainingCount() {
			Int32 container_count = Presenter.NumberTemplateDataSets;
            Int32 temp_count = Presenter.BatchInputList.Count;
            Int32 entry = Presenter.CurrentEntryIndex;

            Int32 mod = temp_count % container_count;
			if( mod > 0 ) {
				temp_count += container_count - mod;
			}

            return ( temp_count - ( entry + 1 ) ) / container_count + 1;
        }

		private void IncrementCurrentEntryIndex() {
			//Do not increment the visible entry since that is dependent on the number of active collection values
            Presenter.CurrentEntryIndex += Presenter.NumberTemplateDataSets;

			_CurrentEntryDisplayIndex++;
		}

		/// <summary>
		/// Does nothing before the first group is opened (index -1). The end of the range is
		/// clamped to the list count, so a short last group is handled.
		/// </summary>
		private void UpdateCurrentEntryProcessingState( ProcessedState state ) {
            if( Presenter.CurrentEntryIndex == -1 ) {
                return;
            }

            Int32 start = Presenter.StartCurrentEntryIndex;
            Int32 end = Presenter.EndCurrentEntryIndex;
            for( Int32 i = start; i < Math.Min( end, Presenter.BatchInputList.Count ); i++ ) {
                Presenter.BatchInputList[i].ProcessedState = state;
            }
		}

		/// <summary>
		/// Returns false as soon as any input in the current group has errors. It returns true
		/// before the first group is opened.
		/// </summary>
		private Boolean CanCancel() {
            if( this.Presenter.CurrentEntryIndex != -1 ) {
                Int32 start = Presenter.StartCurrentEntryIndex;
                Int32 end = Presenter.EndCurrentEntryIndex;
                for( Int32 i = start; i < Math.Min( end, Presenter.BatchInputList.Count ); i++ ) {
                    if( Presenter.BatchInputList[i].HasErrors )
                        return false;
                }
            }

            return true;
		}
        /// <summary>
        /// A Process All run uses the base progress text, and Process Next uses its own resource
        /// text; any other process type throws.
        /// </summary>
        protected override void BroadcastProgressUpdate() {
            if( ProcessType == BatchProcessType.All ) {
                base.BroadcastProgressUpdate();
            }
            else if( ProcessType == BatchProcessType.Next ) {
                base.BroadcastProgressUpdate( BatchResources.Batch_ProcessNext_ProgressText );
            }
            else {
                throw new NotImplementedException();
            }
        }

        #region Disposal

        protected override void Dispose( bool disposing ) {
            // Drops the presenter reference, so the processor should not run after it has been
            // disposed.
            if( disposing )
                this.Presenter = null;

            base.Dispose( disposing );
        }
        #endregion

        #region Static

        /// <summary>
        /// Process All can be cancelled from the dialog, but Process Next cannot. If prompting
        /// returns false, the processor is disposed without running. Otherwise five statistics
        /// files are written after the dialog. Recoverable errors are then handled, and the
        /// accumulator is reset once no outputs remain.
        /// </summary>
        public static void Process( BatchPresenter presenter, BatchProcessType processType, Boolean allowPromptForOutputs ) {
            ProgressDialogCancelAbility cancelAbility;
            switch( processType ) {
                case BatchProcessType.All:
                    cancelAbility = ProgressDialogCancelAbility.Allow;
                    break;
                case BatchProcessType.Next:
                    cancelAbility = ProgressDialogCancelAbility.Disallow;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            var bp = new BatchProcessor( presenter, processType );

            var process = true;
            if( allowPromptForOutputs ) {
                process = bp.PerformUserPrompting();
            }

            if( process ) {
                ProgressDialog.DoWork( cancelAbility, bp, true,
                    ( pc, ex ) => {
                        var kex = KaluzaException.GetKaluzaExceptionFromGenericException( ex );
                        if( kex == null ) {
                            ProgressDialog.CloseDialog( pc, ex );
                        }
                        else {
                            presenter.LogError( kex );
                            ProgressDialog.CleanupConstituent( pc );

                            Dispatcher.CurrentDispatcher.DoEvents( DispatcherPriority.Render );

                            if ( bp.Phase == ProcessingPhase.OpeningDataSet || bp.Phase == ProcessingPhase.LoadingDataSet ) {
                                if( bp.Presenter.HasMoreOutputs ) {
                                    //since the processing was initialized from within the constituent (on another thread) the completed event is triggered before this error handling and then we have a race condition
                                    //if the start up process is invoked on the GUI thread then it is guaranteed to be ordered after the errors
                                    Dispatcher.CurrentDispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( bp.PerformProcessing ) );
                                }
                            }
                        }
                    }
                );

                var selection = presenter.Model.Worklist.SelectedEntries.ToList();
                var performFixedExport = !Settings.Default.User_Options_UseFixedColumnExport;

                //Write statistics
                var statistics = presenter.OutputAccumulator.GetStatisticsBatchPath( StatisticsFileOutput.PopulationAndParameterStatistics );
                // Each file is written in its own try block, so one failure does not stop the
                // others. The path also serves as the error key, so a later successful write
                // removes the earlier error.
                try {
                    presenter.OutputAccumulator.StatisticsCsvAccumulator.Write( statistics, performFixedExport );
                    presenter.RemoveBatchLevelError( statistics );
                }
                catch( Exception e ) {
                    var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e );
                    if( ke == null ) {
                        throw;
                    }
                    presenter.LogBatchLevelError( statistics, ke );
                }

                var cellcycle = presenter.OutputAccumulator.GetStatisticsBatchPath( StatisticsFileOutput.CellCycleStatistics );
                try {
                    presenter.OutputAccumulator.CellCycleCsvAccumulator.Write( cellcycle, performFixedExport );
                    presenter.RemoveBatchLevelError( cellcycle );
                }
                catch( Exception e ) {
                    var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e );
                    if( ke == null ) {
                        throw;
                    }
                    presenter.LogBatchLevelError( cellcycle, ke );
                }

                var information = presenter.OutputAccumulator.GetStatisticsBatchPath( StatisticsFileOutput.InformationTableStatistics );
                try {
                    presenter.OutputAccumulator.InformationCsvAccumulator.Write( information, performFixedExport );
                    presenter.RemoveBatchLevelError( information );
                }
                catch( Exception e ) {
                    var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e );
                    if( ke == null ) {
                        throw;
                    }
                    presenter.LogBatchLevelError( information, ke );
                }

                var comparison = presenter.OutputAccumulator.GetStatisticsBatchPath( StatisticsFileOutput.ComparisonPlotStatistics );
                try {
                    presenter.OutputAccumulator.ComparisonCsvAccumulator.Write( comparison, performFixedExport );
                    presenter.RemoveBatchLevelError( comparison );
                }
                catch( Exception e ) {
                    var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e );
                    if( ke == null ) {
                        throw;
                    }
                    presenter.LogBatchLevelError( comparison, ke );
                }

                var informationSheet = presenter.OutputAccumulator.GetStatisticsBatchPath( StatisticsFileOutput.InformationSheetStatistics );
                try {
                    presenter.OutputAccumulator.InformationSheetCsvAccumulator.Write( informationSheet, performFixedExport );
                    presenter.RemoveBatchLevelError( informationSheet );
                }
                catch( Exception e ) {
                    var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e );
                    if( ke == null ) {
                        throw;
                    }
                    presenter.LogBatchLevelError( informationSheet, ke );
                }

                HandleRecoverableErrors( presenter );

                // The accumulator is reset only once the whole batch has run, so successive
                // Process Next calls keep adding to the same statistics.
                if( !presenter.HasMoreOutputs ) {
                    presenter.OutputAccumulator.Reset();
                    presenter.Model.PerformChange();
                }
            }
            else {

                bp.Dispose();
                bp = null;
            }
        }

        /// <summary>
        /// Repeats until no recovery fails or the user picks Cancel. Each pass calls Recover on
        /// every recoverable batch-level error and every recoverable input error, and removes the
        /// ones that succeed. Errors whose recovery fails stay in place and are tried again on the
        /// next pass.
        /// </summary>
        private static void HandleRecoverableErrors( BatchPresenter presenter ) {
            bool retry;
            do {
                retry = false;
                var recoverableErrors = new List<KaluzaMessage>();

                //Collect recoverable batch level errors
                var keys = new List<String>();
                foreach( var key in presenter.BatchLevelErrorKeys ) {
                    var de = presenter.GetBatchLevelError( key ) as BatchRecoverableKaluzaException;
                    if( de != null ) {
                        try {
                            de.Recover();
                            keys.Add( key );
                        }
                        catch( Exception e ) {
                            var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e ) as BatchRecoverableKaluzaException;
                            if( ke == null ) {
                                throw;
                            }

                            recoverableErrors.AddRange( ke.Messages );
                        }
                    }
                }
                // Keys are removed only after the loop over BatchLevelErrorKeys, not while that
                // collection is being enumerated.
                foreach( var key in keys ) {
                    presenter.RemoveBatchLevelError( key );
                }

                //Collect recoverable worklist entry errors
                foreach( var wrapper in presenter.BatchInputList ) {
                    // Walks the errors backwards so that RemoveError(i) does not shift errors that
                    // have not been checked yet.
                    for( var i = wrapper.ErrorCount - 1; i >= 0; i-- ) {
                        // Input errors are checked through their InnerException, while batch-level
                        // errors are cast directly.
                        var de = wrapper.GetErrorAt( i ).InnerException as BatchRecoverableKaluzaException;
                        if( de != null ) {
                            try {
                                de.Recover();
                                wrapper.RemoveError( i );
                            }
                            catch( Exception e ) {
                                var ke = KaluzaException.GetKaluzaExceptionFromGenericException( e ) as BatchRecoverableKaluzaException;
                                if( ke == null ) {
                                    throw;
                                }

                                recoverableErrors.AddRange( ke.Messages );
                            }
                        }
                    }
                }

                //Retry if more recoverable errors occurred (or were able to be addressed)
                if( recoverableErrors.Count > 0 ) {
                    // Builds one bulleted line per failed recovery, which is then trimmed and
                    // inserted into the Sheet_UnableToExport text.
                    var sb = new StringBuilder();
                    foreach( var message in recoverableErrors ) {
                        sb.Append( Resources.Common_Bullet ); sb.Append( " " );
                        sb.AppendLine( message.Message );
                    }

                    var mainWindow             = Application.Current.MainWindow;
                    var positionDocked         = false;
                    var messageBoxText         = String.Format( CultureInfo.CurrentCulture, Resources.Sheet_UnableToExport, sb.ToString().Trim() );
                    var caption                = Resources.Sheet_ExportError;
                    List<String> customButtons = new List<String>();
                    customButtons.Add( Resources.Common_Retry );
                    customButtons.Add( Resources.Common_Cancel );

                    var result = ThemedMessageBox.Show( mainWindow, positionDocked, null, messageBoxText, caption, customButtons, MessageBoxImage.Question, 1 );
                    // Retry is the first custom button, so a result of 0 runs another pass.
                    retry = result == 0;
                }
            } while( retry );
        }

        /// <summary>
        /// Listed in the order PerformProcessing runs the phases; None is the value set before any
        /// phase starts.
        /// </summary>
        private enum ProcessingPhase {
            None,
            Printing,
            ExportingSheets,
            ExportingStatistics,
            SavingAnalysis,
            OpeningDataSet,
            LoadingDataSet
        }
        #endregion
    }
}
