namespace SELRODEX.Kaluza.Database.Repositories.UserMgnt {

    using SELRODEX.Kaluza.Database.Migrations;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Database.Repositories.AuditReport;
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail;
    using SELRODEX.Kaluza.Database.Repositories.UserConfigs;
    using SELRODEX.Kaluza.Entities.UserMgnt;
    using System;
    using System.Collections.Generic;

    public interface IUserRepository : IDisposable
    {
        /// <summary>
        /// The password is passed separately from the User entity, so the entity itself does not
        /// carry it.
        /// </summary>
        void CreateUser(User user, string password);
        void ModifyUser(User user);
        void DeleteUser(string userId);
        User GetUserById(string userId);
        /// <summary>
        /// Looks a user up by username instead of id.
        /// </summary>
        User GetUserByUsername(string userName);

        IReadOnlyList<User> GetAllUsers();

        /// <summary>
        /// Check this before CreateUser, because usernames must not collide.
        /// </summary>
        bool IsUsernameOccupied(string userNameToBeChecked);
        /// <summary>
        /// Keyed by username, not by userId.
        /// </summary>
        string GetUserFullName(string userName);

        // note: to get current user
        User GetCurrentLoginUser();

        // note: for Kaluza.A to archive the output from A to Kaluza.C.
        //       to check that whether or not a corresponding user name has signed in
        //       
        //       No plan to apply this to Kaluza.C because it's not necessary to apply.
        bool HasUserSignedIn(string userId);

        // note: for login. return LoginResult
        LoginResult Login(string username, string password);

        void Logout();
        /// <summary>
        /// Clears the account lock that failed logins applied.
        /// </summary>
        void UnlockUser(string userId);

        IReadOnlyCollection<Role> GetAllRoles();

        // note: check if the permission is allowed for the user
        bool HasPermission(string userId, string permissionId);

        /// <summary>
        /// The remaining time depends on the lockout policy settings.
        /// </summary>
        int GetRemainingLockedDurationInMinutes(string username);

        void ChangePassword(string userId, string newPassword);
        /// <summary>
        /// Reports whether the password was used by this user before, so it can be checked before
        /// ChangePassword.
        /// </summary>
        bool IsPasswordUsed(string userId, string password);
        bool IsPasswordCorrect(string userId, string password);
        bool IsPasswordExpired(string userName);
        /// <summary>
        /// willExpireInDays gives the number of days left before the password expires.
        /// </summary>
        bool ShouldShowPasswordExpireReminder(string userName, out int willExpireInDays);
    }

}
