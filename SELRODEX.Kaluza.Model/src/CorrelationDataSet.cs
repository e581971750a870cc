namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Describes the settings of a data set in a correlation sheet item.
  /// </summary>
  public class CorrelationDataSet : System.IEquatable<CorrelationDataSet>
  {
    /// <summary>
    /// Indicates whether to use a custom title for the correlation plot.
    /// </summary>
    private const int USE_CUSTOM_TITLE = 1;

    /// <summary>
    /// Holds the individual bits that comprise this instance's bit fields.
    /// </summary>
    private readonly BitField _BitField;

    /// <summary>
    /// Holds a value indicating the data sets that belongs to this instance.
    /// </summary>
    private CorrelationDataSetCollection _Owner;

    /// <summary>
    /// Holds a value indicating the title for the correlation plot.
    /// </summary>
    private string _Title;

    /// <summary>
    /// Gets the collection that this instance belongs to.
    /// </summary>
    public CorrelationDataSetCollection Owner
    {
      get
      {
        return _Owner;
      }
    }

    /// <summary>
    /// Gets a value indicating the enclosing protocol.
    /// </summary>
    /// <value>The enclosing protocol or <c>null</c>.</value>
    public Protocol Protocol
    {
      get
      {
        return _Owner.Protocol;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the title for the correlation plot.
    /// </summary>
    /// <value>The title for the correlation plot.</value>
    /// <exception cref="System.ArgumentNullException">No title was provided.</exception>
    /// <exception cref="System.ArgumentException">Title is too large.</exception>
    public string Title
    {
      get
      {
        return _Title;
      }

      // Unlike the other settings this setter does not take the sheet lock.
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
    public void CopyTo(CorrelationDataSet other)
    {
      if (other == null) throw new System.ArgumentNullException("other");

      // Only the bit field and title are copied; the owner of the target is kept, so the copy
      // stays in its own collection.
      _BitField.CopyTo(other._BitField);
      other._Title = _Title;
    }

    /// <summary>
    /// Gets whether two instances are identical.
    /// </summary>
    /// <param name="obj">Instance to compare.</param>
    public override bool Equals(object obj)
    {
      return Equals(obj as CorrelationDataSet);
    }

    /// <summary>
    /// Gets whether two instances are identical.
    /// </summary>
    /// <param name="other">Instance to compare.</param>
    public bool Equals(CorrelationDataSet other)
    {
      return other != null
        && System.Object.Equals(_BitField, other._BitField)
        && System.Object.Equals(_Title, other._Title);
    }

    /// <summary>
    /// Gets the hash code of this instance.
    /// </summary>
    public override int GetHashCode()
    {
      // The title is never null because the constructor sets it to empty and the setter rejects
      // null, so no null check is needed here.
      return _BitField.GetHashCode() ^ _Title.GetHashCode();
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
        // Titles of up to 16384 characters are accepted; 16385 is rejected.
        return 16384;
      }
    }

    /// <summary>
    /// Describes the settings of a data set in a correlation sheet item.
    /// </summary>
    /// <param name="owner">Specifies a value for the Owner property.</param>
    internal CorrelationDataSet(CorrelationDataSetCollection owner)
    {
      _BitField = new BitField();

      _Owner = owner;
      // Starting from an empty title keeps GetHashCode and Equals free of null handling.
      _Title = string.Empty;
    }

    /// <summary>
    /// Gets a value indicating whether the <paramref name="value"/> is an acceptable value for <see cref="Title"/>.
    /// </summary>
    /// <param name="value">The value under test.</param>
    /// <returns><c>Null</c> if the value is valid, otherwise an exception object describing the reason why the value is invalid.</returns>
    private static System.Exception IsValidTitle(string value)
    {
      // Returning the exception instead of throwing lets the setter raise it while validation
      // stays side-effect free.
      if (value == null) return new System.ArgumentNullException("value");
      if (value.Length > MaximumTitleLength) return new System.ArgumentException("value too large");

      return null;
    }
  }
}
