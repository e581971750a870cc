/*
 * Shows or hides statistics on sheet items through one Visit overload per item type. Correlation,
 * histogram, overlay, radar, scatter, statistics and tree plot items receive the flag. The
 * date-time, cyto settings, image, QC, information, page number and text overloads do nothing, so
 * those items keep their current state.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	[Serializable]
	public class SetShowStatisticsAction : BaseSheetItemAction
	{

		private string _Description;
		private bool ShowStatistics;

		public SetShowStatisticsAction(SheetItemSelection selection, bool showStatistics) : base(selection)
		{			
			// The show or hide text is chosen once, so Description matches the direction of the
			// change.
			_Description = showStatistics ? Properties.Resources.Sheet_ShowStatistics : Properties.Resources.Sheet_HideStatistics;
			ShowStatistics = showStatistics;
		}

		public override string Description
		{
			get { return _Description; }
		}

		public override void Visit(CorrelationSheetItem item)
		{		
			item.ShowStatistics = ShowStatistics;
		}

		public override void Visit(DateTimeSheetItem item)
		{

		}

		public override void Visit(CytoSettingsSheetItem item)
		{
		}

		/// <summary>
		/// The flag is set through the PlotSheetItem type, which the histogram, radar, scatter and
		/// tree plot items share.
		/// </summary>
		public override void Visit(HistogramPlotSheetItem item)
		{
			((PlotSheetItem)item).ShowStatistics = ShowStatistics;
		}

		public override void Visit(ImageSheetItem item)
		{
		}

		public override void Visit(QCSheetItem item)
		{
		}

		public override void Visit(InformationSheetItem item)
		{
		}

		public override void Visit(InformationExSheetItem item)
		{
		}

		public override void Visit(OverlaySheetItem item)
		{
			item.ShowStatistics = ShowStatistics;
		}

	    public override void Visit(PageNumberSheetItem item)
	    {
	    }

	    public override void Visit(RadarPlotSheetItem item)
		{
			((PlotSheetItem)item).ShowStatistics = ShowStatistics;
		}

		public override void Visit(ScatterPlotSheetItem item)
		{			
			((PlotSheetItem)item).ShowStatistics = ShowStatistics;
		}
		
		public override void Visit(StatisticsSheetItem item)
		{			
			item.ShowStatistics = ShowStatistics;
		}

        public override void Visit(TextSheetItem item)
        {
        }

		public override void Visit(TreePlotSheetItem item)
		{			
			((PlotSheetItem)item).ShowStatistics = ShowStatistics;
		}
	}
}
