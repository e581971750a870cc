/*
 * A failed sign-in of one user, timed in UTC; UserMap requires its UserId.
 */
namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    using System;

    public class RecentFailedLogin
    {
        public long Id { get; set; }

        public string UserId { get; set; }

        public DateTime LoginTimeInUtc { get; set; }
    }
}
