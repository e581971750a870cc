namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    using System;

    /// <summary>
    /// A password a user had before, kept so that it is not taken again.
    /// </summary>
    public class PasswordHistory
    {
        public long Id { get; set; }

        public string UserId { get; set; }

        public byte[] Salt { get; set; }

        public byte[] SaltedHash { get; set; }

        public DateTime CreationTimeInUtc { get; set; }
    }
}
