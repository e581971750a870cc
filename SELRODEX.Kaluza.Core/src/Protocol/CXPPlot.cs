/*
 * Holds one plot read from a protocol. Each ...Text setter stores its raw string and calls a
 * private Update method that re-derives the typed values: gate, plot type, regions, stop settings,
 * axis parameters, positions and label visibility. Text that does not parse leaves nullable values
 * null and positions at 0. Two pairs of setters are linked. GateNumberText and GateStatisticsText
 * both rerun UpdateGate, and IndexText and XParameterText both rerun UpdateXParameter, so the X
 * result depends on both texts rather than on which was set last.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core.Protocol {
    public class CXPPlot : IPlot {

        #region [ Fields ]

        private string _AttrXText;
        private string _AttrYText;
        private int? _Gate;
        private string _GateNumberText;
        private bool _GateStatistics;
        private string _GateStatisticsText;
        private string _IndexText;
        private PlotType _PlotType;
        private string _PlotTypeText;
        /// <summary>
        /// Created once and refilled in place by UpdateRegions. Regions hands out this same list,
        /// so anyone holding it sees later changes.
        /// </summary>
        private List<int> _Regions = new List<int>();
        private string _ShowRegionsText;
        private bool _ShowXCustom;
        private bool _ShowXDescription;
        /// <summary>
        /// Name and scale start shown on both axes until a label caption is assigned.
        /// </summary>
        private bool _ShowXName = true;
        private bool _ShowXScale = true;
        private bool _ShowYCustom;
        private bool _ShowYDescription;
        private bool _ShowYName = true;
        private bool _ShowYScale = true;
        private int? _StopCount;
        private string _StopCountText;
        private bool? _UseAsStop;
        private string _UseAsStopText;
        private string _XCustomLabel;
        private string _XLabelCaptionText;
        private int? _XParameter;
        private string _XParameterText;
        private int _XPosition;
        private string _YCustomLabel;
        private string _YLabelCaptionText;
        private int? _YParameter;
        private string _YParameterText;
        private int _YPosition;

        #endregion

        #region [ Properties ]

        public string AttrXText {
            get { return _AttrXText; }
            set {
                _AttrXText = value;
                UpdateXPosition();
            }
        }

        public string AttrYText {
            get { return _AttrYText; }
            set {
                _AttrYText = value;
                UpdateYPosition();
            }
        }

        public int? Gate { get { return _Gate; } }

        public string GateNumberText {
            get { return _GateNumberText; }
            set {
                _GateNumberText = value;
                UpdateGate();
            }
        }

        public bool GateStatistics { get { return _GateStatistics; } }

        public string GateStatisticsText {
            get { return _GateStatisticsText; }
            set {
                _GateStatisticsText = value;
                UpdateGate();
            }
        }

        public string IndexText {
            get { return _IndexText; }
            set {
                _IndexText = value;
                UpdateXParameter();
            }
        }

        public PlotType PlotType { get { return _PlotType; } }

        public string PlotTypeText {
            get { return _PlotTypeText; }
            set {
                _PlotTypeText = value;
                UpdatePlotType();
            }
        }

        public IEnumerable<int> Regions { get { return _Regions; } }

        public string ShowRegionsText {
            get { return _ShowRegionsText; }
            set {
                _ShowRegionsText = value;
                UpdateRegions();
            }
        }

        public bool ShowXCustom { get { return _ShowXCustom; } }
        public bool ShowXDescription { get { return _ShowXDescription; } }
        public bool ShowXName { get { return _ShowXName; } }
        public bool ShowXScale { get { return _ShowXScale; } }

        public bool ShowYCustom { get { return _ShowYCustom; } }
        public bool ShowYDescription { get { return _ShowYDescription; } }
        public bool ShowYName { get { return _ShowYName; } }
        public bool ShowYScale { get { return _ShowYScale; } }

        public int? StopCount { get { return _StopCount; } }

        public string StopCountText {
            get { return _StopCountText; }
            set {
                _StopCountText = value;
                UpdateStopCount();
            }
        }

        public bool? UseAsStop { get { return _UseAsStop; } }

        public string UseAsStopText {
            get { return _UseAsStopText; }
            set {
                _UseAsStopText = value;
                UpdateUseAsStop();
            }
        }

        public string XCustomLabel { get { return _XCustomLabel; } }
        
        public string XLabelCaptionText {
            get { return _XLabelCaptionText; }
            set {
                _XLabelCaptionText = value;
                UpdateXLabel();
            }
        }

        public int? XParameter { get { return _XParameter; } }

        public string XParameterText {
            get { return _XParameterText; }
            set {
                _XParameterText = value;
                UpdateXParameter();
            }
        }
        
        public int XPosition { get { return _XPosition; } }
        
        public string YCustomLabel { get { return _YCustomLabel; } }
        
        public string YLabelCaptionText {
            get { return _YLabelCaptionText; }
            set {
                _YLabelCaptionText = value;
                UpdateYLabel();
            }
        }

        public int? YParameter { get { return _YParameter; } }

        public int YPosition { get { return _YPosition; } }

        public string YParameterText {
            get { return _YParameterText; }
            set {
                _YParameterText = value;
                UpdateYParameter();
            }
        }

        #endregion

        #region [ Support Methods ]

        /// <summary>
        /// The gate resets to null on every call, but GateStatistics is overwritten only when the
        /// statistics text parses, so unparsable statistics text keeps the previous flag. Any
        /// nonzero number counts as true.
        /// </summary>
        private void UpdateGate() {
            _Gate = null;
            int gateValue;
            if (Invariant.TryParse(_GateNumberText, out gateValue)) {
                _Gate = gateValue;
            }
            int statsValue;
            if (Invariant.TryParse(_GateStatisticsText, out statsValue)) {
                _GateStatistics = (statsValue != 0);
            }
        }

        /// <summary>
        /// Only the exact strings "110", "130", "170" and "250" map to a plot type. Any other text,
        /// including null or text with surrounding spaces, gives Unknown.
        /// </summary>
        private void UpdatePlotType() {
            switch (_PlotTypeText) {
                case "110":
                    _PlotType = SELRODEX.Kaluza.Core.Protocol.PlotType.Density;
                    break;
                case "130":
                    _PlotType = SELRODEX.Kaluza.Core.Protocol.PlotType.Histogram;
                    break;
                case "170":
                    _PlotType = SELRODEX.Kaluza.Core.Protocol.PlotType.Scatter;
                    break;
                case "250":
                    _PlotType = SELRODEX.Kaluza.Core.Protocol.PlotType.Report;
                    break;
                default:
                    _PlotType = SELRODEX.Kaluza.Core.Protocol.PlotType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Splits on commas and keeps each piece that parses, in order. For example, "1,x,3" gives
        /// regions 1 and 3. Duplicates are kept, so "2,2" gives 2 twice.
        /// </summary>
        private void UpdateRegions() {
            _Regions.Clear();
            string[] stringValues = (_ShowRegionsText ?? "").Split(',');
            int value;
            foreach (var stringValue in stringValues) {
                if (Invariant.TryParse(stringValue, out value)) {
                    _Regions.Add(value);
                }
            }
        }

        private void UpdateStopCount() {
            _StopCount = null;
            int value;
            if (Invariant.TryParse(_StopCountText, out value)) {
                _StopCount = value;
            }
        }

        /// <summary>
        /// Accepts only 0 and 1. Any other number, such as 2, leaves UseAsStop null, the same as
        /// unparsable text.
        /// </summary>
        private void UpdateUseAsStop() {
            _UseAsStop = null;
            int value;
            if (Invariant.TryParse(_UseAsStopText, out value)) {
                if ((value == 0) || (value == 1)) {
                    _UseAsStop = (value == 1);
                }
            }
        }

        /// <summary>
        /// The caption must not be null, because Trim is called on it. A caption starting with "$"
        /// selects the built-in parts. Exactly "$STAIN" after trimming shows only the description,
        /// while any other "$" caption, such as "$NAME", shows name and scale. Any other caption
        /// becomes the custom label and turns all built-in parts off.
        /// </summary>
        private void UpdateXLabel() {
            string text = _XLabelCaptionText.Trim();
            if (Invariant.StartsWith(text, "$", true)) {
                bool showStain = (text == "$STAIN");
                _XCustomLabel = "";
                _ShowXCustom = false;
                _ShowXDescription = showStain;
                _ShowXName = !showStain;
                _ShowXScale = !showStain;
            }
            else {
                _XCustomLabel = text;
                _ShowXCustom = true;
                _ShowXDescription = false;
                _ShowXName = false;
                _ShowXScale = false;
            }
        }

        /// <summary>
        /// XParameterText takes priority, and IndexText is used only when XParameterText does not
        /// parse. For example, XParameterText "abc" with IndexText "3" gives 3. Setting either text
        /// recomputes the result from both.
        /// </summary>
        private void UpdateXParameter() {
            _XParameter = null;
            int value;
            if (Invariant.TryParse(_XParameterText, out value)) {
                _XParameter = value;
            }
            else if (Invariant.TryParse(_IndexText, out value)) {
                _XParameter = value;
            }
        }

        /// <summary>
        /// Falls back to 0, not null, when AttrXText does not parse.
        /// </summary>
        private void UpdateXPosition() {
            _XPosition = 0;
            int value;
            if (Invariant.TryParse(_AttrXText, out value)) {
                _XPosition = value;
            }
        }

        /// <summary>
        /// Follows the same rules as UpdateXLabel for the Y axis, and a null caption likewise
        /// throws from Trim.
        /// </summary>
        private void UpdateYLabel() {
            string text = _YLabelCaptionText.Trim();
            if (Invariant.StartsWith(text, "$", true)) {
                bool showStain = (text == "$STAIN");
                _YCustomLabel = "";
                _ShowYCustom = false;
                _ShowYDescription = showStain;
                _ShowYName = !showStain;
                _ShowYScale = !showStain;
            }
            else {
                _YCustomLabel = text;
                _ShowYCustom = true;
                _ShowYDescription = false;
                _ShowYName = false;
                _ShowYScale = false;
            }
        }

        /// <summary>
        /// Unlike the X axis, there is no fallback to IndexText.
        /// </summary>
        private void UpdateYParameter() {
            _YParameter = null;
            int value;
            if (Invariant.TryParse(_YParameterText, out value)) {
                _YParameter = value;
            }
        }

        private void UpdateYPosition() {
            _YPosition = 0;
            int value;
            if (Invariant.TryParse(_AttrYText, out value)) {
                _YPosition = value;
            }
        }

        #endregion
    }
}
