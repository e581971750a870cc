/*
 * Holds the outcome of one cell-cycle fit, meaning the G1, G2 and S curves and the statistics
 * derived from them, and draws it over a histogram. SynchCellCycleResult fills it from a
 * successful analysis, and AnalysisFailed replaces it with zeros and sets ShowError. The owning
 * plot calls one of these and then Draw or DrawFailMessage depending on ShowError. Draw paints
 * translucent areas under each enabled curve, a legend along the top right, an optional statistics
 * column below it and an optional algorithm label at the top left. The pen and brushes are created
 * on first use and reused across draws, and all on-screen text is built through TextUtilities.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot {

    public class CellCycleResults {
        private Double[] _RawHistogram;
        private Double[] _G1;
        private Double[] _G2;
        private Double[] _S;
        private Double _G1CV;
        private Double _G2CV;
        private Double _Ratio;
        private Double _G1Mean;
        private Double _G2Mean;
        private Double _AllEvents;
        private Double _G1Percentage;
        private Double _G2Percentage;
        private Double _SPercentage;
        private Double _DiploidPercentage;
        /// <summary>
        /// Font sizes and legend box sizes are multiplied by the plot scale when drawn, except the
        /// failure message font, which is used unscaled; _Margin is never scaled.
        /// </summary>
        private const Double _LegendFontSize = 15.6671;
        private const Double _OutPutFontSize = 10.667;
        private const Double _FailedMessageFontSize = 18.6671;
        private const Double _LegendWidth = 18;
        private const Double _LegendHeight = 18;
        private const Double _Margin = 5;
        /// <summary>
        /// Created lazily and then reused for every curve area and legend box.
        /// </summary>
        private Pen _Pen;
        private Brush _G1Brush;
        private Brush _G2Brush;
        private Brush _SBrush;
        private Brush _EventBrush;
        /// <summary>
        /// Starts as Unknown, which GetAlgorithmText maps to an empty name.
        /// </summary>
        private CellCycleAnalysis.Alogrithm _AlgorithmType = CellCycleAnalysis.Alogrithm.Unknown;
        /// <summary>
        /// Set true by AnalysisFailed and false by SynchCellCycleResult, and the owning plot reads
        /// it to choose between the failure message and the curves.
        /// </summary>
        private Boolean _ShowError;

        public Double[] G1 {
            get {
                return _G1;
            }
            set {
                _G1 = value;
            }
        }

        public Double[] G2 {
            get {
                return _G2;
            }
            set {
                _G2 = value;
            }
        }

        public Double[] S {
            get {
                return _S;
            }
            set {
                _S = value;
            }
        }

        public Double G1CV {
            get {
                return _G1CV;
            }
            set {
                _G1CV = value;
            }
        }

        public Double G2CV {
            get {
                return _G2CV;
            }
            set {
                _G2CV = value;
            }
        }

        public Double Ratio {
            get {
                return _Ratio;
            }
            set {
                _Ratio = value;
            }
        }

        public Double G1Mean {
            get {
                return _G1Mean;
            }
            set {
                _G1Mean = value;
            }
        }

        public Double G2Mean {
            get {
                return _G2Mean;
            }
            set {
                _G2Mean = value;
            }
        }

        public Double AllEvents {
            get {
                return _AllEvents;
            }
            set {
                _AllEvents = value;

            }
        }

        public Double G1Percentage {
            get {
                return _G1Percentage;
            }
            set {
                _G1Percentage = value;
            }
        }

        public Double G2Percentage {
            get {
                return _G2Percentage;
            }
            set {
                _G2Percentage = value;
            }
        }

        public Double SPercentage {
            get {
                return _SPercentage;
            }
            set {
                _SPercentage = value;
            }
        }

        public Double DiploidPercentage {
            get {
                return _DiploidPercentage;
            }
            set {
                _DiploidPercentage = value;
            }
        }

        public Boolean ShowError {
            get {
                return _ShowError;
            }
            set {
                _ShowError = value;
            }
        }

        public CellCycleAnalysis.Alogrithm AlgorithmType {
            get { return _AlgorithmType; }
            set { _AlgorithmType = value; }
        }

        /// <summary>
        /// Black pen two units thick, created on first read, that outlines each phase area and
        /// legend box; its thickness also offsets the curve geometry in the private Draw.
        /// </summary>
        public Pen Pen {
            get {
                if (_Pen == null) {
                    SolidColorBrush blackBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    _Pen = new Pen(blackBrush, 2);
                }
                return _Pen;
            }
        }

        /// <summary>
        /// The fills are translucent so overlapping phase areas and the histogram beneath stay
        /// visible, and each brush also fills the matching legend box.
        /// </summary>
        private Brush G1Brush {
            get {
                if (_G1Brush == null) {
                    _G1Brush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                }
                return _G1Brush;
            }
        }

        private Brush G2Brush {
            get {
                if (_G2Brush == null) {
                    _G2Brush = new SolidColorBrush(Color.FromArgb(80, 0, 255, 0));
                }
                return _G2Brush;
            }
        }

        private Brush SBrush {
            get {
                if (_SBrush == null) {
                    _SBrush = new SolidColorBrush(Color.FromArgb(60, 255, 255, 0));
                }
                return _SBrush;
            }
        }

        private Brush EventBrush {
            get {
                if (_EventBrush == null) {
                    _EventBrush = new SolidColorBrush(Color.FromArgb(50, 106, 106, 106));
                }
                return _EventBrush;
            }
        }

        /// <summary>
        /// The phase percentages divide by the sum of the three phase counts, so they total about
        /// 100 after rounding: counts of 600, 150 and 250 give 60, 15 and 25. The diploid
        /// percentage compares that sum with AllEvent and is capped at 100 by Math.Min, so with
        /// 1250 events it is 1000/1250, or 80. G1CV is the G1 standard deviation over the G1 mean
        /// as a percent (4 over 80 gives 5), and Ratio is G2Mean/G1Mean (160/80 gives 2).
        /// </summary>
        public void SynchCellCycleResult(CellCycleAnalysis analysis, Double[] data) {
            _RawHistogram = data;
            _G1 = analysis.G1;
            _G2 = analysis.G2;
            _S = analysis.S;
            // The means are rounded here, but the CV and ratio below are computed from the
            // unrounded analysis means.
            _G1Mean = Math.Round(analysis.G1Mean, 2);
            _G2Mean = Math.Round(analysis.G2Mean, 2);
            _AllEvents = analysis.AllEvent;
            Double phaseEvents = (analysis.G1EventCount + analysis.G2EventCount + analysis.SEventCount);
            _G1Percentage = Math.Round(analysis.G1EventCount / phaseEvents * 100, 2);
            _G2Percentage = Math.Round(analysis.G2EventCount / phaseEvents * 100, 2);
            _SPercentage = Math.Round(analysis.SEventCount / phaseEvents * 100, 2);
            _G1CV = Math.Round(analysis.G1Stdev / analysis.G1Mean * 100, 2);
            _Ratio = Math.Round(analysis.G2Mean / analysis.G1Mean, 2);
            _DiploidPercentage = Math.Round(Math.Min(phaseEvents, _AllEvents) / _AllEvents * 100, 2);
            _ShowError = false;
        }

        /// <summary>
        /// Replaces each curve with 1024 zeros and zeroes the statistics set here, then sets
        /// ShowError so the plot draws only the failure message.
        /// </summary>
        public void AnalysisFailed() {
            _RawHistogram = new Double[1024];
            _G1 = new Double[1024];
            _G2 = new Double[1024];
            _S = new Double[1024];
            _G1Mean = 0;
            _G2Mean = 0;
            _G1Percentage = 0;
            _G2Percentage = 0;
            _SPercentage = 0;
            _G1CV = 0;
            _Ratio = 0;
            _AllEvents = 0;
            _ShowError = true;
        }

        /// <summary>
        /// Passes the text through the one-string TextUtilities overload, so it is drawn in black.
        /// </summary>
        public FormattedText OutPutMessage(String message, Double fontSize) {
            return TextUtilities.GetText("{0}", message, fontSize);
        }

        public FormattedText OutPutFailedMessage(Double fontSize) {
            return TextUtilities.GetText("{0}", Properties.Resources.CellCycleFailedMessage, fontSize);
        }

        /// <summary>
        /// The phase label comes first and the format second, so a percentage of 60 and a mean of
        /// 80.5 give the G1 label followed by ": 60 at 80.5", in blue.
        /// </summary>
        public FormattedText OutPutG1(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_G1, "{0}: {1} at {2}", _G1Percentage, _G1Mean, fontSize);
        }

        public FormattedText OutPutG2(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_G2, "{0}: {1} at {2}", _G2Percentage, _G2Mean, fontSize);
        }

        /// <summary>
        /// S has no mean, so only the percentage is filled in.
        /// </summary>
        public FormattedText OutPutS(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_S, "{0}: {1}", _SPercentage, fontSize);
        }

        public FormattedText OutPutG1CV(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_CV, "{0} : {1}", _G1CV, fontSize);
        }

        /// <summary>
        /// Uses the literal "G2" as its label, giving "G2 CV :" followed by the value.
        /// </summary>
        public FormattedText OutPutG2CV(Double fontSize) {
            return TextUtilities.GetText("G2", "{0} CV :{1}", _G2CV, fontSize);
        }

        public FormattedText OutputRatio(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_Ratio, "{0} : {1}", _Ratio, fontSize);
        }

        public FormattedText OutputAllEvents(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_AllEvents, "{0} : {1}", _AllEvents, fontSize);
        }

        public FormattedText OutputDiploid(Double fontSize) {
            return TextUtilities.GetText(Properties.Resources.CellCycle_Diploid, "{0} : {1}", _DiploidPercentage, fontSize);
        }

        /// <summary>
        /// Goes through the two-string overload, so both the algorithm caption and the name are
        /// drawn in blue.
        /// </summary>
        public FormattedText OutputAlgorithm(Double fontSize) {
            String type = GetAlgorithmText();
            return TextUtilities.GetText("{0} : {1}", Properties.Resources.CellCycle_Algorithm, type, fontSize);
        }

        /// <summary>
        /// Only the two named algorithms have display names; any other value, including Unknown,
        /// leaves nothing after the colon.
        /// </summary>
        private String GetAlgorithmText() {
            if (AlgorithmType == CellCycleAnalysis.Alogrithm.Fox) {
                return Properties.Resources.CellCycle_FitModel_Fox;
            } else if (AlgorithmType == CellCycleAnalysis.Alogrithm.OrmerodJVWartson) {
                return Properties.Resources.CellCycle_FitModel_Watson;
            } else {
                return String.Empty;
            }
        }

        /// <summary>
        /// Curves are drawn in the order G1, G2, S, so later fills paint over earlier ones where
        /// they overlap, and a curve is skipped when its array is null or its flag is off. The
        /// legend is drawn every time, while the statistics and the algorithm label depend on their
        /// flags.
        /// </summary>
        public void Draw(DrawingContext dc, ScaledAxis axis, Double width, Double height, Boolean showG1, Boolean showS, Boolean showG2, Boolean ShowStatistics, Double scale, Boolean showAlgorithm) {
            if (_G1 != null && showG1) {
                Draw(dc, G1Brush, Pen, axis, width, height, _G1);
            }

            if (_G2 != null && showG2) {
                Draw(dc, G2Brush, Pen, axis, width, height, _G2);
            }

            if (_S != null && showS) {
                Draw(dc, SBrush, Pen, axis, width, height, _S);
            }

            DrawLegend(dc, width, height, scale);

            if (ShowStatistics) {
                DrawPhaseStatistics(dc, width, height, scale);
            }

            if (showAlgorithm) {
                DrawAlgorithm(dc, width, height, scale);
            }
        }

        private void DrawAlgorithm(DrawingContext dc, Double width, Double height, Double scale) {
            // Pinned 5 units from the top left corner whatever the plot size.
            FormattedText text = OutputAlgorithm(_OutPutFontSize * scale);
            Point p = new Point();
            p.X = 5;
            p.Y = 5;
            dc.DrawText(text, p);
        }

        private void DrawLegend(DrawingContext dc, Double width, Double height, Double scale) {
            FormattedText g1Text = TextUtilities.GetText("{0}", "G1", _LegendFontSize * scale);
            FormattedText g2Text = TextUtilities.GetText("{0}", "G2", _LegendFontSize * scale);
            FormattedText sText = TextUtilities.GetText("{0}", "S", _LegendFontSize * scale);
            Double rectWidth = _LegendWidth * scale;
            Double rectHeight = _LegendHeight * scale;
            Point p = new Point();
            // The start x is chosen so the row ends one margin short of the right edge: three
            // texts, three boxes and six margins are reserved, and the last box's trailing margin
            // is the gap. Example: at width 600 with text widths 20, 12 and 20 and boxes 18 wide,
            // x is 464 and the G2 box ends at 595.
            Double x = width - (3 * rectWidth + 2 * _Margin * 3 + g1Text.Width + g2Text.Width + sText.Width);
            Double y = _Margin;
            p.X = x;
            p.Y = y;
            dc.DrawText(g1Text, p);
            // Along the row the order is G1, S, G2, each label followed by its color box.
            p.X += g1Text.Width + _Margin;
            Rect r = new Rect(p.X, p.Y, rectWidth, rectHeight);
            dc.DrawRectangle(G1Brush, Pen, r);
            p.X += rectWidth + _Margin;
            dc.DrawText(sText, p);
            p.X += sText.Width + _Margin;
            r = new Rect(p.X, p.Y, rectWidth, rectHeight);
            dc.DrawRectangle(SBrush, Pen, r);
            p.X += rectWidth + _Margin;
            dc.DrawText(g2Text, p);
            p.X += g2Text.Width + _Margin;
            r = new Rect(p.X, p.Y, rectWidth, rectHeight);
            dc.DrawRectangle(G2Brush, Pen, r);
        }

        private void DrawPhaseStatistics(DrawingContext dc, Double width, Double height, Double scale) {
            FormattedText g1Text = OutPutG1(_OutPutFontSize * scale);
            FormattedText g2Text = OutPutG2(_OutPutFontSize * scale);
            FormattedText sText = OutPutS(_OutPutFontSize * scale);
            FormattedText g1cvText = OutPutG1CV(_OutPutFontSize * scale);
            FormattedText ratioText = OutputRatio(_OutPutFontSize * scale);
            FormattedText alleventsText = OutputAllEvents(_OutPutFontSize * scale);
            FormattedText diploidText = OutputDiploid(_OutPutFontSize * scale);
            Double maxWidth = GetMaxOutputTextWidth(g1Text, g2Text, sText, g1cvText, ratioText, alleventsText, diploidText);
            Point p = new Point();
            // The column starts 20 units plus the widest line's width in from the right edge, just
            // below the legend row, and the diploid line sits at that x.
            p.X = width - maxWidth - _Margin * 4 * 1;
            p.Y = _Margin * 4 + _LegendHeight * scale;
            dc.DrawText(diploidText, p);
            // The per-phase lines are indented two margins under the diploid line.
            p.X += _Margin * 2;
            p.Y += diploidText.Height + _Margin;
            dc.DrawText(g1Text, p);
            p.Y += g1Text.Height + _Margin;
            dc.DrawText(sText, p);
            p.Y += sText.Height + _Margin;
            dc.DrawText(g2Text, p);
            p.Y += g2Text.Height + _Margin;
            dc.DrawText(g1cvText, p);
            p.Y += g1cvText.Height + _Margin;
            dc.DrawText(ratioText, p);
            // The all-events line moves three margins left, which puts it five units left of the
            // diploid line, and leaves an extra line height of space after the ratio.
            p.X -= _Margin * 3;
            p.Y += ratioText.Height * 2 + _Margin;
            dc.DrawText(alleventsText, p);
        }

        /// <summary>
        /// The block is centered both ways, using the widest line and the summed line heights,
        /// where each line counts its height plus one margin.
        /// </summary>
        public void DrawFailMessage(DrawingContext dc, Double width, Double height) {
            List<FormattedText> texts = new List<FormattedText>();
            List<String> messages = SplitFailedMessage(width);
            Double totalHeight = 0;
            Double width2 = 0;
            for (int i = 0; i < messages.Count; i++) {
                String message = messages[i];
                FormattedText text = OutPutMessage(message, _FailedMessageFontSize);
                totalHeight += text.Height + _Margin;
                if (width2 < text.Width) {
                    width2 = text.Width;
                }
                texts.Add(text);
            }
            Point p = new Point();
            p.X = (width - width2) / 2;
            p.Y = (height - totalHeight) / 2;
            for (int i = 0; i < texts.Count; i++) {
                FormattedText text = texts[i];
                dc.DrawText(text, p);
                p.Y += _Margin + text.Height;
            }
        }

        /// <summary>
        /// Returns the resource message as a single line when it fits the width. Otherwise it wraps
        /// greedily at spaces: words are added while the measured text stays within the width, and
        /// the word that overflows starts the next line. For words A, B and C where "A B " fits but
        /// "A B C " does not, the lines are "A B " and "C ". Lines keep a trailing space, and a
        /// first word wider than the width emits an empty line before it.
        /// </summary>
        private List<String> SplitFailedMessage(Double width) {
            String failInfo = Properties.Resources.CellCycleFailedMessage;
            List<String> ss = new List<String>();
            FormattedText text = OutPutFailedMessage(_FailedMessageFontSize);
            if (text.Width < width) {
                ss.Add(failInfo);
                return ss;
            }
            String[] infos = failInfo.Split(' ');
            String s = "";
            String old = "";
            for (int i = 0; i < infos.Length; i++) {
                s = old + infos[i] + " ";
                text = OutPutMessage(s, _FailedMessageFontSize);
                if (text.Width > width) {
                    s = old;
                    ss.Add(s);
                    s = infos[i] + " ";
                    old = s;
                } else {
                    old = s;
                }
            }
            // The last accumulated line is added after the loop, because inside it lines are
            // emitted only on overflow.
            ss.Add(s);
            return ss;
        }

        /// <summary>
        /// Finds the widest of the seven statistic lines, which positions the statistics column
        /// from the right edge.
        /// </summary>
        private Double GetMaxOutputTextWidth(FormattedText g1Text, FormattedText g2Text, FormattedText sText, FormattedText g1cvText, FormattedText ratioText, FormattedText alleventsText, FormattedText diploidText) {
            Double result = Math.Max(g1Text.Width, g2Text.Width);
            if (result < sText.Width) {
                result = sText.Width;
            }
            if (result < g1cvText.Width) {
                result = g1cvText.Width;
            }
            if (result < ratioText.Width) {
                result = ratioText.Width;
            }
            if (result < alleventsText.Width) {
                result = alleventsText.Width;
            }
            if (result < diploidText.Width) {
                result = diploidText.Width;
            }
            return result;
        }

        /// <summary>
        /// Builds one closed shape that runs from below the bottom-left corner, along the curve and
        /// down below the bottom-right corner, so the fill covers the area under the curve. Points
        /// are spread evenly across the width: with width 1025 and 1024 values, x steps by
        /// 1024/1023. Each y is clamped to [0, bottom], and both coordinates are then shifted by
        /// half the pen thickness.
        /// </summary>
        private void Draw(DrawingContext dc, Brush brush, Pen pen, ScaledAxis axis, Double width, Double height, Double[] Data) {
            if (dc == null) throw new ArgumentNullException("dc");
            if (axis == null) throw new ArgumentNullException("axis");

            double penThickness = (pen != null) ? pen.Thickness : 0;
            double halfPenThickness = 0.5 * penThickness;

            double startX = (0) + halfPenThickness;
            double finishX = (width - 1);
            double bottom = (height - 1);

            StreamGeometry areaUnderLine = new StreamGeometry();

            using (StreamGeometryContext context = areaUnderLine.Open()) {
                // The start and end points sit the pen thickness plus one below bottom, so the
                // stroke of the closing bottom edge falls at or below the plot height.
                Point p = new Point(startX, bottom + 1 + penThickness);
                // The figure is filled only when a brush is given, and it is closed so the last
                // point joins the first.
                context.BeginFigure(p, (brush != null), true);

                double[] data = Data;
                int pointCount = data.Length;

                // The axis converts every value to a display y in one call, indexed the same as
                // data.
                IList<double> y = axis.WorldToDisplay(data, false);

                for (int index = 0; index < pointCount; index++) {
                    p.X = (0) + index * ((finishX - (0)) / (pointCount - 1));
                    p.Y = y[index];
                    if (p.Y < 0) p.Y = 0;
                    else if (p.Y > bottom) p.Y = bottom;

                    p.X += halfPenThickness;
                    p.Y += halfPenThickness;

                    context.LineTo(p, true, true);
                }

                p.X = finishX + halfPenThickness;
                p.Y = bottom + 1 + penThickness;
                context.LineTo(p, true, true);
            }

            // Freezing makes the geometry read-only, which lets WPF render it with less overhead.
            if (areaUnderLine.CanFreeze) {
                areaUnderLine.Freeze();
            }

            dc.DrawGeometry(brush, pen, areaUnderLine);
        }
    }
}
