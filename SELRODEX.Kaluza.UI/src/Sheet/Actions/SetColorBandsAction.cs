/*
 * Applies color band settings to the scatter plots in a sheet item selection. The constructor
 * fixes the last band's threshold at 100 and inverts the manual flag into a compute-range flag.
 * Execute then rewrites each band, keeping an item's existing color or threshold wherever the
 * matching array entry is null, and records the band count. Coalesce merges consecutive edits on
 * the same selection unless the later one starts a new interaction.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Summary description for SetColorBandsAction
    /// </summary>
    [Serializable]
    public class SetColorBandsAction : BaseAction
    {
        private ColorPattern?[] _Colors;
        private Boolean? _ComputeRange;
        private int?[] _Ranges;
        private bool _StartsNewInteraction;
        private int _BandNum = 5; // default 5
       

        public SetColorBandsAction(SheetItemSelection selection, ColorPattern?[] colors, int?[] ranges, bool? manual, bool startInteraction,int bandnum) : base(selection)
        {
            _StartsNewInteraction = startInteraction;
            _Colors = colors;
            _Ranges = ranges;
            _BandNum = bandnum;
            if (bandnum < 1)
                throw new KaluzaException("bandnum is not correct");
            // With bandnum 5, index 4 gets threshold 100 whatever the caller passed.
            _Ranges[bandnum - 1] = 100; // set the 100, band range always 100
            //我们在ColorBand里面存储的是需要手工设置ComputeRange的时候需要用到的范围
            _ComputeRange = manual;
            //而UI上这里manual是false的时候表示用户手工设置，所以需要做一个运算把手工设置标志改为false表示手工设置
            if (_ComputeRange.HasValue)
            {
                // A null flag stays null, so Execute leaves the item's current ComputeColorBands
                // unchanged.
                _ComputeRange = !_ComputeRange.Value;
            }
        }


        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetColorBandsActionDescription;
            }
        }

        public override Boolean Coalesce(IAction action)
        {
            var other = action as SetColorBandsAction;

            return other != null && !other._StartsNewInteraction && Selection.IsSameSelection(other.Selection);
        }

        public new SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<ScatterPlotSheetItem>())
            {
                sheetItem.ComputeColorBands = _ComputeRange.HasValue ? _ComputeRange.Value : sheetItem.ComputeColorBands;

                for (int i = 0; i < _Colors.Length; i++)
                {
                    // Band i is rebuilt from the arrays; for example, with _Colors[2] null and
                    // _Ranges[2] set to 40, band 2 keeps its old color and gets threshold 40.
                    sheetItem.ColorBands[i] = new ColorBand
                    {
                        Color = _Colors[i].HasValue ? _Colors[i].Value : sheetItem.ColorBands[i].Color,
                        Threshold = _Ranges[i].HasValue ? _Ranges[i].Value : sheetItem.ColorBands[i].Threshold,
                    };
                }
                
                sheetItem.ColorBandNum = _BandNum;
            }
        }
    }
}
