/*
 * A statistics column whose number format comes from a delegate given at construction instead of
 * the fixed default. It reports itself as a statistics column and dispatches visitors to the
 * overload for its own type.
 */
using System;

namespace SELRODEX.Kaluza.Plot
{
    public class FormattedStatisticsColumn : StatisticsColumn
    {
        private readonly StatisticsFormatProvider FormatProvider;

        public FormattedStatisticsColumn(string title, StatisticsVisibleReader visibleReader, ColumnJustification justification, double indent, StatisticsFormatProvider formatProvider, bool isExportColumn) : base(title, visibleReader, justification, indent, isExportColumn)
        {
            // The provider is required, because GetFormat calls it without a check.
            if (formatProvider == null)
                throw new ArgumentNullException("formatProvider");

            FormatProvider = formatProvider;
        }

        public override bool IsStatisticsColumn
        {
            get { return true; }
        }

        public override void Accept(IStatisticsColumnVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// The delegate receives the host and the export flag, so export and display can use
        /// different formats. StatisticsColumn.FormatValue reaches this through the virtual call.
        /// </summary>
        public override string GetFormat(IStatisticsHost host, bool isExport)
        {
            return FormatProvider(host, isExport);
        }
    }
}
