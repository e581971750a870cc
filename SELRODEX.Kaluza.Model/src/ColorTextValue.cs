using System;

using System.Windows.Media;

namespace SELRODEX.Kaluza.Model {

  /// <summary>
  /// Provides text that should be drawn in a specific color.
  /// </summary>
  public class ColorTextValue {

    /// <summary>
    /// Passed through String arguments unchanged by Coerce.
    /// </summary>
    public String Text {
      get;
      set;
    }
    public SolidColorBrush Color {
      get;
      set;
    }
  }
}
