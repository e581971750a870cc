/*
 * Starts the process: it reads the application mode, shows an error box and quits when there is
 * none, runs early startup with the raw arguments, then hands them to a single-instance manager.
 * The analysis model is initialized before the manager runs and terminated after it is disposed,
 * so the model lasts for the whole run.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core.KaluzaAInstallerHelper;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Properties;
using SELRODEX.Kaluza.UI.AnalysisLicense;

namespace SELRODEX.Kaluza
{
	public sealed class EntryPoint
	{
		EntryPoint()
		{
		}

		[STAThread]
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static void Main(string[] args)
		{
            // Check which mode the current process should be opened in 
            KaluzaModes? processMode = AppModeUtility.GetApplicationMode();
            // A null mode ends Main here, before startup, the language update or the model are
            // touched.
            if (processMode.HasValue)
            {
                ApplicationMode.CurrentMode = processMode.Value;
            }
            else
            {
                MessageBox.Show(Resources.Main_ApplicationCorrupted,
                                Resources.Main_ApplicationName,
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                return;

            }
            Startup.RunMeFirst(args);
            if (processMode.Value == KaluzaModes.Unknown)
            {
                LanguagePackUtilities.UpdateLanguage();
            }

            // Run the application
            using (var singleInstanceMgr = new AnalysisSingleInstanceManager())
            {
                AnalysisModel.Initialize();
                try
                {
                    singleInstanceMgr.Run(args);
                }
                catch (CantStartSingleInstanceException ex)
                {
                    // Only this exception is caught; it is logged, and Main still goes on to the
                    // model teardown below.
                    KaluzaExceptionLogger.AppendExceptionToLogFile(ex);
                }
            }
            AnalysisModel.Terminate();
		}
    }
}
