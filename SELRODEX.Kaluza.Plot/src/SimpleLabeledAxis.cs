/*
 * Labeled axis drawn with an AxisLine; the parameterless form uses an empty label and hides
 * labels.
 */
namespace SELRODEX.Kaluza.Plot
{
  public class SimpleLabeledAxis : LabeledAxis
  {
    public SimpleLabeledAxis()
      : this(string.Empty)
    {
      ShowLabels = false;
    }

    public SimpleLabeledAxis(string label)
      : base(label)
    {
      Line = new AxisLine();
    }
  }
}
