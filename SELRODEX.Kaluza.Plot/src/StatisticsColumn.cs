/*
 * Describes one column of a statistics table: its title, its justification and indent when drawn,
 * whether it takes part in export, and a delegate that decides per host whether it is shown.
 * Values are formatted by passing the virtual GetFormat result to StatisticsFormatProviders.
 * Subclasses change the format and the Is...Column kind flags by overriding the virtual members.
 * Draw places text inside the column using the justification coefficient, and export code filters
 * columns by IsExportColumn and the kind flags.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    public class StatisticsColumn
    {
        private readonly StatisticsVisibleReader VisibleReader;

        /// <summary>
        /// The title must be non-empty and the visibility delegate non-null, or
        /// ArgumentNullException is thrown. The gate title and logical flags default to false.
        /// </summary>
        public StatisticsColumn(string title, StatisticsVisibleReader visibleReader, ColumnJustification justification, double indent, bool isExportColumn)
        {
            if (string.IsNullOrEmpty(title))
                throw new ArgumentNullException("title");

            if (visibleReader == null)
                throw new ArgumentNullException("visibleReader");

            Title = title;
            VisibleReader = visibleReader;
            Justification = justification;
            Indent = indent;
            IsExportColumn = isExportColumn;
            IsGateTitleColumn = false;
            IsLogicalColumn = false;
            Size = new Size(0, 0);
        }

        /// <summary>
        /// The same checks as the other constructor, with the gate title and logical flags set from
        /// the arguments.
        /// </summary>
        public StatisticsColumn(string title, StatisticsVisibleReader visibleReader, ColumnJustification justification, double indent, bool isExportColumn,
            bool isGateTitleColumn, bool isLogicColumn)
        {
            if (string.IsNullOrEmpty(title))
                throw new ArgumentNullException("title");

            if (visibleReader == null)
                throw new ArgumentNullException("visibleReader");

            Title = title;
            VisibleReader = visibleReader;
            Justification = justification;
            Indent = indent;
            IsExportColumn = isExportColumn;
            IsGateTitleColumn = isGateTitleColumn;
            IsLogicalColumn = isLogicColumn;
            Size = new Size(0, 0);
        }

        /// <summary>
        /// Base columns report false for every kind. Derived columns override these to be picked up
        /// by filters, such as the population column filter used in export.
        /// </summary>
        public virtual bool IsStatisticsColumn
        {
            get { return false; }
        }

        public virtual bool IsStatisticsXColumn
        {
            get { return false; }
        }

        public virtual bool IsStatisticsYColumn
        {
            get { return false; }
        }

        public virtual bool IsPopulationStatisticsColumn
        {
            get { return false; }
        }

        public string Title { get; set; }
        public ColumnJustification Justification { get; private set; }
        public double Indent { get; private set; }
        /// <summary>
        /// Starts at zero size until it is set from outside.
        /// </summary>
        public Size Size { get; set; }
        public bool IsExportColumn { get; private set; }
        public bool IsGateTitleColumn { get; private set; }
        public bool IsLogicalColumn { get; private set; }

        /// <summary>
        /// Fraction of the spare column width placed before the text: 0 for left, 0.5 for center
        /// and 1 for right. Any other enum value throws InvalidOperationException.
        /// </summary>
        public double JustificationCoefficient
        {
            get
            {
                switch (Justification)
                {
                    case ColumnJustification.Left:
                        return 0;
                    case ColumnJustification.Center:
                        return 0.5;
                    case ColumnJustification.Right:
                        return 1;
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// The delegate decides per host, so the same column can be hidden in one host and shown in
        /// another.
        /// </summary>
        public bool IsVisible(IStatisticsHost host)
        {
            return VisibleReader(host);
        }

        /// <summary>
        /// Uses the virtual GetFormat, so a subclass format such as a provider delegate applies
        /// here.
        /// </summary>
        public string FormatValue(IStatisticsHost host, object value, bool isExport)
        {
            return StatisticsFormatProviders.FormatValue(GetFormat(host, isExport), value);
        }

        public virtual void Accept(IStatisticsColumnVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        public void Draw(DrawingContext dc, FormattedText columnText, double textWidth, double columnPosition,
                         double rowPosition, double columnWidth)
        {
            if (dc == null)
                throw new ArgumentNullException("dc");

            if (columnText == null)
                throw new ArgumentNullException("columnText");

            // Spare width is floored at zero, so text wider than the column starts at the indent.
            // For example, width 100, text width 60, centered, indent 2 gives 2 + 0.5 * 40 = 22.
            var offset = Indent + JustificationCoefficient*Math.Max(0, columnWidth - textWidth);
            dc.DrawText(columnText, new Point(columnPosition + offset, rowPosition));
        }

        /// <summary>
        /// Base columns use the default value format whatever the host or export flag.
        /// </summary>
        public virtual string GetFormat(IStatisticsHost host, bool isExport)
        {
            return PlotConstants.DefaultValueFormat;
        }
    }
}
