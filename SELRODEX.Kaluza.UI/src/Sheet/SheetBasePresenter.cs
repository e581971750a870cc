/*
 * Base presenter for a sheet, linking a sheet model to its view and keeping a wrapper per sheet
 * item node. Items uses the sheet as its source only while linked. Update turns the sheet zoom
 * into a shared scale transform, syncs the wrappers, runs the subclass hook and then refreshes the
 * view. Editing commands (paste, add item, paste text) become actions run through the analysis
 * model, aimed at the current worklist entry and sheet. Tool and interaction state is read from
 * the sheet host, which is set to null on unlink along with the sheet. CreateAndLinkSheet picks
 * the presenter and view pair that match the sheet's type.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Tools;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using DataObject = System.Windows.DataObject;


namespace SELRODEX.Kaluza.UI.Sheet
{
    public class SheetBasePresenter : BasePresenter, ISheetItemHost
    {
        #region Members
        #region Private Fields

        UpdateableCollection<SheetItemNode, RegularNodeWrapper> _Items;
        Model.Sheet _Sheet;
        BaseSheetManagerPresenter _SheetHost;
        /// <summary>
        /// Starts at scale 0 and only takes the zoom-based value when Update first runs.
        /// </summary>
        ScaleTransform _ScaleTransform = new ScaleTransform(0d, 0d);

        #endregion

        #region Public Constructors

        public SheetBasePresenter(Model.Sheet sheet, BaseSheetManagerPresenter host)
        {
            _Sheet = sheet;
            _SheetHost = host;
            // There is no source until OnLinked. A node matches an existing wrapper when their IDs
            // are equal and the wrapper's presenter is not a placeholder, so placeholder wrappers
            // are replaced rather than reused.
            _Items = new UpdateableCollection<SheetItemNode, RegularNodeWrapper>(null,
                                                                                 (node, info) => info.Node != null &&
                                                                                                 node.ID == info.Node.ID &&
                                                                                                 !(info.Presenter is
                                                                                                   PlaceholderSheetItemPresenter),
                                                                                 node => new RegularNodeWrapper(node, this));

        }

        #endregion

        #region Public Properties

        public UpdateableCollection<SheetItemNode, RegularNodeWrapper> Items
        {
            get { return _Items; }
        }

        public AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        public new SheetBaseView View
        {
            get
            {
                return (SheetBaseView)base.View;
            }
        }

        #endregion
        #endregion
        #region Methods

        #region Public Methods

        public void Update()
        {
            // For example, a zoom of 150 gives a factor of 1.5 on both axes. The scale is set
            // first, then the items are synced, then the subclass hook runs, then the view
            // refreshes.
            ScaleFactor = Sheet.Zoom / 100d;
            Items.Update();
            UpdateOverride();
            // The view is refreshed only while linked; before linking, or after unlinking, only
            // the model-side state is updated.
            if (IsMVPLinked)
            {
                View.Update();
            }
        }
        #endregion
        #region Protected Methods

        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);
            _Items.SourceCollection = Sheet;
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // After this, Sheet and SheetHost return null. InteractionMode, WorklistEntry and
            // CurrentSheetToolType would then throw, because they dereference the host.
            _Sheet = null;
            _SheetHost = null;
            _Items.SourceCollection = null;
            base.OnUnlinked(e);
        }

        #endregion

        #region Private Methods

        protected virtual void UpdateOverride()
        {
        }

        #endregion
        #endregion
        #region Properties
        #region ISheetItemHost Members

        public InteractionMode InteractionMode
        {
            get { return _SheetHost.InteractionMode; }
        }

        public Model.Sheet Sheet
        {
            get { return _Sheet; }
        }

        public BaseSheetManagerPresenter SheetHost
        {
            get { return _SheetHost; }
        }

        public Model.WorklistEntry WorklistEntry
        {
            get { return _SheetHost.CurrentEntry; }
        }

        public int WorklistEntryIndex
        {
            // Goes through WorklistEntry, so it needs a host that is still set.
            get { return Model.Worklist.IndexOf(WorklistEntry); }
        }
        #endregion
        public bool IsModelValid
        {
            get { return IsMVPLinked; }
        }

         public virtual Adorner CreateSelectionAdorner(BaseSheetItemView itemView)
        {
            // Only subclasses that support selection adorners override this; the base always
            // throws.
            throw new NotSupportedException();
        }
        #endregion
        #region ISheetItemHost Members

        public void Invalidate()
        {
            if (!IsMVPLinked)
            {
                return;
            }

            View.ItemPanel.InvalidateMeasure();
        }

        /// <summary>
        /// Keeps both axes of the shared transform equal, and skips the write when the new value is
        /// within DoubleUtilities' tolerance of the current one.
        /// </summary>
        public double ScaleFactor
        {
            get { return _ScaleTransform.ScaleX; }
            private set
            {
                if (DoubleUtilities.AreClose(_ScaleTransform.ScaleX, value))
                {
                    return;
                }

                _ScaleTransform.ScaleX = value;
                _ScaleTransform.ScaleY = value;
            }
        }

        public ScaleTransform ScaleTransform
        {
            get
            {
                return _ScaleTransform;
            }
        }
        #endregion
        #region Tools and Their Properties

        public SheetTool CurrentSheetToolType
        {
            get { return _SheetHost.CurrentSheetTool; }
            set { _SheetHost.CurrentSheetTool = value; }
        }

        /// <summary>
        /// Returns true when the selection tool is already active or has just been made active.
        /// When Shift is held it keeps the current tool and returns false.
        /// </summary>
        public bool ResetToDefaultTool()
        {
            if (CurrentSheetToolType == SheetTool.Selection)
            {
                return true;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                return false;
            }

            CurrentSheetToolType = SheetTool.Selection;
            return true;

        }
        #endregion

        internal virtual void PasteItems(SheetItemSerializedData data, MousePosition position, bool link)
        {
            // The action is built through the overridable GeneratePasteAction. Any messages it
            // gathered while running are shown in one message box afterwards.
            var action = GeneratePasteAction(data, position, link);
            Model.Execute(action);

            var warning = action as INotificationSource;
            if (warning != null && warning.Messages.Count > 0)
            {
                ThemedMessageBox.Show(Application.Current.MainWindow, warning.Messages);
            }
        }

        internal virtual IAction GeneratePasteAction(SheetItemSerializedData data, MousePosition position, bool link)
        {
            // A linked paste adds linked items, and any other paste adds copies. Both are aimed at
            // the current entry's sheet and the host's EditingMasterPage.
            if (link)
            {
                return new AddLinkedSheetItemsAction(data, new SheetSelection(WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None), _SheetHost.EditingMasterPage);
            }
            return new AddExistingSheetItemsAction(data, new SheetSelection( WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None), _SheetHost.EditingMasterPage);
        }

        internal virtual void AddItem(SheetItemType type, MousePosition position)
        {            
            // position is not used by this base version; the action only gets the sheet selection
            // and the master-page flag.
            Model.Execute(new AddNewSheetItemAction(type, new SheetSelection( WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None), _SheetHost.EditingMasterPage));
        }

        internal virtual void AddMergedFileTimeHistogram(MousePosition position)
        {
            Model.Execute(new AddMergedFileTimeHistogramAction(new SheetSelection(WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None), _SheetHost.EditingMasterPage));
        }

        internal static SheetBasePresenter CreateAndLinkSheet(Model.Sheet sheet, IModel model, BaseSheetManagerPresenter host)
        {
            // A null sheet gives null with nothing created. A non-null sheet of an unhandled type
            // throws NotSupportedException.
            if (sheet == null)
            {
                return null;
            }

            SheetBasePresenter presenter = null;
            SheetBaseView view = null;

            PlotSheet plotSheet = sheet as PlotSheet;
            if (plotSheet != null)
            {
                presenter = new PlotSheetPresenter(plotSheet, host);
                view = new PlotSheetView();
            }
            else
            {
                ReportSheet reportSheet = sheet as ReportSheet;
                if (reportSheet != null)
                {
                    presenter = new ReportSheetPresenter(reportSheet, host);
                    view = new ReportSheetView();
                }
                else
                {
                    ComparedSheet comparedSheet = sheet as ComparedSheet;
                    if(comparedSheet != null)
                    {
                        presenter = new ComparedSheetPresenter(comparedSheet, host);
                        view = new ComparedSheetView();
                    }
                    else
                        throw new NotSupportedException("Sheet Type Not Supported");
                }
            }

            // The view and presenter are linked to the model before return, so the caller gets a
            // presenter that is already MVP-linked.
            Factory.Link(model, view, presenter);
            return presenter;
        }

        public virtual void FlushSheetItems()
        {
            foreach (var item in Items)
            {
                // Marks every current item presenter as not displayed; it does not remove any item
                // from the collection.
                item.Presenter.IsSheetItemDisplayed = false;
            }
        }

        /// <summary>
        /// paste text directly to the sheet textbox
        /// </summary>
        internal void PasteAsTextItems(string itemData)
        {
            PasteTextToTextSheetItemAction action = new PasteTextToTextSheetItemAction(new SheetSelection(WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None), itemData);
            Model.Execute(action);
        }
    }
}
