namespace SELRODEX.Kaluza.Plot
{
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Globalization;

    /// <summary>
    /// Statistics cell class.
    /// </summary>
    public class StatisticsCell
    {
        /// <summary>
        /// The minimum column width value for a header.
        /// </summary>
        private const int MinimumColumnWidthValue = 100;

        /// <summary>
        /// The column.
        /// </summary>
        private readonly StatisticsColumn _Column;

        /// <summary>
        /// The value.
        /// </summary>
        private object _Value;

        /// <summary>
        /// A value indicating whether the value represents an error.
        /// </summary>
        private bool _IsError;

        /// <summary>
        /// The formatted value.
        /// </summary>
        private FormattedText _FormattedValue;

        /// <summary>
        /// The raw width of the text.
        /// </summary>
        private double _RawWidth;

        /// <summary>
        /// The raw height of the text.
        /// </summary>
        private double _RawHeight;

        /// <summary>
        /// The width of the text.
        /// </summary>
        private double _Width;

        /// <summary>
        /// A value indicating whether the cell is in a header row.
        /// </summary>
        private bool _IsHeader;

        /// <summary>
        /// The minimum size.
        /// </summary>
        private Size _MinimumSize;

        /// <summary>
        /// Foreground of the formatted value
        /// </summary>
        private Brush _Foreground;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsCell"/> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public StatisticsCell(StatisticsColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            _Column = column;
            _MinimumSize = Size.Empty;
        }

