/*
 * Declares the per-item state: single-bit flag masks packed into one shared BitField, four text
 * formats, the data set reference, geometry and title.
 */
using System;

using System.Windows;

namespace SELRODEX.Kaluza.Model
{
	partial class CytoSettingsSheetItem
	{
		private const int CYTO_CONFIG_ITEM_COUNT = 4;

        /// <summary>
        /// Each mask is a distinct single bit, so every flag in the BitField can be set or cleared
        /// without touching the others.
        /// </summary>
        const Int32 IS_SELECTED = 0x0001;
        const Int32 IS_ALIGN_FOCUS = 0x0020;
		const Int32 _ShowDataSetNameInTitle = 0x0002;
		const Int32 _ShowLogic = 0x0004;
		const Int32 _ShowStatistics = 0x0008;
		const Int32 _ShowTotals = 0x0010;
		const Int32 _IsShowCytoName = 0x0040;
		const Int32 _IsShowAcquisitionDate = 0x0080;
		const Int32 _IsShowSettings = 0x0100;
		const Int32 _IsShowCompensation = 0x0200;
		const Int32 _IsShowDataSetName = 0x0400;
        const Int32 _IsNeedResize = 0x00000800;

		/// <summary>
		/// The format fields are readonly, so Clone and CopyTo copy values into them rather than
		/// sharing instances.
		/// </summary>
		readonly TextFormat _AxisFormat;
		readonly BitField _BitField = new BitField(_IsShowCytoName, _IsShowAcquisitionDate, _IsShowSettings, _IsShowCompensation, _IsShowDataSetName);
		DataSetRef _DataSetRef;
		/// <summary>
		/// The Layout setters replace this with a new CopySet result instead of changing it in
		/// place.
		/// </summary>
		Geometry _Geometry;
		readonly TextFormat _TextFormat;
		readonly TextFormat _StatisticsFormat;
		String _Title;
		readonly TextFormat _TitleFormat;
	}
}
