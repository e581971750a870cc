/*
 * An account with its status, password salt and salted hash, and UTC times that stay null until
 * set. A new User starts with empty role and failed-login sets, not null, so adding to them needs
 * no check.
 */
namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An account; the password is kept only as a salt and the salted hash of the two.
    /// </summary>
    public class User
    {
        public User()
        {
            this.Roles = new HashSet<Role>();
            this.RecentFailedLogins = new HashSet<RecentFailedLogin>();
        }

        public string Id { get; set; }

        public string Username { get; set; }

        public string FullName { get; set; }

        /// <summary>
        /// Enabled is 0, so a new User is Enabled unless set otherwise.
        /// </summary>
        public AccountStatus Status { get; set; }

        public byte[] Avatar { get; set; }

        /// <summary>
        /// The preset administrator row sets this to 1.
        /// </summary>
        public bool IsBuiltin { get; set; }

        public byte[] Salt { get; set; }

        public byte[] SaltedHash { get; set; }

        public DateTime? CreationTimeInUtc { get; set; }

        public DateTime? LastLoginTimeInUtc { get; set; }

        public DateTime? LastPasswordChangedTimeInUtc { get; set; }

        public DateTime? LockedTimeInUtc { get; set; }

        public virtual ICollection<Role> Roles { get; set; }

        public virtual ICollection<RecentFailedLogin> RecentFailedLogins { get; set; }
    }
}
