namespace SELRODEX.License.Licensing.Internal
{
    using System;

    using SELRODEX.Web.Common.Security;

    /// <summary>
    /// Encrypts the account details that the licensing library stores, always with this library's
    /// own key.
    /// </summary>
    internal class Encryption : EncryptionDynamicKey
    {
        private static readonly Guid LibraryKey = new Guid("6f1c2a8e-93d4-4b57-a0e2-5c7d1b9f3e46");

        public Encryption()
            : base(LibraryKey)
        {
        }
    }
}
