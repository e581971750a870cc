using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	/// <summary>
	/// Constituent for opening batch data sets
	/// </summary>
	public class OpenBatchDataSetsConstituent : ProgressConstituent
	{
		#region Fields

		/// <summary>
		/// ProgressMaximum is the number of files, and ProgressValue counts up by one for each file
		/// attempted.
		/// </summary>
		private int ProgressMaximum;
		private int ProgressValue;
		private bool IsCanceled;
		private AnalysisModel Model;
		private string[] FileNames;
		private List<FileContents> FileContentsList;
		private List<KaluzaMessage> FileOpenErrors;
		private Action<bool, bool> CountAndCancelCallback;
		private int BatchInputListCount;
		#endregion

		#region Constructors

		/// <summary>
		/// OpenBatchDataSetConstituent
		/// </summary>
		/// <param name="model">The model</param>
		/// <param name="fileNames">The list of files names to check</param>
		/// <param name="fileContentsList">the reference to the list of file contents to add to</param>
		/// <param name="fileOpenErrors">the reference to the list of file open errors</param>
		/// <param name="countAndCancelCallback">the callback to call to update the count and the cancel</param>
		/// <param name="batchInputListCount">the current count of batch input list</param>
		public OpenBatchDataSetsConstituent(AnalysisModel model, string[] fileNames,
			ref List<FileContents> fileContentsList, ref List<KaluzaMessage> fileOpenErrors, Action<bool, bool> countAndCancelCallback, int batchInputListCount)
			: base(true)
		{
			Model = model;
			FileNames = fileNames;
			// The lists are shared with the caller, and the results appear there. The ref on the
			// parameters adds nothing, because the lists are never reassigned.
			FileContentsList = fileContentsList;
			FileOpenErrors = fileOpenErrors;
			CountAndCancelCallback = countAndCancelCallback;
			BatchInputListCount = batchInputListCount;
			ProgressMaximum = fileNames.Length;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Performs the progress update
		/// </summary>
		private void PerformProgressUpdate()
		{
			// Progress is reported before the file is opened, so the dialog shows "n of max" for
			// the file currently being worked on.
			ProgressValue++;

			ProgressDialogEventArgs e = new ProgressDialogEventArgs();
			e.LeftText = string.Format(CultureInfo.CurrentCulture,
				BatchResources.Batch_OpenFileToProcess_ConstituentProgress, ProgressValue, ProgressMaximum);
			e.ProgressValue = ProgressValue;
			e.ProgressMaximum = ProgressMaximum;
			e.ProgressMinimum = 0;
			e.Trim = ProgressDialogTrim.Right;
			this.OnProgressUpdate(e);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Cancels the constituent.
		/// </summary>
		public override void Cancel()
		{
			// Only sets a flag; DoWork checks it at the top of each file, so the file already
			// being opened still finishes.
			IsCanceled = true;
		}

		/// <summary>
		/// Performs the constituent work.
		/// </summary>
		public override void DoWork()
		{
			bool isTooManyDataSetsError = false;

			List<string> fileNames = new List<string>();
			int i;
			for (i = 0; i < FileNames.Length; i++)
			{
				if (IsCanceled)
				{
					break;
				}

				PerformProgressUpdate();			

				// Try to open the requested dataset
				FileContents newFileContents = new FileContents(FileNames[i], Model.Repository, false);
				fileNames.Add(FileNames[i]);

				// Compensation errors can't be fixed by just re-adding the root file, so mark them as errors
				newFileContents.MarkCompensationFilesAsErrors();

				// Remember any error messages so we can report them back to the user
				FileOpenErrors.AddRange(newFileContents.ErrorMessages);

				// Finally - add to batch input list if we've got a dataset to add
				if (newFileContents.Worklist.Count > 0)
				{
					FileContentsList.Add(newFileContents);
					foreach (WorklistEntry e in newFileContents.Worklist)
					{
						switch (e.ContainerType)
						{
							case ContainerType.Child:
								// The limit counts datasets, not files: a child counts as one, and
								// a container or overlay adds one for each of its children.
								BatchInputListCount++;
								break;
							case ContainerType.Container:
								BatchInputListCount += e.Children.Count;
								break;
							case ContainerType.Overlay:
								BatchInputListCount += e.Children.Count;
							break;
							default:
								throw new NotSupportedException();
						}
					}
				}

				// Processing stops once the running count reaches the maximum, so the last file
				// added may push the total past it.
				if (BatchInputListCount >= Constants.MaximumBatchInputListCount)
				{
					break;
				}
			}

            // Only files that were actually attempted are audited; the list is empty if the run
            // was cancelled before the first file.
            if (SELRODEX.Kaluza.UI.AuditTrail.ProtocolLevelAuditTrail.IsAuditTrailSupported && fileNames.Count > 0)
            {
                ProtocolLevelAuditTrail.AddAuditTrailForOpenDocumentInBulk(fileNames);
            }

            // The error is raised when the count exceeds the maximum or when the loop stopped
            // before the last file; a count exactly at the maximum after the last file is not an
            // error.
            isTooManyDataSetsError = BatchInputListCount > Constants.MaximumBatchInputListCount || i < FileNames.Length - 1;

			// The callback runs before OnComplete, so the caller learns of cancellation and
			// overflow before completion is signalled.
			CountAndCancelCallback.Invoke(IsCanceled, isTooManyDataSetsError);

			this.OnComplete();
		}

		/// <summary>
		/// Dispose managed and unmanaged resources
		/// </summary>
		/// <param name="disposing">True if the method call came from Dispose method</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Model = null;
				FileNames = null;
				CountAndCancelCallback = null;
			}

			base.Dispose(disposing);
		}
		#endregion

	}
}
