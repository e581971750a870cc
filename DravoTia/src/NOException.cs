namespace DravoTia
{
    using System;

    /// <summary>Runtime exception thrown by XPS API calls.</summary>
    public class NOException : System.Exception
    {
        /// <summary>Error code.</summary>
        public uint mError;

        /// <summary>
        /// Copies the error code held by the handle that reported the failure, so the code survives
        /// later calls that reuse the same handle.
        /// </summary>
        public NOException(NOHandler pHandler)
        {
            mError = pHandler.mError;
        }

        /// <summary>
        /// For callers that hold a raw native error code rather than a handle.
        /// </summary>
        public NOException(uint pError)
        {
            mError = pError;
        }

        /// <summary>Get error as unsigned integer.</summary>
        public uint getError()
        {
            return mError;
        }

    }
}
