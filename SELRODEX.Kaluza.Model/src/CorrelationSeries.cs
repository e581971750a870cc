namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Describes the settings of a series in a correlation sheet item.
  /// </summary>
  public class CorrelationSeries : System.IEquatable<CorrelationSeries>
  {
    /// <summary>
    /// Indicates whether to show the input gate name in the renderering of the title in the correlation plot.
    /// </summary>
    private const int SHOW_INPUT_GATE_NAME_IN_TITLE = 1;

    /// <summary>
    /// Indicates whether to show the transformation description in the renderering of the title in the correlation plot.
    /// </summary>
    private const int SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE = 2;

    /// <summary>
    /// Indicates whether to show the transformation name in the renderering of the title in the correlation plot.
    /// </summary>
    private const int SHOW_TRANSFORMATION_NAME_IN_TITLE = 4;

    /// <summary>
    /// Indicates whether to show the transformation scale in the renderering of the title in the correlation plot.
    /// </summary>
    private const int SHOW_TRANSFORMATION_SCALE_IN_TITLE = 8;

    /// <summary>
    /// Indicates whether to use a custom title for the correlation plot.
    /// </summary>
    private const int USE_CUSTOM_TITLE = 16;

    /// <summary>
    /// Holds the individual bits that comprise this instance's bit fields.
    /// </summary>
    private readonly BitField _BitField;

    /// <summary>
    /// Holds a value indicating the input gate name.
    /// </summary>
    private string _InputGate = null;

    /// <summary>
    /// Holds a value indicating the line color for the correlation plot.
    /// </summary>
    private ColorPattern _LineColor = new ColorPattern(0, 0, 0);

    /// <summary>
    /// Holds a value indicating the correlation series collection that belongs to this instance.
    /// </summary>
    private CorrelationSeriesCollection _Owner;

    /// <summary>
    /// Holds a value indicating the title for the correlation plot.
    /// </summary>
    private string _Title;

    /// <summary>
    /// Holds a value indicating the custom measurement name.
    /// </summary>
    private string _Measurement = null;

    /// <summary>
    /// Holds a value indicating the custom scaling of the plot.
    /// </summary>
    private SELRODEX.Kaluza.Core.Scale _Scale;

    /// <summary>
    /// Gets or sets a value indicating the input gate name.
    /// </summary>
    /// <value>The input gate name or <c>null</c> if the gate name is not used.</value>
    /// <exception cref="System.ArgumentException">Value was an empty string or contains leading or trailing whitespace.</exception>
    public string InputGate
    {
      get
      {
        return _InputGate;
      }

      set
      {
        if (value != null)
        {
          if (value.Length == 0)
          {
            throw new System.ArgumentException("value is empty");
          }

          // A name such as " CD4" fails because it differs from its trimmed form.
          if (value != value.Trim())
          {
            throw new System.ArgumentException("value contains leading or trailing whitespace");
          }
        }

        // An empty name is rejected, so null is the only way to say no input gate is used.
        Constrained((a) => a._InputGate = value);
      }
    }

    /// <summary>
    /// Gets or sets value indicating the line color for the correlation plot.
    /// </summary>
    /// <value>The line color for the correlation plot.</value>
    public ColorPattern LineColor
    {
      get
      {
        return _LineColor;
      }

      set
      {
        // Like the other locked setters, this does nothing if the series is no longer in its
        // owner's list.
        Constrained((a) => a._LineColor = value);
      }
    }

    /// <summary>
    /// Gets the insatnce of the correlation series collection that this instance belongs to.
    /// </summary>
    /// <value>The insatnce of the correlation series collection that this instance belongs to.</value>
    public CorrelationSeriesCollection Owner
    {
      get
      {
        return _Owner;
      }
    }

    /// <summary>
    /// Gets the protocol that this instance belongs to.
    /// </summary>
    /// <value>The protocol that this instance belongs to.</value>
    public Protocol Protocol
    {
      get
      {
        return _Owner.Protocol;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the gate name in the renderering of the title in the correlation plot.
    /// </summary>
    /// <value><c>True</c> to show the gate name, <c>false</c> to hide the gate name.</value>
    public bool ShowInputGateNameInTitle
    {
      get
      {
        return _BitField.Get(SHOW_INPUT_GATE_NAME_IN_TITLE);
      }

      set
      {
        _BitField.Set(SHOW_INPUT_GATE_NAME_IN_TITLE, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the transformation description in the renderering of the title in the correlation plot.
    /// </summary>
    /// <value><c>True</c> to show the transformation description, <c>false</c> to hide the transformation description.</value>
    public bool ShowTransformationDescriptionInTitle
    {
      get
      {
        return _BitField.Get(SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE);
      }

      set
      {
        _BitField.Set(SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the transformation name in the renderering of the title in the correlation plot.
    /// </summary>
    /// <value><c>True</c> to show the transformation name, <c>false</c> to hide the transformation name.</value>
    public bool ShowTransformationNameInTitle
    {
      get
      {
        return _BitField.Get(SHOW_TRANSFORMATION_NAME_IN_TITLE);
      }

      set
      {
        _BitField.Set(SHOW_TRANSFORMATION_NAME_IN_TITLE, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the transformation scale in the renderering of the title in the correlation plot.
    /// </summary>
    /// <value><c>True</c> to show the transformation scale, <c>false</c> to hide the transformation scale.</value>
    public bool ShowTransformationScaleInTitle
    {
      get
      {
        return _BitField.Get(SHOW_TRANSFORMATION_SCALE_IN_TITLE);
      }

      set
      {
        _BitField.Set(SHOW_TRANSFORMATION_SCALE_IN_TITLE, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the title for the correlation plot.
    /// </summary>
    /// <value>The title for the correlation plot.</value>
    /// <exception cref="System.ArgumentException">Title is too large.</exception>
    public string Title
    {
      get
      {
        return _Title;
      }

      // This setter writes directly and does not take the sheet lock, so title changes bypass the
      // Constrained path used by the gate, colour, scale and measurement.
      set
      {
        System.Exception exception = IsValidTitle(value);
        if (exception != null)
        {
          throw exception;
        }

        _Title = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the measurement name.
    /// </summary>
    /// <value>The measurement name or <c>null</c> if the the value of <see cref="InputGate"/> is to be used, otherwise the name of a measurement.</value>
    /// <exception cref="System.ArgumentException">Value is not a valid measurement name.</exception>
    public string Measurement
    {
      get
      {
        return _Measurement;
      }

      set
      {
        if (value != null)
        {
          Model.Measurement.CheckName(value);
        }

        Constrained((a) => a._Measurement = value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the scale for the correlation plot.
    /// </summary>
    /// <value>The scale for the correlation plot or <c>null</c> to use the default scale for the first parameter of the first input gate.</value>
    public SELRODEX.Kaluza.Core.Scale Scale
    {
      get
      {
        return _Scale;
      }

      set
      {
        // Skips taking the lock when the reference is unchanged; the comparison is by reference
        // unless Scale defines its own operator.
        if (_Scale != value)
        {
          Constrained((a) => a._Scale = value);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use a custom title for the correlation plot.
    /// </summary>
    /// <value><c>True</c> to use a custom title, <c>false</c> to use the default title.</value>
    public bool UseCustomTitle
    {
      get
      {
        return _BitField.Get(USE_CUSTOM_TITLE);
      }

      set
      {
        _BitField.Set(USE_CUSTOM_TITLE, value);
      }
    }

    /// <summary>
    /// Copy this instance to another instance.
    /// </summary>
    /// <param name="other">Instance to copy to.</param>
    public void CopyTo(CorrelationSeries other)
    {
      if (other == null)
      {
        throw new System.ArgumentNullException("other");
      }

      _BitField.CopyTo(other._BitField);
      // Each field is written through the target's own lock, so if the target has been removed
      // from its collection these fields are left unchanged while the bit field and title are
      // still copied.
      other.Constrained((a) => a._InputGate = _InputGate);
      other.Constrained((a) => a._LineColor = _LineColor);
      other._Title = _Title;
      other.Constrained((a) => a._Scale = _Scale);
      other.Constrained((a) => a._Measurement = _Measurement);
    }

    /// <summary>
    /// Gets whether two instances are identical.
    /// </summary>
    /// <param name="obj">Instance to compare.</param>
    public override bool Equals(object obj)
    {
      return Equals(obj as CorrelationSeries);
    }

    /// <summary>
    /// Gets whether two instances are identical.
    /// </summary>
    /// <param name="other">Instance to compare.</param>
    public bool Equals(CorrelationSeries other)
    {
      // Order of comparison matters only for speed; every field, including flags in the bit field,
      // must match.
      return other != null
        && System.Object.Equals(_BitField, other._BitField)
        && System.Object.Equals(_InputGate, other._InputGate)
        && System.Object.Equals(_LineColor, other._LineColor)
        && System.Object.Equals(_Title, other._Title)
        && System.Object.Equals(_Scale, other._Scale)
        && System.Object.Equals(_Measurement, other._Measurement);
    }

    /// <summary>
    /// Gets the hash code of this instance.
    /// </summary>
    public override int GetHashCode()
    {
      // Null gate, scale and measurement contribute zero, so they hash the same as any field whose
      // own hash is zero.
      return _BitField.GetHashCode()
        ^ (_InputGate == null ? 0 : _InputGate.GetHashCode())
        ^ _LineColor.GetHashCode()
        ^ _Title.GetHashCode()
        ^ (_Scale == null ? 0 : _Scale.GetHashCode())
        ^ (_Measurement == null ? 0 : _Measurement.GetHashCode());
    }

    /// <summary>
    /// Gets the bit field collection.
    /// </summary>
    internal BitField BitField
    {
      get
      {
        return _BitField;
      }
    }

    /// <summary>
    /// Gets the maximum title length.
    /// </summary>
    private static int MaximumTitleLength
    {
      get
      {
        return 16384;
      }
    }

    /// <summary>
    /// Provides named re-entrant locking for this instance.
    /// </summary>
    /// <param name="action">The action to perform once the lock is acquired.</param>
    internal void Constrained(System.Action<CorrelationSeries> action)
    {
      // Locating by reference rather than by Equals, since two series with the same settings can
      // coexist in one list.
      int index = _Owner.FindInstance(this);
      if (index >= 0)
      {
        // The action receives the element at the found index, so it must not rely on the index
        // staying valid if the list changes before the lock is taken.
        _Owner.Constrained((a) => action(a[index]));
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CorrelationSeries"/> class.
    /// </summary>
    /// <param name="owner">Specifies a value for the Owner property.</param>
    internal CorrelationSeries(CorrelationSeriesCollection owner)
    {
      // New series start with the input gate name and transformation description shown in the
      // title and all other flags clear.
      _BitField = new BitField(SHOW_INPUT_GATE_NAME_IN_TITLE, SHOW_TRANSFORMATION_DESCRIPTION_IN_TITLE);

      _Owner = owner;
      _Title = string.Empty;
    }

    /// <summary>
    /// Gets a value indicating whether the <paramref name="value"/> is an acceptable value for <see cref="Title"/>.
    /// </summary>
    /// <param name="value">The value under test.</param>
    /// <returns>
    /// <c>Null</c> if the value is valid, otherwise an exception object describing the reason why the value is invalid.
    /// </returns>
    private static System.Exception IsValidTitle(string value)
    {
      if (value == null) return new System.ArgumentNullException("value");
      if (value.Length > MaximumTitleLength) return new System.ArgumentException("value too large");

      return null;
    }
  }
}
