/*
 * Code-behind for the analysis sheet manager, exposing its base model and presenter as the
 * analysis-specific types and the presenter as the sheet host. Linking binds the view to itself
 * and adds local sheet command bindings, which unlinking removes.
 */
using System;
using System.Windows.Controls;
using AppCore = SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public partial class AnalysisSheetManagerView : AppCore.BaseView, ISheetHostView
    {
        public AnalysisSheetManagerView()
        {
            InitializeComponent();
        }

        public new Model.AnalysisModel Model
        {
            get { return (Model.AnalysisModel)base.Model; }
        }

        public new AnalysisSheetManagerPresenter Presenter
        {
            get { return (AnalysisSheetManagerPresenter)base.Presenter; }
        }

        public BaseSheetManagerPresenter SheetHost
        {
            get { return Presenter; }
        }

        protected override void OnLinked(EventArgs e)
        {
            DataContext = this;
            SheetCommands.AddLocalBindings(this);

            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // Bindings are removed before the base unlink, the reverse of OnLinked, which adds
            // them before calling the base.
            SheetCommands.RemoveLocalBindings(this);

            base.OnUnlinked(e);
        }
    }
}
