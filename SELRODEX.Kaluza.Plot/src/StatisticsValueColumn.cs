using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Collections.Generic;
using System;
namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// StatisticsValueColumn is the StatisticsColumn type for which a Statistics value will be displayed as a 
    /// result of statistics calculations
    /// </summary>
    public class StatisticsValueColumn : FormattedStatisticsColumn
    {
        private readonly StatisticsValueReader _ValueReader;
        private readonly LegendStatisticsValueReader _LegendReader;
        private readonly bool _IsStatisticsXColumn;
        private readonly bool _IsPopulationStatisticsColumn;

        private string _ParameterName;
        private Scale _Scale;
        private CorrelationStatistic _StatisticsType;
        /// <summary>
        /// Initializes a new instance of the StatisticsValueColumn class
        /// </summary>
        /// <param name="title">Title of the column which will be displayed as header text in statistics table</param>
        /// <param name="visibleReader">Name of the method which will determine visibility of this column's value</param>
        /// <param name="justification">Justification of the column's header text</param>
        /// <param name="indent">Indentation value of the column</param>
        /// <param name="valueReader">Name of the method which will resolve the Statistics value for this column</param>
        /// <param name="formatProvider">Format specification to the column</param>
        /// <param name="isExportColumn">If true, the column will be displayed while export</param>
        /// <param name="isStatisticsXColumn">When true the column belongs to StatisticsX</param>
        /// <param name="isPopulationStatisticsColumn">When true the column contribute to total group statistics</param>
        /// <exception cref="ArgumentNullException">Value reader is required</exception>
        public StatisticsValueColumn(string title, StatisticsVisibleReader visibleReader, ColumnJustification justification, double indent,
                                     StatisticsValueReader valueReader, StatisticsFormatProvider formatProvider, bool isExportColumn, bool isStatisticsXColumn, bool isPopulationStatisticsColumn)
            : base(title, visibleReader, justification, indent, formatProvider, isExportColumn)
        {
            // Columns built with this constructor can only be read through GetValue(xValues,
            // yValues); the legend reader stays null.
            if (valueReader == null)
                throw new ArgumentNullException("valueReader");
            _ValueReader = valueReader;
            _IsStatisticsXColumn = isStatisticsXColumn;
            _IsPopulationStatisticsColumn = isPopulationStatisticsColumn;
            
        }


        /// <summary>
        /// Initializes a new instance of the StatisticsValueColumn class
        /// </summary>
        /// <param name="title">Title of the column which will be displayed as header text in statistics table</param>
        /// <param name="visibleReader">Name of the method which will determine visibility of this column's value</param>
        /// <param name="justification">Justification of the column's header text</param>
        /// <param name="indent">Indentation value of the column</param>
        /// <param name="valueReader">Name of the method which will resolve the Statistics value for this column</param>
        /// <param name="formatProvider">Format specification to the column</param>
        /// <param name="isExportColumn">If true, the column will be displayed while export</param>
        /// <param name="isStatisticsXColumn">When true the column belongs to StatisticsX</param>
        /// <param name="isPopulationStatisticsColumn">When true the column contribute to total group statistics</param>
        /// <exception cref="ArgumentNullException">Value reader is required</exception>
        public StatisticsValueColumn(string title, StatisticsVisibleReader visibleReader, ColumnJustification justification, double indent,
                                     LegendStatisticsValueReader valueReader, StatisticsFormatProvider formatProvider, bool isExportColumn, bool isStatisticsXColumn, bool isPopulationStatisticsColumn,
                                     string parameterName, Scale scale, CorrelationStatistic statisticsType)
            : base(title, visibleReader, justification, indent, formatProvider, isExportColumn)
        {
            // Columns built with this constructor can only be read through GetValue(ValuesList);
            // the X/Y reader stays null.
            if (valueReader == null)
                throw new ArgumentNullException("valueReader");
            _LegendReader = valueReader;
            _IsStatisticsXColumn = isStatisticsXColumn;
            _IsPopulationStatisticsColumn = isPopulationStatisticsColumn;
            _ParameterName = parameterName;
            _Scale = scale;
            _StatisticsType = statisticsType;
        }

        /// <summary>
        /// Gets the column's value as per the defined ValueReader
        /// </summary>
        /// <param name="xValues">StatisticsValues (for X parameter) from which the value needs to be identified</param>
        /// <param name="yValues">StatisticsValues (for Y parameter) from which the value needs to be identified</param>
        /// <returns>Value of the column</returns>
        public object GetValue(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            // Throws a NullReferenceException if this column was built with the legend
            // constructor.
            return _ValueReader(xValues, yValues);
        }

        /// <summary>
        /// Gets the column's value as per the defined ValueReader
        /// </summary>
        /// <param name="ValuesList">StatisticsValues (for X, Y and THD parameter) from which the value needs to be identified</param>
        /// <returns>Value of the column</returns>
        public object GetValue(IList<GateStatisticsValues> ValuesList)
        {
            // Passes the parameter name, scale and statistic type captured at construction, so one
            // legend reader can serve many columns.
            return _LegendReader(ValuesList, _ParameterName, _Scale, _StatisticsType);
        }
        
        /// <summary>
        /// Every column is either an X or a Y column; there is no third kind.
        /// </summary>
        public override bool IsStatisticsXColumn
        {
            get { return _IsStatisticsXColumn; }
        }

        public override bool IsStatisticsYColumn
        {
            get { return !_IsStatisticsXColumn; }
        }

        public override bool IsPopulationStatisticsColumn
        {
            get { return _IsPopulationStatisticsColumn; }
        }

        /// <summary>
        /// Visitor pattern implementation to visit all the columns
        /// </summary>
        /// <param name="visitor">Object of a visitor which will visit this column</param>
        /// <exception cref="ArgumentNullException">Visitor is required</exception>
        public override void Accept(IStatisticsColumnVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

    }

}
