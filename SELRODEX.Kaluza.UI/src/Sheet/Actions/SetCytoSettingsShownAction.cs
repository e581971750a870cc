/*
 * Writes five show or hide flags onto each instrument-settings item in the selection, and items of
 * any other type are skipped. Every flag is always written, because none of them is nullable. Each
 * item is then marked for resizing and kept inside the sheet.
 */
using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Sets which instrument-setting sections a settings item shows.
    /// </summary>
    [Serializable]
    public class SetCytoSettingsShownAction : BaseAction
    {
        /// <summary>
        /// Holds the data-set-name flag, which is written to IsShowDataSetName.
        /// </summary>
        bool IsShowDateSetName;
        bool IsShowCytoName;
        bool IsShowDate;
        bool IsShowCompensation;
        bool IsShowSettings;

        /// <summary>
        /// The parameter order differs from the field order: data-set name, cytometer name, date,
        /// settings, then compensation. Callers must pass settings before compensation.
        /// </summary>
        public SetCytoSettingsShownAction(SheetItemSelection selection, bool isShowDateSetName, bool isShowCytoName, bool isShowDate, bool isShowSettings, bool isShowCompensation)
			: base(selection)
		{
            IsShowCytoName = isShowCytoName;
            IsShowDate = isShowDate;
            IsShowSettings = isShowSettings;
            IsShowCompensation = isShowCompensation;
            IsShowDateSetName = isShowDateSetName;
		}

        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_SetCytoSettingsShownActionDescription);
            }
        }

        public SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        /// <summary>
        /// The model is cast directly, so a model that is not an AnalysisModel throws
        /// InvalidCastException instead of being skipped.
        /// </summary>
        protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
        {
            foreach (CytoSettingsSheetItem item in Selection.GetSheetItems((AnalysisModel)model).OfType<CytoSettingsSheetItem>())
            {
                item.IsShowCytoName = IsShowCytoName;
                // The date flag controls the acquisition-date section.
                item.IsShowAcquisitionDate = IsShowDate;
                item.IsShowSettings = IsShowSettings;
                item.IsShowCompensation = IsShowCompensation;
                item.IsShowDataSetName = this.IsShowDateSetName;
                // Shown sections change the content size, so the item is flagged for resizing and
                // then kept inside the sheet.
                item.IsNeedResize = true;
                item.Owner.Sheet.ConstrainItemPosition(item);
            }
        }

    }
}
