using SELRODEX.Kaluza.CFR.UserMgnt.AuditTrail;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Utilities
{
    /// <summary>
    /// Ends the signed-in user's session: the logout is audited first, while the session still
    /// names the user, then the session is cleared.
    /// </summary>
    public static class LogoutAssistant
    {
        public static void Logout()
        {
            UserManagementAuditTrail.AddAuditTrailForLogout();
            using (IUserRepository userRepo = RepositoryFactory.CreateUserRepository())
            {
                userRepo.Logout();
            }
        }
    }
}
