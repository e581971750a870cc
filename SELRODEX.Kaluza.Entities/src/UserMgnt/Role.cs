/*
 * A named role; a new Role starts with an empty permission set, not null.
 */
namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    using System.Collections.Generic;

    public class Role
    {
        public Role()
        {
            this.Permissions = new HashSet<Permission>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public virtual ICollection<Permission> Permissions { get; set; }
    }
}
