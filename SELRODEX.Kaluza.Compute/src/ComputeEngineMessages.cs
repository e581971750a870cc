using SELRODEX.Kaluza.Core;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// Helper class that provides information about all the possible error codes the
    /// <see cref="ComputeEngineException"/> can have.
    /// </summary>
    public sealed class ComputeEngineMessages
    {
        private ComputeEngineMessages()
        {
        }

        /// <summary>
        /// Created on first use. This is not synchronised, so two threads may each create an
        /// instance; either one gives the same strings.
        /// </summary>
        private static ResourceManager resources = null;

        /// <summary>
        /// The public code is the enum value offset by 13000, the same as GetErrorCode; for
        /// example, value 5 becomes 13005.
        /// </summary>
        internal static KaluzaMessage GetMessage(DeviceError errorCode)
        {
            return new KaluzaMessage(
                (Int32)errorCode + 13000,
                GetErrorMessage(errorCode),
                new Object[] { });
        }

        /// <summary>
        /// Gets the error code of the specified error.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <returns>Error code.</returns>
        public static Int32 GetErrorCode(DeviceError errorCode)
        {
            return (Int32)errorCode + 13000;
        }

        /// <summary>
        /// Gets the error message that is associated with the specified error code.
        /// The message is localized to the user's current culture.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <returns>Error message.</returns>
        public static String GetErrorMessage(DeviceError errorCode)
        {
            // The resource key is "DeviceError_" plus the enum member name, so renaming a member
            // breaks its lookup. A missing key returns null.
            if (resources == null)
            {
                resources = new ResourceManager(
                    "SELRODEX.Kaluza.Compute.Resources", Assembly.GetExecutingAssembly());
            }
            return resources.GetString(
                "DeviceError_" + errorCode.ToString(),
                CultureInfo.CurrentUICulture);
        }
    }
}
