using System.Windows;
using System.Security.Permissions;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using Microsoft.VisualBasic.ApplicationServices;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// This class is the single instance manager class for the Kaluza Analysis application.
    /// </summary>
    internal class AnalysisSingleInstanceManager : SingleInstanceManager
    {
        /// <summary>
        /// Gets the name of the splash screen for this application.
        /// </summary>
        /// <value>
        /// A string containing the name of the splash screen for this 
        /// application.
        /// </value>
        protected override string SplashScreenName
        {
            // Pack-relative path to the splash image shown by the base single-instance manager.
            get { return "Common/images/splash/AnalysisSplashFinal.png"; }
        }

        /// <summary>
        /// Logger registration runs before base startup so that startup itself can be logged.
        /// </summary>
        private static void InitializeLogger()
        {
            // LogManager Initialize
            ExceptionLoggerUtilities.RegisterLogger();
            Activity.RegisterLogger();
            SQLiteLogger.Initialize();           
        }

        private static void FinalizeLogger()
        {
            // Called after base disposal, so logging stays available until the base class has
            // finished shutting down.
            SQLiteLogger.Terminate();
        }

        /// <summary>
        /// Creates the Application object for this process. Creates common application (which must
        /// be aware of MultiInstance command line).
        /// </summary>
        /// <param name="parameters">The command line parameters of the Kaluza application.</param>
        protected override void CreateApplication(CommandLineParameters parameters)
        {
            // Create our application class object.
            App = new KaluzaAnalysisApplication(parameters, this.SplashWindow);
        }

        /// <summary>
        /// Handles the <c>Startup</c> events.
        /// </summary>
        /// <param name="eventArgs"><see cref="Microsoft.VisualBasic.ApplicationServices.StartupEventArgs"/></param>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            // Order matters: the loggers must exist before base.OnStartup runs and creates the
            // application.
            InitializeLogger();
            return base.OnStartup(eventArgs);
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed before the SQLite logger is terminated.
            base.Dispose(disposing);
            FinalizeLogger();
        }
    }
}
