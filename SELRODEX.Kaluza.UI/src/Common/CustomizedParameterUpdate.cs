/*
 * Keeps a measurement's accumulated maximum range and pushes it into the data set when a forced
 * range update is due. UpdateAccumulatedRange only ever raises AccumulatedMaxRange. UpdateRange
 * calls ForceUpdateRange on the measurement and copies the resulting Range into the matching data
 * set column.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;

namespace SELRODEX.Kaluza.UI.Common
{ 
    internal class CustomizedParameterUpdate : ICustomizedParameterUpdate
    {
        public CustomizedParameterUpdate(DataSet dataSet, IReadOnlyNamedItemList<Measurement> measurements)
        {
            _DataSet = dataSet;
            _Measurements = measurements;
        }

        public void UpdateAccumulatedRange(string colName, double range)
        {
            // Names that are not in the measurement list are ignored.
            if (_Measurements.Contains(colName))
            {
                // Only a larger range is kept. For example, with 5 already accumulated, 3 is
                // ignored and 8 replaces it.
                if (range.GreaterThan(_Measurements[colName].AccumulatedMaxRange))
                {
                    _Measurements[colName].AccumulatedMaxRange = range; 
                }
            }
        }

        public bool UpdateRange(string colName)
        {
            var updated = false;
            if (_Measurements.Contains(colName))
            {
                // Updates only when forcing is enabled and Range is not already close to the
                // accumulated maximum.
                if (_Measurements[colName].IsForceUpdateRange
                    && !_Measurements[colName].Range.AreClose(_Measurements[colName].AccumulatedMaxRange))
                {
                    _Measurements[colName].ForceUpdateRange();

                    var columnIndex = _DataSet.Columns.IndexOfName(colName);
                    if (columnIndex != -1)
                    {
                        var columnRange = _Measurements[colName].Range;
                        var column = _DataSet.Columns[columnIndex];
                        column.SetMaximumValue(columnRange);
                        column.SetRange(columnRange);
                    }

                    // Returns true once the measurement is updated, even when the data set has no
                    // column with that name.
                    updated = true;
                }
            }

            return updated;
        }

        private DataSet _DataSet;
        private IReadOnlyNamedItemList<Measurement> _Measurements;
    }
}
