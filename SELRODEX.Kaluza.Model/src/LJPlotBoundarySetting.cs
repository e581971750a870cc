/*
 * Holds the alarm, boundary and axis-scale values for an LJ plot, with value equality, a matching
 * hash and a field-by-field copy. Equals and CopyTo both cover every one of the eleven properties,
 * so a new property has to be added to both and to GetHashCode. Nullable doubles count as equal
 * when both are null or both hold equal values.
 */
using System;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Once updating "LJPlotBoundarySetting", please remember to modify "Equals(LJPlotBoundarySetting other)" and "CopyTo(LJPlotBoundarySetting other)" 
  /// </summary>
  public class LJPlotBoundarySetting
  {
    /// <summary>
    /// Alarm
    /// </summary>
    public LJPlotAlarmType AlarmType { get; set; }
    public double? AlarmBoundaryValue { get; set; }

    public double? AlarmCustomValue { get; set; }

    public double? SDBoundaryValue { get; set; }

    public double? MeanPercentageValue { get; set; }

    public double? MeanOffSetValue { get; set; }

    public double? CustomBoundaryValue { get; set; }

    public double? CustomBoundaryOffset { get; set; }

    public bool AutoScale { get; set; }

    public int MinScale { get; set; }

    public int MaxScale { get; set; }

    /// <summary>
    /// Each nested test must pass for the next to run, and only the innermost one returns true. The
    /// first mismatch falls through to the final false.
    /// </summary>
    public bool Equals(LJPlotBoundarySetting other)
    {
      if (other == null)
      {
        return false;
      }

      if (AlarmType.Equals(other.AlarmType))
      {
        // Nullable<double>.Equals treats two nulls as equal, which gives the same result as
        // NullValueEqual below.
        if (AlarmBoundaryValue.Equals(other.AlarmBoundaryValue))
        {
          if (AlarmCustomValue.Equals(other.AlarmCustomValue))
          {
            if (AutoScale.Equals(other.AutoScale))
            {
              if (MinScale.Equals(other.MinScale))
              {
                if (MaxScale.Equals(other.MaxScale))
                {
                  if (NullValueEqual(SDBoundaryValue, other.SDBoundaryValue))
                  {
                    if (NullValueEqual(MeanPercentageValue, other.MeanPercentageValue))
                    {
                      if (NullValueEqual(MeanOffSetValue, other.MeanOffSetValue))
                      {
                        if (NullValueEqual(CustomBoundaryValue, other.CustomBoundaryValue))
                        {
                          if (NullValueEqual(CustomBoundaryOffset, other.CustomBoundaryOffset))
                          {
                            return true;
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Examples: null and null give true, 2.0 and null give false, and 2.0 and 2.0 give true. Two
    /// NaN values also compare equal, because double.Equals treats NaN as equal to itself.
    /// </summary>
    private bool NullValueEqual(double? objectA, double? objectB)
    {
      if (objectA.HasValue && objectB.HasValue)
      {
        return objectA.Value.Equals(objectB.Value);
      }
      else
      {
        if (objectA.HasValue && (!objectB.HasValue))
        {
          return false;
        }
        else
        {
          if ((!objectA.HasValue) && objectB.HasValue)
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// The target must be non-null. All values are nullable doubles, value types or an enum-like
    /// alarm type, so nothing is left shared by reference.
    /// </summary>
    public void CopyTo(LJPlotBoundarySetting other)
    {
      other.AlarmType = AlarmType;
      other.AlarmBoundaryValue = AlarmBoundaryValue;
      other.AlarmCustomValue = AlarmCustomValue;
      other.AutoScale = AutoScale;
      other.MinScale = MinScale;
      other.MaxScale = MaxScale;
      other.SDBoundaryValue = SDBoundaryValue;
      other.MeanPercentageValue = MeanPercentageValue;
      other.MeanOffSetValue = MeanOffSetValue;
      other.CustomBoundaryValue = CustomBoundaryValue;
      other.CustomBoundaryOffset = CustomBoundaryOffset;
    }

    public override int GetHashCode()
    {
      // XOR of every field's hash, so equal settings give equal hashes. A null nullable hashes to
      // 0 and adds nothing to the result.
      return (AlarmType.GetHashCode() ^ AlarmBoundaryValue.GetHashCode() ^
                                        AlarmCustomValue.GetHashCode() ^
                                        AutoScale.GetHashCode() ^
                                        MinScale.GetHashCode() ^
                                        MaxScale.GetHashCode() ^
                                        SDBoundaryValue.GetHashCode() ^
                                        MeanPercentageValue.GetHashCode() ^
                                        MeanOffSetValue.GetHashCode() ^
                                        CustomBoundaryValue.GetHashCode() ^
                                        CustomBoundaryOffset.GetHashCode());
    }
  }
}
