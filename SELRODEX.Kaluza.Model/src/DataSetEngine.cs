namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The engine that evaluates data set display formulas until the application sets its own
    /// through <see cref="DataSet.DisplayEngine"/>. A data set's formula reads keywords and
    /// computes no gate statistics, so it answers as <see cref="DummyEngine"/> does.
    /// </summary>
    public class DataSetEngine : DummyEngine
    {
    }
}
