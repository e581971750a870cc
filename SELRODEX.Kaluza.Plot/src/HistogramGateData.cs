/*
 * Holds one gate's histogram values together with the brushes and pen used to draw them. The
 * constructor unpacks the gate's packed ARGB color once. It builds a fill whose alpha comes from
 * opacity and an outline darkened by opacity, and the pen has flat caps. The values list is kept
 * for read-only access.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Model;

    public class HistogramGateData
    {
        private Brush                   _FillStroke;
        private Brush                   _OutlineStroke;
        private Pen                     _Pen;
        /// <summary>
        /// Stored as passed in, not copied. Data wraps it read-only, so callers see later changes
        /// but cannot make them.
        /// </summary>
        private List<Double>            _Data;

        public Int32 GateID
        {
            get;
            set;
        }
        
        public Brush FillStroke
        {
            get
            {
                return this._FillStroke;
            }
        }

        public Brush OutlineStroke
        {
            get
            {
                return this._OutlineStroke;
            }
        }

        public Pen DrawingPen
        {
            get
            {
                return this._Pen;
            }
        }

        public IList<Double> Data
        {
            get
            {
                return this._Data.AsReadOnly();
            }
        }
        
        internal HistogramGateData(Int32 gateId, Int32 color, List<Double> data, Byte opacity)
        {
            // With color -1 no brushes or pen are made, so FillStroke, OutlineStroke and
            // DrawingPen stay null.
            if (color != -1)
            {
                this._FillStroke = HistogramGateData.CreateFillBrush(color, opacity);
                this._OutlineStroke = HistogramGateData.CreateOutlineBrush(color, opacity, false);
                this._Pen = new Pen(this._OutlineStroke, 1.0) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
            }

            this.GateID = gateId;
            this._Data = data;
        }

        /// <summary>
        /// Unpacks a 32-bit value laid out as alpha, red, green, blue from high byte to low. For
        /// example, 0x80FF0000 gives alpha 0x80, red 0xFF, green 0 and blue 0.
        /// </summary>
        private static Color IntToColor(Int32 input)
        {
            var blue = (Byte)((input & 0xFF));
            var green = (Byte)((input >> 8) & 0xFF);
            var red = (Byte)((input >> 16) & 0xFF);
            var alpha = (Byte)((input >> 24) & 0xFF);

            return Color.FromArgb(alpha, red, green, blue);
        }

        private static Brush CreateFillBrush(Int32 color, Byte opacity)
        {
            var fillColor = HistogramGateData.IntToColor(color);
            // The fill keeps the gate's RGB but takes its alpha from opacity alone.
            fillColor.A = opacity;
            return new SolidColorBrush(fillColor);
        }

        /// <summary>
        /// The outline keeps the color's own alpha. On a black background each channel moves toward
        /// 0xE6 by opacity/255; otherwise each shrinks toward 0 by that fraction. Example: red 200
        /// with opacity 128 gives 200 - 200*0.502 = 99.6, truncated to 99.
        /// </summary>
        private static Brush CreateOutlineBrush(Int32 color, Byte opacity, Boolean blackBackground)
        {
            var outlineColor = HistogramGateData.IntToColor(color);
            var alpha = ((Double)opacity / 0xFF);

            if (blackBackground)
            {
                outlineColor.R = (Byte)(outlineColor.R + (0xE6 - outlineColor.R) * alpha);
                outlineColor.G = (Byte)(outlineColor.G + (0xE6 - outlineColor.G) * alpha);
                outlineColor.B = (Byte)(outlineColor.B + (0xE6 - outlineColor.B) * alpha);
            }
            else
            {
                outlineColor.R = (Byte)(outlineColor.R - outlineColor.R * alpha);
                outlineColor.G = (Byte)(outlineColor.G - outlineColor.G * alpha);
                outlineColor.B = (Byte)(outlineColor.B - outlineColor.B * alpha);
            }

            return new SolidColorBrush(outlineColor);
        }
    }
}
