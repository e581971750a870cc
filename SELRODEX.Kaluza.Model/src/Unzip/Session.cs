namespace SELRODEX.Kaluza.Unzip
{
    /// <summary>
    /// Receives the text that the unzip library prints while it works: listings and errors, in
    /// lines ended by '\n', possibly split across calls.
    /// </summary>
    public abstract class Session
    {
        public abstract void Print(string message);
    }
}
