namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Visits each kind of <see cref="ScaleCoefficients"/>.
    /// </summary>
    public interface IScaleCoefficientsVisitor
    {
        void Visit(LinearScaleCoefficients scale);
        void Visit(LogarithmicScaleCoefficients scale);
        void Visit(LogicleScaleCoefficients scale);
    }
}
