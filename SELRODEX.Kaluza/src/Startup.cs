namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The first step of the start, run by <see cref="EntryPoint.Main"/> once the application mode
    /// is stored and before the single-instance manager is created.
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// No file of the program names work for this step beyond the mode, which Main has
        /// already stored, so it does nothing; the loggers, the model, the application and the
        /// licence check are started by the steps after it.
        /// </summary>
        /// <param name="args">The command line of the process.</param>
        public static void RunMeFirst(string[] args)
        {
        }
    }
}
