using System;
using System.Collections.Generic;
using System.Windows.Threading;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Worklist;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// Presenter for the analysis tab: links the worklist after the panes and the sheet
    /// manager, and opens the files given on the command line.</summary>
    public class AnalysisActivityPresenter : BaseActivityPresenter
    {
        public new AnalysisActivityView View
        {
            get { return (AnalysisActivityView)base.View; }
        }

        public override void Run(BaseActivity activity)
        {
            base.Run(activity);
            Link(new ActivityUI(Model, View.WorklistView, new WorklistPresenter(activity.MruManager)));
        }

        /// <summary>
        /// Opens the files into the worklist once the window has finished its startup work; a
        /// null or empty list opens nothing.</summary>
        public void ProcessCommandLineFiles(IList<string> files)
        {
            if (files != null && files.Count > 0)
            {
                View.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => WorklistCommands.ExecuteOpen(View.WorklistView, files)));
            }
        }
    }
}
