/*
 * Lets the user edit a data-set label formula for one worklist entry shown in a QC report view,
 * then applies the edit to the whole worklist selection. The constructor wraps the entry, cell and
 * composite child index in a QCReportEditorHost, which the base context keeps and Host casts back.
 * Editing runs in order: CreateEditor sets View.IsEditingDataSetLabel, OnTextChanged checks syntax
 * against the host's data set, committing the Value runs an edit action, and CloseEditor clears
 * the flag.
 */
using System;
using System.Windows;
using System.Globalization;
using Microsoft.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class QCReportEditorContext : FormulaEditorContext
    {
        public QCReportEditorContext(QCReportView view, WorklistEntry entry, DataGridCell cell, int compositeChildIndex)
            : base(new QCReportEditorHost(entry, cell, compositeChildIndex))
        {
            this.View = view;
        }

        public QCReportView View { get; private set; }

        /// <summary>
        /// Hides the base Host. The cast holds because the constructor always passes a
        /// QCReportEditorHost to the base.
        /// </summary>
        public new QCReportEditorHost Host
        {
            get { return (QCReportEditorHost)base.Host; }
        }

        public override string Value
        {
            get { return Host.Formula; }
            set
            {

                // A null value throws here. Trimming first means an edit that only adds or removes
                // outer whitespace matches the stored formula and runs no action.
                string formulaText = value.Trim();
                if (Host.Formula != formulaText)
                {
                    // The action targets every selected worklist entry, not only the entry being
                    // edited, and uses this host's composite child index.
                    View.Model.Execute(
                        new EditSelectedDataSetLabelFormulaAction(
                            new WorklistModelSelection(View.Model.Worklist.SelectedEntries),
                            formulaText,
                            Host.CompositeChildIndex));

                }
            }
        }

        public override System.Windows.Rect Position
        {
            get { return Host.Position; }
        }

        public override bool CreateEditor()
        {
            // Bails out before the base creates anything, so the view's editing flag stays as it
            // was.
            if (Host.Label == null || Host.Canvas == null)
            {
                return false;
            }
            if (base.CreateEditor())
            {
             
                // Set only after the base editor exists, so a failed create never leaves the view
                // in label-editing mode.
                View.IsEditingDataSetLabel = true;
                return true;
            }
            return false;
        }

        public override string GetFormulaHelpArguments(string path)
        {
            return string.Format(CultureInfo.CurrentCulture, Resources.Common_DataSetIdentifierFormulaHelpFormat, path);
        }

        public override void CloseEditor()
        {
            base.CloseEditor();
          
            View.ResetPresenterContextMenuMembers();
            View.IsEditingDataSetLabel = false;
        }
        public override void OnTextChanged()
        {
            // CheckSyntax gets a callback that validates each formula text through the host data
            // set's display-formula check.
            Editor.CheckSyntax(formulaText =>
            {
                return Host.DataSet.CheckDisplayFormula(formulaText);
            });
        }

        public override bool OnNavigate(bool forwards)
        {
            // Navigating in either direction commits the current text and always reports the
            // navigation as handled.
            CommitEditor(true);
            return true;
        }
    }
}
