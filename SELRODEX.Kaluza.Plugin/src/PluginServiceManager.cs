/*
 * Gives plugin code one access point to the host's analysis model and sheet UI. The constructor
 * keeps the host model and the presenter, both cast with as. Every other property is computed on
 * each read by walking from those two: from the model to the worklist, the selected entry, its
 * protocol and its sheets, or from the presenter to the sheet presenter and its views. Nothing is
 * cached, so each result follows the selection and sheet that are current at the time of the call.
 */
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;
using System;

namespace SELRODEX.Kaluza.Plugin
{
    internal class PluginServiceManager
    {
        public AnalysisModel Model
        {
            get; set;
        }

        public PluginServiceManager(Kaluza.Core.IModel HostModel, Kaluza.Core.IPresenter analysisSheetManagerPresenter)
        {
            // If the host model is not an AnalysisModel, Model becomes null and Analysis, Worklist
            // and the selection properties throw on first read; the presenter cast below behaves
            // the same way for the view properties.
            Model = HostModel as AnalysisModel;
            CurrentAnalysisSheetManagerPresenter = analysisSheetManagerPresenter as AnalysisSheetManagerPresenter;
        }

        public Analysis Analysis
        {
            get
            {
                return Model.Analysis;
            }
        }

        public Worklist Worklist
        {
            get
            {
                return Model.Worklist;
            }
        }

        public WorklistEntry CurrentWorkListEntry
        {
            get
            {
                // Yields an entry only when exactly one is selected; with none or several selected
                // it is null, and so are Protocol, SheetList and CurrentSelectedSheet.
                if (1 == Model.Worklist.SelectedEntries.Count())
                {
                    return Worklist[Worklist.SelectedEntryIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        public WorklistEntry GetSelectedTopWorkListEntry()
        {
            WorklistEntry wle = null;
            // Requires a single selected entry, because when CurrentWorkListEntry is null this
            // dereference throws. An entry whose owner has no owner is returned itself; otherwise
            // the entry two levels up, its owner's owner, is taken.
            if (CurrentWorkListEntry.Owner.Owner == null)
            {
                wle = CurrentWorkListEntry;
            }
            else
            {
                wle = CurrentWorkListEntry.Owner.Owner;
            }
            return wle;
        }

        public Protocol Protocol
        {
            get
            {
                if (CurrentWorkListEntry == null)
                {
                    return null;
                }
                // An entry that has children takes the protocol of its owner's owner, or its own
                // when it is a top-level entry.
                if (CurrentWorkListEntry.Children.Count > 0)
                {
                    return GetSelectedTopWorkListEntry().Protocol;
                }
                else
                {
                    return CurrentWorkListEntry.Protocol;
                }
            }
        }

        public SheetList SheetList
        {
            get
            {
                if (null != Protocol)
                {
                    return Protocol.Sheets;
                }
                else
                {
                    return null;
                }
            }
        }

        public Sheet CurrentSelectedSheet
        {
            get
            {
                if (null != Protocol)
                {
                    return Protocol.Sheets.SelectedSheet;
                }
                else
                {
                    return null;
                }
            }
        }

        public AnalysisSheetManagerPresenter CurrentAnalysisSheetManagerPresenter
        {
            get;
            set;
        }

        public SheetBasePresenter CurrentSheetPresenter
        {
            get
            {
                return CurrentAnalysisSheetManagerPresenter.CurrentSheetPresenter;
            }
        }

        public AnalysisSheetManagerView CurrentAnalysisSheetManagerView
        {
            get
            {
                return CurrentAnalysisSheetManagerPresenter.View;
            }
        }

        public SingleSelectionView CurrentSingleSelectionView
        {
            get
            {
                // Direct cast: throws InvalidCastException if the manager view's Content is some
                // other control.
                return (SingleSelectionView)CurrentAnalysisSheetManagerView.Content;
            }
        }

        public SheetBaseView CurrentSheetView
        {
            get
            {
                return CurrentSheetPresenter.View;
            }
        }

    }
}
