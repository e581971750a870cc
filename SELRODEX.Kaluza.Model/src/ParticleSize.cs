namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The particle size setting of the cytometer.
    /// </summary>
    public enum ParticleSize
    {
        Submicron,
        Small,
        Large,
    }
}
