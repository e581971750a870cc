/*
 * Stores display preferences for an LJ plot: an optional time filter, six colour patterns, QC line
 * count, a range flag, axis mode and an optional statistics summary. Equals compares these field
 * by field with explicit null handling for FilterTime and StatSummary. CopyTo copies into an
 * existing instance and reuses that instance's TimeInterval and StatisticsSummary objects where
 * they already exist. GetHashCode XORs the field hashes and leaves out the optional parts when
 * they are null.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Once updating "LJPlotPreferenceSetting", please remember to modify "Equals(LJPlotPreferenceSetting other)" and "CopyTo(LJPlotPreferenceSetting other)" accordingly.
  /// </summary>
  public class LJPlotPreferenceSetting
  {
    public TimeInterval FilterTime { get; set; }

    public ColorPattern ColorInAlarmBoundary { get; set; }
    public ColorPattern ColorAboveAlarmBoundary { get; set; }
    public ColorPattern DataSetCommentColor { get; set; }
    public ColorPattern MeanColor { get; set; }
    public ColorPattern BoundaryColor { get; set; }
    public ColorPattern QCLineColor { get; set; }

    public int QCLineNumber { get; set; }
    public bool FollowByDataSetRange { get; set; }
    public AxisDisplayMode AxisDisplayMode { get; set; }

    #region StatSummary

    private StatisticsSummary _StatSummary;

    public StatisticsSummary StatSummary
    {
      get { return _StatSummary; }
      set { _StatSummary = value; }
    }

    #endregion StatSummary

    /// <summary>
    /// The other instance must not be null, because its QCLineNumber is read straight away. The
    /// comparison returns false at the first field that differs.
    /// </summary>
    public bool Equals(LJPlotPreferenceSetting other)
    {
      if (!QCLineNumber.Equals(other.QCLineNumber))
      {
        return false;
      }

      // A null FilterTime matches only another null. A non-null one delegates to
      // TimeInterval.Equals.
      if (FilterTime == null)
      {
        if (other.FilterTime != null)
        {
          return false;
        }
      }
      else
      {
        if (!FilterTime.Equals(other.FilterTime))
        {
          return false;
        }
      }

      if (!ColorAboveAlarmBoundary.Equals(other.ColorAboveAlarmBoundary))
      {
        return false;
      }

      if (!ColorInAlarmBoundary.Equals(other.ColorInAlarmBoundary))
      {
        return false;
      }

      if (!DataSetCommentColor.Equals(other.DataSetCommentColor))
      {
        return false;
      }

      if (!MeanColor.Equals(other.MeanColor))
      {
        return false;
      }

      if (!BoundaryColor.Equals(other.BoundaryColor))
      {
        return false;
      }

      if (!QCLineColor.Equals(other.QCLineColor))
      {
        return false;
      }

      if (!FollowByDataSetRange.Equals(other.FollowByDataSetRange))
      {
        return false;
      }

      if (!AxisDisplayMode.Equals(other.AxisDisplayMode))
      {
        return false;
      }

      // StatSummary needs both sides checked, because StatisticsSummary.Equals is only called when
      // both sides are non-null.
      if (StatSummary == null)
      {
        if (other.StatSummary != null)
        {
          return false;
        }
      }
      else
      {
        if (other.StatSummary == null)
        {
          return false;
        }
        else
        {
          if (!StatSummary.Equals(other.StatSummary))
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// The target must be non-null.
    /// </summary>
    public void CopyTo(LJPlotPreferenceSetting other)
    {
      if (FilterTime == null)
      {
        other.FilterTime = null;
      }
      else
      {
        // When the target already has a TimeInterval, its start and end are overwritten in place.
        // Otherwise a new one is created, so the target never ends up holding the source's
        // TimeInterval object.
        if (other.FilterTime == null)
        {
          other.FilterTime = new TimeInterval(FilterTime.StartTime, FilterTime.EndTime);
        }
        else
        {
          other.FilterTime.StartTime = FilterTime.StartTime;
          other.FilterTime.EndTime = FilterTime.EndTime;
        }
      }

      other.ColorInAlarmBoundary = ColorInAlarmBoundary;
      other.ColorAboveAlarmBoundary = ColorAboveAlarmBoundary;
      other.DataSetCommentColor = DataSetCommentColor;
      other.MeanColor = MeanColor;
      other.BoundaryColor = BoundaryColor;
      other.QCLineColor = QCLineColor;

      other.QCLineNumber = QCLineNumber;
      other.FollowByDataSetRange = FollowByDataSetRange;
      other.AxisDisplayMode = AxisDisplayMode;

      if (StatSummary == null)
      {
        other.StatSummary = null;
      }
      else
      {
        // A summary is created only when the target lacks one; StatisticsSummary.CopyTo then fills
        // it from the source.
        if (other.StatSummary == null)
        {
          other.StatSummary = new StatisticsSummary();
        }

        StatSummary.CopyTo(other.StatSummary);
      }
    }

    public override int GetHashCode()
    {
      // The nine always-present fields are XORed first, then FilterTime's start and end and the
      // summary's hash are added only when those parts are non-null.
      int hashCode = QCLineNumber.GetHashCode() ^ FollowByDataSetRange.GetHashCode() ^ AxisDisplayMode.GetHashCode() ^
                     ColorInAlarmBoundary.GetHashCode() ^ ColorAboveAlarmBoundary.GetHashCode() ^ DataSetCommentColor.GetHashCode() ^
                     MeanColor.GetHashCode() ^ BoundaryColor.GetHashCode() ^ QCLineColor.GetHashCode();

      if (FilterTime != null)
      {
        hashCode = hashCode ^ FilterTime.StartTime.GetHashCode() ^ FilterTime.EndTime.GetHashCode();
      }

      if (StatSummary != null)
      {
        hashCode = hashCode ^ StatSummary.GetHashCode();
      }

      return hashCode;
    }
  }
}
