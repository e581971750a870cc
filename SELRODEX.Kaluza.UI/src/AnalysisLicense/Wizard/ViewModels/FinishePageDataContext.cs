/*
 * Data holder with four settable strings and no behaviour: page and result descriptions, a hint,
 * and a saved file's full path.
 */
using System.Windows;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    internal class FinishePageDataContext
    {
        public string PageDescription { get; set; }

        public string ResultDescription { get; set; }

        public string HintMessage { get; set; }

        public string SavedFileFullPath { get; set; }
    }
}
