/*
 * Adapter that ties one formula editor of an InformationDataPage to one column of the selected
 * row, 0 for the name and 1 for the value. Setting Value commits text through the page, text
 * changes run syntax checks against the sheet item's interpreter, and aborting restores the stored
 * text before the base abort runs.
 */
using System;
using System.Globalization;
using System.Windows;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    internal class InformationDataPageFormulaEditorContext : FormulaEditorContext
    {
        public InformationDataPageFormulaEditorContext(InformationDataPage page, int columnIndex, FormulaEditor editor)
            : base(page, editor)
        {
            ColumnIndex = columnIndex;
        }

        public new InformationDataPage Host
        {
            get { return (InformationDataPage)base.Host; }
        }

        public override string Value
        {
            // Only written to; reading throws.
            get { throw new NotSupportedException(); }
            set { Host.UpdateInformationRowChanges(ColumnIndex, value); }
        }

        public override Rect Position
        {
            get { throw new NotSupportedException(); }
        }

        public override string GetFormulaHelpArguments(string path)
        {
            return String.Format(CultureInfo.CurrentCulture, PlotConstants.InformationPlotFormulaHelpFormat, path);
        }

        public override void OnTextChanged()
        {
            // The guard is needed because InformationSheetItem casts the current state's first
            // sheet item.
            if (Host.IsValidCurrentState)
            {
                Editor.CheckSyntax(formulaText => Host.InformationSheetItem.InterpreterContext.CheckSyntax(formulaText));
            }
        }

        public override bool AbortEditor()
        {
            Host.AbortInformationRowChanges(ColumnIndex, Editor);
            return base.AbortEditor();
        }

        private int ColumnIndex;
    }
}
