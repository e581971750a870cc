/*
 * Draws a horizontal discrete-value axis: a base line along the top of Rectangle, then tick marks
 * and labels spaced evenly between left and right insets. In Time mode each value is parsed as a
 * date, formatted as yyyy-MM-dd and drawn rotated by Rotation degrees. Any other mode draws the
 * raw strings upright. Both paths draw the first tick, then the last tick if it is far enough
 * away. After that come inner ticks that keep a minimum gap from the last drawn tick and from the
 * final tick. WorldToDisplay maps coordinates onto the same inset span.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    ///  A horizontal axis that represents discrete coordinate values.
    /// </summary>
    public sealed class QCPlotDiscreteValueAxisLine : DiscreteValueAxisLine
    {
        /// <summary>
        /// 刻度旋转角度 
        /// </summary>
        public int Rotation = 330;
  
        /// <summary>
        /// 刻度文字区域
        /// </summary>
        public Rect Rectangle
        {
            // Only Top, Left, Width and Right are read. Top is the y of the base line and of every
            // tick start.
            get;
            set;
        }

        /// <summary>
        /// 刻度线条左偏移位置
        /// </summary>
        public int OffsetLeftX
        {
            // Inset from Rectangle.Left to the first tick. It also shifts every WorldToDisplay
            // result and shrinks the span used for scaling, as OffsetRightX does.
            get;
            set;
        }


        /// <summary>
        /// 刻度线条右偏移位置
        /// </summary>
        public int OffsetRightX
        {
            get;
            set;
        }

        /// <summary>
        /// 刻度文字之前的间隔
        /// </summary>
        public int TextInterval = 10;

        /// <summary>
        /// 刻度线条长度
        /// </summary>
        public int TickLength
        {
            // Ticks run down from Rectangle.Top by this length, and labels start TickTextInterval
            // below their end.
            get;
            set;
        }


        /// <summary>
        /// 显示模式
        /// </summary>
        public AxisDisplayMode AxisMode
        {
            // In Draw only Time takes the date path. In CalculateTickLabelSize only Index measures
            // real labels; every other mode uses the fixed date sample.
            get;
            set;
        }

        /// <summary>
        /// 绘制第一个刻度文字的间隔
        /// </summary>
        public int TickTextInterval=0;

        /// <summary>
        /// 刻度文字格式
        /// </summary>
        private string FormatString = "yyyy-MM-dd";

        /// <summary>
        /// 计算刻度标签
        /// </summary>
        protected override Size CalculateTickLabelSize(double position)
        {
            // Outside Index mode, position is ignored and every label is measured as the fixed
            // ten-character sample, so all time labels reserve the same size.
            FormattedText tickLabel = null;
            if (AxisMode == AxisDisplayMode.Index)
            {
                tickLabel = this.GetDiscreteTickLabel(position);
            }
            else
            {
                tickLabel = GetTimeDiscreteTickLabel();
            }
            return new Size(tickLabel.Width, tickLabel.Height);
        }


        /// <summary>
        /// 从字符串保存的值解析出时间对象
        /// </summary>
        /// <param name="dateStr">字符串时间</param>
        /// <returns>时间对象</returns>
        private DateTime StringToDateTime(String dateStr)
        {
            // Throws FormatException for text that is not a date in the current culture, which
            // makes a time-mode Draw throw.
            return DateTime.Parse(dateStr, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// 获取时间格式的文字填充方式
        /// </summary>
        /// <returns></returns>
        private FormattedText GetTimeDiscreteTickLabel()
        {
            var defaultText = new FormattedText("9999-99-99", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.Typeface, this.TickFontSize, this.Foreground);
            defaultText.MaxLineCount = PlotConstants.MaximumLabelRows;
            return defaultText;
        }

        /// <summary>
        /// 绘制横线
        /// </summary>
        /// <param name="drawingContext">画布内容</param>
        private void DrawHorizontalLine(DrawingContext drawingContext)
        {
            // The base line spans the full rectangle width, ignoring both insets.
            Point point = new Point();
            Point end = new Point();
            point.X = Rectangle.Left;
            point.Y = Rectangle.Top;
            end.X = Rectangle.Right;
            end.Y = Rectangle.Top;
            drawingContext.DrawLine(this.Pen, point, end);
        }

        /// <summary>
        /// 获取解析后的时间差列表
        /// </summary>
        /// <returns>获取解析后的时间差列表</returns>
        private List<TimeSpan> GetTimeIntervalList()
        {
            // Each entry is a value's date minus the first value's date, so entry 0 is zero and
            // any unparseable value throws.
            var result = new List<TimeSpan>();
            for (int i = 0; i < Values.Count; i++)
            {
                result.Add(StringToDateTime(Values[i].Value) - StringToDateTime(Values[0].Value));
            }
            return result;
        }

        /// <summary>
        /// 绘制选中的dataset的刻度（刻度文字刻度线）
        /// </summary>
        /// <param name="drawingContext">画布内容</param>
        private void DrawDataSetTick(DrawingContext drawingContext)
        {
            int length = Values.Count;
            if (length == 0)
            {
                return;
            }

            // Labels are the raw strings, drawn upright with their top-left corner at the label
            // point.
            List<string> splice = Values.Select((v) => v.Value).ToList();
            //每两个刻度间隔的最小宽度.文本宽度最小为0.
            Point point = new Point();
            point.Y = Rectangle.Top;

            Point end = new Point();
            end.Y = Rectangle.Top + TickLength;

            Point end2 = new Point();
            end2.Y = Rectangle.Top + TickLength + TickTextInterval;

            FormattedText format = new FormattedText("0", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.Typeface, this.TickFontSize, this.Foreground);

            double fHeight =format.Height;
            // Minimum gap between drawn ticks is text height over |cos(Rotation)| plus
            // TextInterval. With Rotation 330 (cos ≈ 0.866), height 16 and TextInterval 10, this
            // gives 16/0.866 + 10 ≈ 28.5. Near 90 or 270 degrees the cosine is tiny, the gap
            // becomes huge, and only the first tick is drawn.
            double minWidth = fHeight / Math.Abs(Math.Cos(Math.PI/180*Rotation )) + TextInterval;
            string minText = splice[0];
            // The first value always gets a tick and label. lastX tracks the x of the most
            // recently drawn tick.
            point.X = end.X = end2.X = Rectangle.Left + OffsetLeftX;
            this.DrawTickLine(drawingContext, point, end);
            this.DrawXString(drawingContext, end2, minText);

            Point lastX = new Point(); //上一次刻度文本的绘制位置
            lastX.X = point.X;
            if (length == 1)
            {
                return;
            }

            string maxText = splice[length - 1];
            point.X = end.X = end2.X = Rectangle.Left + Rectangle.Width - OffsetRightX;
            // If the last tick would sit closer than minWidth to the first, drawing stops and
            // every inner tick is skipped as well.
            if (end2.X - lastX.X < minWidth)
            {
                return;
            }
            this.DrawTickLine(drawingContext, point, end);
            this.DrawXString(drawingContext, end2, maxText);

            Point nextX = new Point(); //next refers to text
            // nextX stays at the last tick's x, so inner ticks must also keep minWidth clear of
            // the final one.
            nextX.X = point.X;

            for (int i = 1; i < length - 1; ++i)
            {
                var fraction = (float)i / (length - 1);
                // Inner ticks are spaced by index across the inset span. Example: Left 0, Width
                // 500, insets 20 and 30, five values. The span is 450; i = 1 gives fraction 0.25
                // and x = 20 + 112.5 = 132.5, and the last tick sits at 470.
                point.X = end.X = end2.X = Rectangle.Left + OffsetLeftX + (Rectangle.Width - OffsetLeftX - OffsetRightX) * fraction;
                string text = splice[i];

                bool drawText = true;
                //check overlap
                if (end2.X - lastX.X < minWidth)
                {
                    drawText = false;
                }
                if (nextX.X - end2.X < minWidth)
                {
                    drawText = false;
                }
                // A skipped index loses both its tick and its label. lastX advances only when
                // something is drawn, so the gap is measured from the last visible tick.
                if (drawText)
                {
                    this.DrawTickLine(drawingContext, point, end);
                    this.DrawXString(drawingContext, end2, text);
                    lastX.X = point.X;
                }
            }
        }

        /// <summary>
        /// 绘制时间刻度（刻度文字刻度标线）
        /// </summary>
        /// <param name="drawingContext">画布内容</param>
        private void DrawTimeTick(DrawingContext drawingContext)
        {
            // Same layout and overlap rules as DrawDataSetTick, but labels are parsed dates drawn
            // rotated by DrawAxisXString.
            int length = Values.Count;
            if (length == 0)
            {
                return;
            }
            List<TimeSpan> intervalList = this.GetTimeIntervalList();
            //每两个刻度间隔的最小宽度.文本宽度最小为0.
            Point point = new Point();
            point.Y = Rectangle.Top;
            Point end = new Point();
            end.Y = Rectangle.Top + TickLength;
            Point end2 = new Point();
            end2.Y = Rectangle.Top + TickLength + TickTextInterval;
            FormattedText format = new FormattedText("0", CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, this.Typeface, this.TickFontSize, this.Foreground);

            double fHeight =
                format.Height;
            double minWidth = fHeight / Math.Abs(Math.Cos(Math.PI / 180 * Rotation)) + TextInterval;
            DiscreteValue minText = this.Values[0];
            point.X = end.X = end2.X = Rectangle.Left + OffsetLeftX;
            this.DrawTickLine(drawingContext, point, end);
            // Re-formatting with yyyy-MM-dd drops any time-of-day part of the value.
            string minStr = this.StringToDateTime(minText.Value).ToString(this.FormatString);
            this.DrawAxisXString(drawingContext, end2, minStr);

            Point lastX = new Point(); //上一次刻度文本的绘制位置
            lastX.X = point.X;
            if (length == 1)
            {
                return;
            }
            DiscreteValue maxText = Values[length - 1];
            point.X = end.X = end2.X = Rectangle.Left + Rectangle.Width - OffsetRightX;
            if (end2.X - lastX.X < minWidth)
            {
                return;
            }
            this.DrawTickLine(drawingContext, point, end);
            string maxStr = this.StringToDateTime(maxText.Value).ToString(this.FormatString);
            this.DrawAxisXString(drawingContext, end2, maxStr);

            Point nextX = new Point(); //下一次刻度文本的绘制位置
            nextX.X = point.X;
            for (int i = 1; i < length - 1; ++i)
            {
                DiscreteValue tick = Values[i];
                float fraction = (float)i / (float)(length - 1);
                point.X = end.X = end2.X = Rectangle.Left + OffsetLeftX + (Rectangle.Width - OffsetLeftX - OffsetRightX) * fraction;
                string text = this.StringToDateTime(tick.Value).ToString(this.FormatString);
                bool drawText = true;
                //check overlap
                if (end2.X - lastX.X < minWidth)
                {
                    drawText = false;
                }
                if (nextX.X - end2.X < minWidth)
                {
                    drawText = false;
                }
                if (drawText)
                {
                    this.DrawTickLine(drawingContext, point, end);
                    this.DrawAxisXString(drawingContext, end2, text);
                    lastX.X = point.X;
                }
            }
        }

        /// <summary>
        /// 绘制刻度线条
        /// </summary>
        /// <param name="drawingContext">画布对象</param>
        /// <param name="start">起始位置</param>
        /// <param name="end">结束位置</param>
        private void DrawTickLine(DrawingContext drawingContext, Point start, Point end)
        {
            // Rounding x and adding 0.5 centres the line on a pixel column, so a one-unit pen at
            // 96 DPI covers one column instead of blurring across two. The y coordinate is only
            // rounded.
            Point lineStart = new Point(Math.Round(start.X) + 0.5, Math.Round(start.Y));
            Point lineEnd = new Point(Math.Round(end.X) + 0.5, Math.Round(end.Y));
            drawingContext.DrawLine(Pen, lineStart, lineEnd);
        }

        private FormattedText GetFormattedDiscreteTickLabel(int index)
        {
            if (index >= 0 && index < this.Values.Count)
            {
                return new FormattedText(
                    Values[index].Value,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    Typeface,
                    TickFontSize,
                    Values[index].IsError ? ErrorHighlight : Foreground)
                {
                    MaxLineCount = PlotConstants.MaximumLabelRows,
                    MaxTextWidth = MaxTickLabelWidth,
                    Trimming = TextTrimming.CharacterEllipsis
                };
            }
            return new FormattedText(string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface, TickFontSize, Foreground);
        }
        /// <summary>
        /// 绘制对应的刻度文字
        /// </summary>
        /// <param name="drawingContext">画布对象</param>
        /// <param name="point">刻度文字的位置</param>
        /// <param name="value">刻度显示的文字</param>
        private void DrawAxisXString(DrawingContext drawingContext, Point point, string value)
        {
            Point start = new Point(0, 0);
            FormattedText text = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.Typeface, this.TickFontSize, this.Foreground);
            // Steps back from the label point by the text width along the rotation direction. With
            // Rotation 330 (cos 0.866, sin −0.5), width 60 and point (100, 50), the offset is
            // (48.04, 80). Without the (15, 5) nudge applied before rotation, the text's far end
            // would land at (100, 50), reading upward to the right.
            double offsetX = point.X - text.Width * (float)Math.Cos(Math.PI / 180 * Rotation);
            double offsetY = point.Y - text.Width * (float)Math.Sin(Math.PI / 180 * Rotation);
            TransformGroup transformGroup = new TransformGroup();
            TranslateTransform translateTransform = new TranslateTransform(offsetX + 15, offsetY +5 );
            RotateTransform rotateTransform = new RotateTransform(this.Rotation, offsetX, offsetY);
            transformGroup.Children.Add(translateTransform);
            // Children apply in order: the text is moved first, then rotated about (offsetX,
            // offsetY). The Pop below must pair with this push so that later drawing is
            // untransformed.
            transformGroup.Children.Add(rotateTransform);
            drawingContext.PushTransform(transformGroup);

            drawingContext.DrawText(text, start);
            drawingContext.Pop();
        }

        /// <summary>
        /// 绘制X轴对应的数值
        /// </summary>
        /// <param name="drawingContext">画布对象</param>
        /// <param name="point">文字的坐标</param>
        /// <param name="value">显示的文字</param>
        private void DrawXString(DrawingContext drawingContext, Point point, string value)
        {
            FormattedText text = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface, TickFontSize, Foreground);
            drawingContext.DrawText(text, point);
        }
        /// <summary>
        /// 进行绘制
        /// </summary>
        /// <param name="drawingContext">画布对象</param>
        protected override void Draw(DrawingContext drawingContext)
        {
            // The base line is drawn in every mode before the ticks.
            this.DrawHorizontalLine(drawingContext);
            if (AxisMode == AxisDisplayMode.Time)
            {
                this.DrawTimeTick(drawingContext);
                return;
            }
            this.DrawDataSetTick(drawingContext);
            return;
        }

        /// <summary>
        /// 根据error计算偏置值,并转换坐标系
        /// </summary>
        /// <param name="coordinates">世界坐标系的坐标值</param>
        /// <param name="offset">偏置值</param>
        /// <param name="round">是否四舍五入</param>
        /// <returns></returns>
        public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round)
        {

            var result = new List<double>(coordinates.Count);
            //计算量
            //transform指定四舍五入还是0.5
            var transform = round ? (Func<double, double>)Math.Round : (a) => a;
            double worldMin = WorldMin;
            double worldMax = WorldMax;
            double range = worldMax - worldMin;
            // Scale spreads the world range over Length minus both insets. A zero range gives
            // scale 0, placing every coordinate at the start. Example: WorldMin 0, WorldMax 4,
            // Length 500, insets 20 and 30 give scale 112.5, so coordinate 1 maps to Origin +
            // offset + 20 + 112.5.
            double scale = range.IsZero() ? 0 : (Length - OffsetLeftX - OffsetRightX)/ range;
            offset += Origin + OffsetLeftX;
            // Rounding applies only to the scaled distance, so any fraction in Origin, offset or
            // OffsetLeftX carries into the result.
            result.AddRange(coordinates.Select(coordinate => {return offset + transform((coordinate - worldMin) * scale); }));
            return result;
        }

    }
}
