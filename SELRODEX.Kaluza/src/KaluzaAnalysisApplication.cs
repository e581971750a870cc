/*
 * Supplies the analysis-specific parts of the base application lifecycle: which main window is
 * built, and a license setup that runs after it, whose success flag goes back to the base class.
 */
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.AnalysisLicense;
using SELRODEX.Kaluza.Properties;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// Kaluza analysis specific code for application initialization/shut down.
    /// </summary>
    public class KaluzaAnalysisApplication : KaluzaApplication
    {
        public KaluzaAnalysisApplication(CommandLineParameters parameters, SplashScreen splash) :
            base(parameters, splash)
        {
        }

        protected override void CreateMainframe()
        {
            Mainframe = new Mainframe();
        }

        protected override bool SpecialProcessAfterMainframeCreated()
        {
            // Returns the license call's result unchanged.
            return LicensesProvider.InitializeAppLicense(1000, "Kaluza Analysis");
        }
    }
}
