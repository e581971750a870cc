/*
 * Stored in User.Status: Enabled 0, Disabled 1, Locked 2.
 */
namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    public enum AccountStatus
    {
        Enabled = 0,
        Disabled,
        Locked,
    }
}
