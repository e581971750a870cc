namespace SELRODEX.Kaluza.Model {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Core;

  /// <summary>
  /// Represents a collection of radar plot axes.
  /// </summary>
  public class RadarPlotAxisCollection : IEnumerable<RadarPlotAxis>, IReadOnlyCollectionSource<RadarPlotAxis>, IEquatable<RadarPlotAxisCollection> {
    /// <summary>
    /// The backing storage.
    /// </summary>
    private List<RadarPlotAxis>
      _List;

    /// <summary>
    /// The <see cref="RadarPlotSheetItem"/> that hosts this collection.
    /// </summary>
    private RadarPlotSheetItem
      _Owner;

    /// <summary>
    /// Gets the number of radar plot axes in the collection.
    /// </summary>
    /// <value>The number of radar plot axes.</value>
    public int Count {
      get {
        return _List.Count;
      }
    }

    /// <summary>
    /// The maximum number of radar plot axes.
    /// </summary>
    private static readonly int
      _MaximumAxisCount = Properties.Settings.Default.MaximumAxesPerRadarPlot;

    /// <summary>
    /// Gets the maximum number of radar plot axes.
    /// </summary>
    /// <value>The maximum number of radar plot axes.</value>
    public static int MaximumAxisCount {
      get {
        return _MaximumAxisCount;
      }
    }

    /// <summary>
    /// Gets the <see cref="RadarPlotSheetItem"/> that hosts this collection.
    /// </summary>
    /// <value>The <see cref="RadarPlotSheetItem"/> that hosts this collection.</value>
    public RadarPlotSheetItem Owner {
      get {
        return _Owner;
      }
    }

    /// <summary>
    /// Adds a measurement axis with the specified scale.
    /// </summary>
    /// <param name="measurement">The measurement parameter.</param>
    /// <param name="scale">The scale parameter.</param>
    /// <returns>The new <see cref="RadarPlotAxis"/>.</returns>
    public RadarPlotAxis Add(
      Measurement measurement,
      Scale scale) {
      // Validation happens before any change, so a rejected axis throws and leaves the collection
      // as it was.
      KaluzaMessage
        message = CanAddAxis(measurement, scale);
      if (message != null) {
        throw new KaluzaException(message);
      }
      Constrained(
        a => {
          a._List.Add(new RadarPlotAxis(a, measurement, scale));
        }
      );
      // Constrained runs the action on the owner's Axes collection rather than on this instance,
      // so the new axis is read back from _List afterwards. It is the last element because Add
      // appends at the end.
      return _List[_List.Count - 1];
    }

    /// <summary>
    /// Returns a read-only wrapper around this collection.
    /// </summary>
    /// <returns>The wrapper.</returns>
    public ReadOnlyCollection<RadarPlotAxis>
      AsReadOnly() {
      return _List.AsReadOnly();
    }

    /// <summary>
    /// Returns a value indicating whether an axis with the specified measurement and scale can be added to the collection.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="scale">The scale.</param>
    /// <returns><c>null</c> if an axis with the specified measurement and scale can be added to the collection; otherwise, a
    /// <see cref="KaluzaMessage"/> specifying why an axis with the specified measurement and scale cannot be added to the collection.</returns>
    public KaluzaMessage
      CanAddAxis(
        Measurement measurement,
        Scale scale) {
      if (measurement == null) {
        throw new ArgumentNullException("measurement");
      }
      // Reference comparison: the measurement must be the protocol's own instance, not one with
      // the same name taken from another data set.
      if (measurement.Protocol != Protocol) {
        throw new ArgumentException(
          "measurement does not belong to this protocol"
        );
      }
      // The limit is read once from application settings into a static field, so a changed setting
      // takes effect only after restart.
      if (_List.Count >= _MaximumAxisCount) {
        return ModelMessages.TooManyAxes();
      }
      // An axis counts as a duplicate only when both measurement and scale match, so one
      // measurement may appear under several scales.
      if (_List.Any(
        a =>
          a.Measurement == measurement &&
          a.Scale == scale)) {
        return ModelMessages.AxisAlreadyExistsInRadarPlotSheetItem(
          measurement.Name
        );
      }
      return null;
    }

    /// <summary>
    /// Removes all axes from the collection.
    /// </summary>
    public void Clear() {
      Constrained(
        a => {
          a._List.Clear();
        }
      );
    }

    /// <summary>
    /// Copies the collection to another collection.
    /// </summary>
    /// <param name="other">The target collection.</param>
    /// <remarks>Any axes in the target collection beyond the range common to this collection will be removed.</remarks>
    public void CopyTo(RadarPlotAxisCollection other) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      // Measurements are matched by name in the target protocol because axes hold measurements of
      // their own protocol, which the target cannot share.
      Protocol
        protocol = other.Protocol;
      for (int row = 0; row < _List.Count; row++) {
        RadarPlotAxis
          axis = _List[row];
          Measurement
            measurement = protocol.Measurements[axis.Measurement.Name];
            // Throwing here can leave the target partly updated, since the rows before this one
            // have already been copied.
            if (measurement == null) {
            throw new ArgumentException("measurement not found in target protocol");
          }
          // Rows the target lacks are added through Add, which enforces the axis limit and
          // duplicate check on the target. Existing rows are overwritten in place.
          if (row >= other._List.Count) {
            axis.CopyTo(other.Add(measurement, axis.Scale));
          } else {
            axis.CopyTo(other._List[row]);
          }
      }
      // Trailing target axes are removed from the end backwards so the remaining indices stay
      // valid. Example: the target has 5 and the source has 3, so indices 4 and then 3 are
      // removed.
      for (int column = other._List.Count - 1; column >= _List.Count; column--) {
        // The lambda captures the loop variable. Constrained is assumed to run it before the next
        // iteration.
        other.Constrained(a => a._List.RemoveAt(column));
      }
    }

    /// <summary>
    /// Returns a value indicting whether this collection is equal to another
    /// instance.
    /// </summary>
    public bool
      Equals(
        RadarPlotAxisCollection other) {
      if (other == null) {
        return false;
      }
      // Order matters: the same axes in a different order are not equal. RadarPlotAxis equality
      // decides each pair.
      return
        _List.SequenceEqual(
          other);
    }

    /// <summary>
    /// Returns a value indicating whether this collection is equal to another object.
    /// </summary>
    override public bool Equals(object obj) {
      return Equals(obj as RadarPlotAxisCollection);
    }

    /// <summary>
    /// Finds an axis with the specified measurement and scale.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="scale">The scale.</param>
    /// <returns>An axis with the specified measurement and scale or <c>null</c>.</returns>
    public RadarPlotAxis Find(
      Measurement measurement,
      Scale scale) {
      if (measurement == null) {
        throw new ArgumentNullException("measurement");
      }
      return _List.Find(
        a =>
          a.Measurement == measurement &&
          a.Scale == scale
      );
    }

    /// <summary>
    /// Gets an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>An enumerator that iterates through the collection.</returns>
    public IEnumerator<RadarPlotAxis> GetEnumerator() {
      return _List.GetEnumerator();
    }

    /// <summary>
    /// Gets an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>An enumerator that iterates through the collection.</returns>
    IEnumerator
      IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    /// <summary>
    /// Serves as a hash function for hashing a <see cref="RadarPlotAxisCollection"/>.
    /// </summary>
    override public int GetHashCode() {
      // The hash is seeded with the count so that collections of different lengths differ more
      // often. XOR ignores order, which still agrees with the order-sensitive Equals, because
      // equal lists give equal hashes.
      return
        _List.Aggregate(
          _List.Count,
          (hash, next) =>
            hash ^ next.GetHashCode()
        );
    }

    /// <summary>
    /// Removes an axis with the specified measurement and scale from the collection.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="scale">The scale.</param>
    /// <returns><c>true</c> if an axis with the specified measurement and scale was removed; otherwise, <c>false</c>.</returns>
    public bool Remove(
      Measurement measurement,
      Scale scale) {
      if (measurement == null) {
        throw new ArgumentNullException("measurement");
      }
      int
        count = _List.Count;
      Constrained(
        a => {
          // RemoveAll drops every match, although CanAddAxis should keep at most one.
          a._List.RemoveAll(
            b =>
              b.Measurement == measurement &&
              b.Scale == scale
          );
        }
      );
      // The protocol is asked to clean up even when nothing was removed. Whether the measurement
      // is still used elsewhere is left to RemoveUnusedMeasurement.
      Protocol
        p = _Owner.DataSetRef.Protocol;
      if (p != null) {
        p.RemoveUnusedMeasurement(measurement);
      }
      // Comparing counts from before and after tells whether anything was removed.
      return _List.Count < count;
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="RadarPlotAxisCollection"/> class.
    /// </summary>
    /// <param name="owner">The <see cref="RadarPlotSheetItem"/> that will host the new collection.</param>
    internal RadarPlotAxisCollection(RadarPlotSheetItem owner) {
      _List = new List<RadarPlotAxis>();
      _Owner = owner;
    }

    /// <summary>
    /// Applies an <see cref="System.Action"/> to the owner of this collection.
    /// </summary>
    /// <param name="action">The <see cref="System.Action"/> to apply.</param>
    internal void Constrained(Action<RadarPlotAxisCollection> action) {
      // Every change is routed through SheetItem.Constrained on the owner, so all edits go through
      // the owner's change handling.
      SheetItem.Constrained<RadarPlotSheetItem>(
        _Owner,
        a => {
          action(a.Axes);
        }
      );
    }

    /// <summary>
    /// Gets the radar plot axis at the specified index of the backing storage.
    /// </summary>
    /// <param name="index">The index of the radar plot axis</param>
    /// <value>The radar plot axis stored in the backing storage.</value>
    internal RadarPlotAxis
      this[int index] {
      get {
        return _List[index];
      }
    }

    /// <summary>
    /// Returns the index of the specified instance.
    /// </summary>
    /// <param name="axis">The axis.</param>
    /// <returns>The index of the specified instance.</returns>
    internal int FindInstance(
      RadarPlotAxis axis) {
      // This compares by reference, so it finds this exact instance and not an equal copy;
      // Annotation.Constrained relies on this to locate itself.
      return _List.FindIndex(
        a =>
          a == axis
      );
    }

    /// <summary>
    /// Returns the associated <see cref="Protocol"/>.
    /// </summary>
    /// <value>The <see cref="Protocol"/>.</value>
    internal Protocol Protocol {
      get {
        // This requires the owner to have a DataSetRef. CanAddAxis and CopyTo call it without a
        // null check.
        return _Owner.DataSetRef.Protocol;
      }
    }
  }
}
