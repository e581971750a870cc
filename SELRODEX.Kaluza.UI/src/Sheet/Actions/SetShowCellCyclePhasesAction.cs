/*
 * Records which cell cycle phases (G1, G2, S) should be shown on cell cycle plots. Execute
 * resolves the stored selection against the analysis model and writes all three flags onto each
 * selected item, handled as a CellCyclePlotSheetItem. Description builds its text from the names
 * of the phases that are on.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	class SetShowCellCyclePhasesAction : BaseAction
	{
		private SheetItemSelection _Selection;
		private bool _ShowG1 = true;
		private bool _ShowG2 = true;
		private bool _ShowS = true;

		public SetShowCellCyclePhasesAction(SheetItemSelection selection, bool showG1, bool showG2, bool showS)
		{
			_Selection = selection;
			_ShowG1 = showG1;
			_ShowG2 = showG2;
			_ShowS = showS;
		}

		public override string Description
		{
			get
			{
				// With all three phases on, the result is the G1 text, a space, the G2 text, a
				// space, then the S text.
				string phases = "";

				if (_ShowG1)
					phases = Properties.Resources.CellCyclePhases_G1;

				if (_ShowG2)
					phases += " " + Properties.Resources.CellCyclePhases_G2;

				if (_ShowS)
					phases += " " + Properties.Resources.CellCyclePhases_S;

				return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Show_CellCyclePhasesActionDescription, phases);
			}
		}

		protected override void Execute(IModel model)
		{
			var analysisModel = model as AnalysisModel;

			var sheetItems = _Selection.GetSheetItems(analysisModel);

			foreach (SheetItem sheetItem in sheetItems)
			{
				var cellCyclePlot = sheetItem as CellCyclePlotSheetItem;

				// Every item gets all three flags, so a phase passed as false is hidden even if it
				// was shown before.
				cellCyclePlot.ShowG1Phase = _ShowG1;
				cellCyclePlot.ShowG2Phase = _ShowG2;
				cellCyclePlot.ShowSPhase = _ShowS;
			}
		}
	}
}