        /// <summary>
        /// Gets the column.
        /// </summary>
        /// <value>The column.</value>
        public StatisticsColumn Column
        {
            get
            {
                return _Column;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this value represents an error.
        /// </summary>
        /// <value><c>true</c> if this instance is error; otherwise, <c>false</c>.</value>
        public bool IsError
        {
            get
            {
                return _IsError;
            }

            set
            {
                if (_IsError == value)
                {
                    return;
                }

                _IsError = value;
                // The displayed text may not change, so the cached text is dropped here to make
                // the next Measure or Draw pick up the error highlight brush.
                ClearFormatting();

                if (!_Column.IsStatisticsColumn)
                {
                    return;
                }

                // For a statistics column the error marker replaces the value, and clearing the
                // flag sets the value to null, so the previous value is lost either way. For other
                // columns the value is kept and only the colouring changes.
                _Value = _IsError ? PlotConstants.ErrorValue : null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a NA value.
        /// </summary>
        /// <value><c>true</c> if this instance has a NA value; otherwise, <c>false</c>.</value>
        public bool IsNaValue
        {
            get
            {
                return StatisticsFormatProviders.IsValueNa(_Value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell is in a header row.
        /// </summary>
        /// <value><c>true</c> if this instance is header; otherwise, <c>false</c>.</value>
        public bool IsHeader
        {
            get
            {
                return _IsHeader;
            }

            set
            {
                if (_IsHeader == value)
                {
                    return;
                }

                _IsHeader = value;
                // The text stays the same but the typeface switches between header and data, so
                // the cache must be dropped.
                ClearFormatting();
            }
        }

        /// <summary>
        /// Gets the foreground.
        /// </summary>
        /// <value>The foreground.</value>
        internal Brush Foreground
        {
            get
            {
                return _Foreground;
            }
        }
        
        #region ClearValue

        /// <summary>
        /// Clears the value.
        /// </summary>
        public void ClearValue()
        {
            // Setting IsError to false changes nothing when it is already false, so the value
            // still has to be nulled explicitly below.
            IsError = false;

            if (!Column.IsStatisticsColumn)
            {
                return;
            }

            _Value = null;
        }

        #endregion

        /// <summary>
        /// Clears the formatting.
        /// </summary>
        public void ClearFormatting()
        {
            _FormattedValue = null;
            _MinimumSize = Size.Empty;
        }

        /// <summary>
        /// Constructs the display formatted value.
        /// </summary>
        /// <param name="host">The host.</param>
        private void ConstructDisplayFormattedValue(IStatisticsHost host)
        {
            // A FormatException inside this call sets IsError, which clears the cache before the
            // check below. The text is then rebuilt with the error highlight.
            String formattedValue = GetFormattedValue(host, false);

            // The cache is keyed on the text alone. A change of brush or typeface with the same
            // text needs ClearFormatting first, or the old FormattedText is reused.
            if (_FormattedValue != null && _FormattedValue.Text == formattedValue)
            {
                return;
            }

            _Foreground = IsError ? host.ErrorHighlight : host.Foreground;
            Typeface typeface = IsHeader ? host.HeaderTypeface : host.DataTypeface;
            double fontSize = host.FontSize * host.RenderScale;
            _FormattedValue = new FormattedText(formattedValue, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, _Foreground);
            _FormattedValue.Trimming = TextTrimming.CharacterEllipsis;
            _RawWidth = _FormattedValue.Width;
            _RawHeight = _FormattedValue.Height;
            _Width = _RawWidth;
            
            // Only header cells of statistics columns get a minimum size. It is computed once and
            // reset only by ClearFormatting.
            if (!IsHeader || !Column.IsStatisticsColumn || !_MinimumSize.IsEmpty)
            {
                return;
            }

            // The minimum width is that of the number 100 in the column's display format and the
            // data typeface. For example, a format of "{0:F2}" measures "100.00".
            string minValue = string.Format(CultureInfo.CurrentCulture, Column.GetFormat(host, false), MinimumColumnWidthValue);
            FormattedText minText = new FormattedText(minValue, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, host.DataTypeface, fontSize, _Foreground);
            _MinimumSize = new Size(minText.Width, minText.Height);
        }

        #region Measure/Draw

        /// <summary>
        /// Measures the specified host.
        /// </summary>
        /// <param name="host">The host.</param>
        public Size Measure(IStatisticsHost host)
        {
            ConstructDisplayFormattedValue(host);

            // A header is never measured narrower or shorter than its minimum sample, even if its
            // own text is smaller.
            return !_MinimumSize.IsEmpty ? new Size(Math.Max(_RawWidth, _MinimumSize.Width), Math.Max(_RawHeight, _MinimumSize.Height)) : new Size(_RawWidth, _RawHeight);
        }

        /// <summary>
        /// Draws the value form the cell.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="dc">The device context we are drawing to.</param>
        /// <param name="x">The x drawing position.</param>
        /// <param name="y">The y drawing position.</param>
        /// <param name="maxWidth">The maximum width available to the cell.</param>
        /// <param name="maxHeight">The maximum height available to the cell.</param>
        /// <param name="toolTip">if set to <c>true</c> setup tool tips.</param>
        public void Draw(IStatisticsHost host, DrawingContext dc, double x, double y, double maxWidth, double maxHeight, bool toolTip)
        {
            ConstructDisplayFormattedValue(host);

            if (_RawWidth <= maxWidth)
            {
                // The text fits, so the limits are removed. A MaxTextWidth of 0 means no width
                // limit.
                _FormattedValue.MaxTextHeight = double.PositiveInfinity;
                _FormattedValue.MaxTextWidth = 0;
                _Width = _RawWidth;
            }
            else if (!DoubleUtilities.AreClose(_FormattedValue.MaxTextWidth, maxWidth))
            {
                // The limits are reapplied only when the available width changes, and the text is
                // then trimmed with an ellipsis. The drawn width comes from the constrained text,
                // not the raw width.
                _FormattedValue.MaxTextHeight = maxHeight;
                _FormattedValue.MaxTextWidth = maxWidth;
                _Width = _FormattedValue.Width;
            }

            Column.Draw(dc, _FormattedValue, _Width, x, y, maxWidth);

            // A tooltip with the full text is added only when the text was trimmed. It is offset
            // by the column indent to match the drawn position.
            if (toolTip && _RawWidth > maxWidth)
            {
                host.ToolTipMonitor.Locations.Add(new ToolTipLocation(x + Column.Indent, y, _Width, _FormattedValue.Height, _FormattedValue.Text));
            }
        }

        /// <summary>
        /// Gets the export formatted value.
        /// </summary>
        /// <param name="host">The host.</param>
        public String GetExportFormattedValue(IStatisticsHost host)
        {
            return GetFormattedValue(host, true);
        }

        /// <summary>
        /// Get the formatted value based on the retrieved format property from the column.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="isExport">True of the returned value is intended for export use.</param>
        internal String GetFormattedValue(IStatisticsHost host, bool isExport)
        {
            try
            {
                return Column.FormatValue(host, Value, isExport);
            }
            catch (FormatException)
            {
                // Export returns the error marker without flagging the cell, so exporting never
                // changes the on-screen state.
                if (!isExport)
                {
                    IsError = true;
                }

                return PlotConstants.ErrorValue;
            }
        }

        #endregion
    }
}
