using SELRODEX.Kaluza.Core.Properties;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Core framework related message errors and generators
    /// </summary>
    public static class FrameworkMessages
    {
        /// <summary>
        /// The min error value reserved for core framework
        /// </summary>
        public const int MessageBase = 15000;

        /// <summary>
        /// An internal System.OutOfMemoryException was received
        /// </summary>
        private const int OutOfMemoryError = MessageBase + 1;
                
        /// <summary>
        /// A new message is built on each read. The code works out to 15001, one of the codes
        /// IsOutOfMemoryException recognises.
        /// </summary>
        internal static KaluzaMessage OutOfMemoryErrorMessage
        {
            get
            {
                return new KaluzaMessage(OutOfMemoryError,
                    Resources.Framework_OutOfMemoryError);
            }
        }
    }
}
