// Stand-in for the protection-key (HASP) runtime API, which no registry serves. It stands for a
// machine with no protection key and no licence manager: no key is ever found and no licence is
// granted, whatever the vendor code, scope, update or date. Nothing can change that.
namespace Aladdin.HASP
{
    using System;

    public struct HaspFeature
    {
        public static HaspFeature FromFeature(int feature)
        {
            return new HaspFeature();
        }
    }

    public enum HaspFileId
    {
        ReadOnly
    }

    public class HaspFile
    {
        /// <summary>Files live on a key, and there is none: nothing is read.</summary>
        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            return HaspStatus.InvalidHandle;
        }
    }

    public class Hasp : IDisposable
    {
        private bool _disposed;

        public Hasp(HaspFeature feature)
        {
        }

        /// <summary>No key answers any scope, so no query returns information.</summary>
        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            return HaspStatus.HaspNotFound;
        }

        /// <summary>No key takes an update.</summary>
        public static HaspStatus Update(string updateData, ref string acknowledgeData)
        {
            return HaspStatus.HaspNotFound;
        }

        /// <summary>No key matches the scope, so no session is ever opened.</summary>
        public HaspStatus Login(string vendorCode, string scope)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.AlreadyLoggedOut;
        }

        public bool IsLoggedIn()
        {
            return false;
        }

        public bool IsValid()
        {
            return !this._disposed;
        }

        /// <summary>Without a session there is no session information.</summary>
        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            return HaspStatus.InvalidHandle;
        }

        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile();
        }

        public void Dispose()
        {
            this._disposed = true;
        }
    }
}
