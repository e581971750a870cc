/*
 * Adapts the formula editor to edit a data set label formula inside a worklist cell. A
 * WorklistEditorHost built from the entry, cell and child index finds the canvas and label that
 * the editor overlays. Committed text is applied by executing an
 * EditSelectedDataSetLabelFormulaAction on the view's model. The view's IsEditingDataSetLabel flag
 * is set when an editor opens and cleared when it closes.
 */
using System;
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Properties;
using DataGrid=Microsoft.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;

namespace SELRODEX.Kaluza.UI.Worklist
{
    // FormulaEditorContext implementation for editing data set label formulas in the worklist.
    public class WorklistEditorContext : FormulaEditorContext
    {
        public WorklistEditorContext(WorklistView view, WorklistEntry entry, DataGridCell cell, int compositeChildIndex)
            : base(new WorklistEditorHost(entry, cell, compositeChildIndex))
        {
            View = view;
        }

        // Overridden properties
        public WorklistView View { get; private set; }
        public new WorklistEditorHost Host { get { return (WorklistEditorHost)base.Host; } }
        public override string Value {
            get { return Host.Formula; } 
            set {
                // The new text is trimmed and only executed if it differs, so "  x " against a
                // stored "x" runs nothing. The action targets every selected entry, not only the
                // host's entry.
                var trimmed = value.Trim();
                if(Host.Formula != trimmed)
                    View.Model.Execute(new EditSelectedDataSetLabelFormulaAction(new WorklistModelSelection(View.Model.Worklist.SelectedEntries),
                        trimmed, Host.CompositeChildIndex));
            } 
        }
        public override Rect Position { get { return Host.Position; } }

        // Overridden methods
        public override bool CreateEditor()
        {
            // Refuses to open when the host found no canvas or label, for example for a composite
            // entry with no children.
            if (Host.Label == null || Host.Canvas == null)
                return false;
            if (!base.CreateEditor())
                return false;
            View.IsEditingDataSetLabel = true;
            return true;
        }

        public override string GetFormulaHelpArguments(string path)
        {
            return String.Format(CultureInfo.CurrentCulture, Resources.Common_DataSetIdentifierFormulaHelpFormat, path);
        }

        public override void CloseEditor()
        {
            base.CloseEditor();
            View.ResetPresenterContextMenuMembers();
            View.IsEditingDataSetLabel = false;
        }

        public override void OnTextChanged()
        {
            // Syntax is checked against the data set being edited, which is the composite child's
            // when EditChildIndex is set.
            Editor.CheckSyntax(formulaText => Host.DataSet.CheckDisplayFormula(formulaText));
        }

        public override bool OnNavigate(bool forwards)
        {
            // Commits in either direction and always reports the navigation as handled.
            CommitEditor(true);

            // Return true to tell the call to stop moving up the call tree. Setting focus will handle 
            // veering the scroll view control to the next available control.
            return true;
        }
    }
}
