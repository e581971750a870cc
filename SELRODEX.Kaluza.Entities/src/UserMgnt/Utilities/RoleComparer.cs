namespace SELRODEX.Kaluza.Entities.UserMgnt.Utilities
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Two roles are the same when their ids are, so roles read by different contexts match.
    /// </summary>
    public class RoleComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            if (x == null || y == null)
            {
                return ReferenceEquals(x, y);
            }

            return string.Equals(x.Id, y.Id, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(Role role)
        {
            return role.Id == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(role.Id);
        }
    }
}
