/*
 * Connects the analysis activity's pane views and sheet manager view to their presenters, and
 * keeps each linked part so that view state can be saved and restored together. Run builds a part
 * for each view and hands it to Link. Link passes the part's model, view and presenter to
 * Factory.Link and then records the part in a shared list. SaveState and LoadState walk that list
 * in link order.
 */
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The presenter used by the <c>BaseActivity</c> class</summary>
    public class BaseActivityPresenter : BasePresenter
    {
        /// <summary>
        /// Narrows the base model to AnalysisModel; the cast throws if a model of another type was
        /// linked.
        /// </summary>
        public new AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }
        /// <summary>
        /// Narrows the base view the same way, so Run can reach the pane views that
        /// BaseActivityView exposes.
        /// </summary>
        public new BaseActivityView View
        {
            get
            {
                return (BaseActivityView)base.View;
            }
        }

        protected IList<ActivityUI> ActivityUIs
        {
            get
            {
                return _ActivityUIs;
            }
        }

        /// <summary>
        /// Link the UI components together.</summary>
        public virtual void Run(BaseActivity activity)
        {
            // Create the pane UI's.
            Link(new ActivityUI(Model, View.ParameterView, new ParameterPresenter()));
            Link(new ActivityUI(Model, View.CompensationView, new CompensationPresenter()));
            Link(new ActivityUI(Model, View.ColorPrecedenceView, new ColorPrecedencePresenter()));
            Link(new ActivityUI(Model, View.ProtocolOptionView, new ProtocolOptionPresenter()));

            // Create the sheet manager UI.

            var analysisSheetManagerPresenter = new AnalysisSheetManagerPresenter();

            // Only an AnalysisActivity lets the sheet manager load plugins; any other activity
            // passed to Run sets this to false.
            analysisSheetManagerPresenter.IsPermitLoadPlugins = activity is AnalysisActivity;

            Link(new ActivityUI(Model, View.SheetManagerView, analysisSheetManagerPresenter));
        }

        /// <summary>
        /// Links a part of the UI together.</summary>
        protected void Link(ActivityUI ui)
        {
            Factory.Link(ui.Model, ui.View, ui.Presenter);
            // Only parts passed through Link are recorded, so SaveState and LoadState reach
            // exactly these views.
            ActivityUIs.Add(ui);
        }

        public void SaveState()
        {
            // Before Run has linked anything the list is empty, and nothing is saved.
            foreach (var ui in ActivityUIs)
            {
                ui.View.SaveState();
            }
        }

        public void LoadState()
        {
            foreach (var ui in ActivityUIs)
            {
                ui.View.LoadState();
            }
        }


        /// <summary>
        /// Holds one model, view and presenter triple; the private setters keep a part from being
        /// changed after it is built.
        /// </summary>
        protected class ActivityUI
        {
            public ActivityUI(BaseModel model, BaseView view, BasePresenter presenter)
            {
                Model = model;
                View = view;
                Presenter = presenter;
            }

            public BaseModel Model { get; private set; }
            public BaseView View { get; private set; }
            public BasePresenter Presenter { get; private set; }
        }

        /// <summary>
        /// Shared list that Link fills; nothing in this class removes entries from it.
        /// </summary>
        private List<ActivityUI> _ActivityUIs = new List<ActivityUI>();
    }
}
