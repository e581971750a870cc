/*
 * Holds the state of one analysis session: a compensation mode, the model it was built from, and a
 * worklist that it creates and owns. A null worklist field doubles as the disposed flag. After
 * Dispose, every member that calls CheckNotDisposed throws ObjectDisposedException, while Model
 * and the static signal priority stay readable. Equality and hashing use only the compensation
 * mode and the worklist. The default signal priority is static and shared by every instance, and
 * SetDefaultSignalPriority replaces it with a full ordering of the SignalMeasurement values.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model {
  public sealed class Analysis: IDisposable, IEquatable<Analysis> {
    #region Construction

    public Analysis(AnalysisModel model) {
      if (model == null) throw new ArgumentNullException("model");
      _CompensationMode = CompensationMode.None;
      _Model = model;
      _Worklist = new Worklist(this);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Members

    /// <summary>
    /// Gets or sets the compensation mode of the current analysis session.
    /// <para>
    /// The default compensation mode is 'None'.
    /// </para>
    /// </summary>
    public CompensationMode CompensationMode { get { CheckNotDisposed(); return _CompensationMode; } set { CheckNotDisposed(); _CompensationMode = value; } }
    public static IEnumerable<SignalMeasurement> DefaultSignalPriority { get { return _DefaultSignalPriority; } }
    public AnalysisModel Model { get { return _Model; } }
    public Worklist Worklist { get { CheckNotDisposed(); return _Worklist; } }

    public Boolean Equals(Analysis other) {
      CheckNotDisposed();
      if (other == null) return false;
      other.CheckNotDisposed();
      // Model is not compared, so sessions over different models with equal mode and worklist
      // count as equal; a disposed other throws rather than returning false.
      return (_CompensationMode.Equals(other._CompensationMode) && _Worklist.Equals(other._Worklist));
    }
    public override Boolean Equals(Object obj) { return Equals(obj as Analysis); }
    public override Int32 GetHashCode() { CheckNotDisposed(); return _CompensationMode.GetHashCode() ^ _Worklist.GetHashCode(); }

    /// <summary>
    /// Sets the analysis default signal priority.
    /// <para>
    /// The given values come first, in the given order; every other signal measurement
    /// follows in ascending order.
    /// </para>
    /// </summary>
    public static void SetDefaultSignalPriority(params SignalMeasurement[] priorities) {
      if ((priorities == null) || (priorities.Length == 0)) throw new ArgumentException("no values defined", "priorities");
      if (priorities.Distinct().Count() != priorities.Length) throw new ArgumentException("duplicate parameter", "priorities");
      var possibleValues = new HashSet<SignalMeasurement>(Enum.GetValues(typeof(SignalMeasurement)).Cast<SignalMeasurement>());
      if (!priorities.All(v => possibleValues.Contains(v))) throw new ArgumentException("invalid parameter", "priorities");
      // Example: passing Time, Area stores Time, Area, followed by every other defined
      // SignalMeasurement value sorted by its underlying enum value.
      var missing = possibleValues.Except(priorities).OrderBy(v => v);
      var newprio = priorities.Concat(missing);
      _DefaultSignalPriority = newprio.ToArray();
    }

    #endregion

    #region Implementation

    void CheckNotDisposed() { if (_Worklist == null) throw new ObjectDisposedException("Analysis"); }
    void Dispose(Boolean disposing) {
      // Clearing the field is what marks the object disposed; a second Dispose finds it null and
      // does nothing more.
      if (disposing && (_Worklist != null)) _Worklist.Dispose();
      _Worklist = null;
    }

    static SignalMeasurement[] _DefaultSignalPriority = new SignalMeasurement[] { SignalMeasurement.Area, SignalMeasurement.Height, SignalMeasurement.Width, SignalMeasurement.Time, SignalMeasurement.Unknown, SignalMeasurement.Customized };

    CompensationMode _CompensationMode;
    AnalysisModel _Model;
    Worklist _Worklist;
    #endregion
  }
}
