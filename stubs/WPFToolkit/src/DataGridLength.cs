// Stand-in for the WPF Toolkit's DataGridLength: a column width, handed to WPF's own
// DataGridLength where a WPF column takes it.
using System;

namespace Microsoft.Windows.Controls
{
    public struct DataGridLength
    {
        private readonly double _Value;
        private readonly DataGridLengthUnitType _UnitType;

        public DataGridLength(double value, DataGridLengthUnitType type)
        {
            _Value = value;
            _UnitType = type;
        }

        public static implicit operator System.Windows.Controls.DataGridLength(DataGridLength length)
        {
            System.Windows.Controls.DataGridLengthUnitType type = (System.Windows.Controls.DataGridLengthUnitType)Enum.Parse(
                typeof(System.Windows.Controls.DataGridLengthUnitType), length._UnitType.ToString());
            return new System.Windows.Controls.DataGridLength(length._Value, type);
        }
    }

    public enum DataGridLengthUnitType
    {
        Star
    }
}
