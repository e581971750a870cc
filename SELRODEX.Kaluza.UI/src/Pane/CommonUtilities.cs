using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Worklist;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Helpers shared by the panes: number formatting, name check results, and the child of the
    /// selected composite or compensation entry that the panes show.
    /// </summary>
    public static class CommonUtilities
    {
        /// <summary>
        /// Formats a number with a fixed count of decimals in the current culture.
        /// </summary>
        public static string FormatNumberWithDecimalPlaces(double value, int decimalPlaces)
        {
            return value.ToString("F" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Turns the result of a model name check into the case the pane reports; None when the
        /// name passed.
        /// </summary>
        public static ErrorCase GetErrorCase(KaluzaException result)
        {
            if (result == null || result.Messages.Count == 0)
                return ErrorCase.None;

            switch (result.Messages[0].ErrorCode)
            {
                case ModelMessages.ValidationEmptyCode:
                    return ErrorCase.Blank;
                case ModelMessages.ValidationLeadingSpaceCode:
                case ModelMessages.ValidationTrailingSpaceCode:
                    return ErrorCase.WhiteSpace;
                case ModelMessages.ValidationValueAlreadyExistsCode:
                    return ErrorCase.Unique;
                default:
                    return ErrorCase.InvalidCharacters;
            }
        }

        /// <summary>
        /// Gets the index of the selected child of the single selected composite or compensation
        /// entry; 0 for a single selected plain entry, whose one data set its callers find at 0;
        /// -1 when there is none.
        /// </summary>
        public static int GetSelectedChildIndex(this IModel model)
        {
            AnalysisModel analysisModel = model.GetAnalysisModel();
            if (analysisModel == null || analysisModel.Worklist.SelectedEntryCount != 1)
                return -1;

            WorklistEntry entry = analysisModel.Worklist[analysisModel.Worklist.SelectedEntryIndex];
            if (!entry.IsComposite() && !entry.IsCompensation())
                return 0;

            return entry.Children.SelectedEntryCount == 1 ? entry.Children.SelectedEntryIndex : -1;
        }

        /// <summary>
        /// Gets whether the index names a child of the single selected composite or compensation
        /// entry.
        /// </summary>
        public static bool IsSelectedChildIndexValid(IModel model, int index)
        {
            AnalysisModel analysisModel = model.GetAnalysisModel();
            return analysisModel != null && analysisModel.AreSelectionAndChildIndexValid(index);
        }

        /// <summary>
        /// Selects one child of the single selected composite or compensation entry; false, and
        /// no change, when the index names none.
        /// </summary>
        public static bool SetSelectedChildIndex(IModel model, int index)
        {
            if (!IsSelectedChildIndexValid(model, index))
                return false;

            AnalysisModel analysisModel = model.GetAnalysisModel();
            Model.Worklist children = analysisModel.Worklist[analysisModel.Worklist.SelectedEntryIndex].Children;
            model.Execute(new SetWorklistSelectionAction(children, children.SelectedEntries.ToList(), new[] { children[index] }, true));
            return true;
        }
    }
}
