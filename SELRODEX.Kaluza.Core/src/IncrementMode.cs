namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// How the names of quadrant gates are numbered: by letters (A, B, ...) or by numbers.
    /// The options reset the mode under the name ByLetters.
    /// </summary>
    public enum IncrementMode
    {
        Alpha,
        Number,
        ByLetters = Alpha
    }
}
