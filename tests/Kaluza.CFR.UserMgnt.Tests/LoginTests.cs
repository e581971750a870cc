/*
 * Signs users into the shared temporary database through LoginViewModel, then checks
 * LoginViewResult, the error text, the session user and the audit and failed-login rows counted
 * with _db.Count. Each test adds its own user under its own name, so counts filtered by user id
 * see only that test's rows.
 */
using System;
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.Entities.UserMgnt;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    /// <summary>
    /// The view interfaces name WPF types (MessageBoxButton), which Mono cannot load, so no test
    /// can implement them and the view models get no view: a job that ends by closing its window
    /// stops there with a NullReferenceException, after it has done its work.
    /// </summary>
    [Collection("database")]
    public class LoginTests
    {
        private readonly TempDatabase _db;

        public LoginTests(TempDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// In this class TryLogin is used only for logins that are refused, so Login returns
        /// normally.
        /// </summary>
        private static LoginViewModel TryLogin(string username, string password)
        {
            var login = new LoginViewModel(null, false) { UserName = username, Password = password };
            login.Login();
            return login;
        }

        /// <summary>
        /// The first login starts the database as the program does; it is started once a run.
        /// </summary>
        [Fact]
        public void RightPasswordSignsInUntilLogoutAndTheDefaultPasswordMustBeChanged()
        {
            var user = TempDatabase.AddUser("signin", "pass12");
            // The upper-case name must still match the user added in lower case; only this view
            // model is built with the one-argument constructor.
            var login = new LoginViewModel(null) { UserName = "SIGNIN", Password = "pass12" };
            Assert.Throws<NullReferenceException>(() => login.Login());
            Assert.Equal(LoginViewResult.Success, login.LoginViewResult);
            Assert.Equal(user.Id, UserSession.CurrentLoginUser.Id);
            // The successful login is expected to write exactly one audit row of this operation
            // code for the user.
            Assert.Equal(1, _db.Count("SELECT COUNT(*) FROM [UserManagementAuditHistory] WHERE [UserId] = @userId AND [Operation] = 1000", user.Id));

            LogoutAssistant.Logout();
            // Logout clears the session user and is expected to write one audit row of a different
            // code.
            Assert.Null(UserSession.CurrentLoginUser);
            Assert.Equal(1, _db.Count("SELECT COUNT(*) FROM [UserManagementAuditHistory] WHERE [UserId] = @userId AND [Operation] = 1002", user.Id));

            // The admin account with the default password signs in, but the result demands a
            // password change.
            login = new LoginViewModel(null, false) { UserName = UserConstants.AdminAccountName, Password = UserConstants.DefaultPassword };
            Assert.Throws<NullReferenceException>(() => login.Login());
            Assert.Equal(LoginViewResult.NeedChangePassword, login.LoginViewResult);
        }

        /// <summary>
        /// The policy lets a password live 90 days and reminds 7 days before. The user is aged in
        /// the program's shared context, which holds it since it was created.
        /// </summary>
        [Theory]
        [InlineData(85, LoginViewResult.PasswordWillExpired, 5)]
        [InlineData(90, LoginViewResult.PasswordIsExpired, 0)]
        public void AgedPasswordIsRemindedOrRefused(int daysAgo, LoginViewResult expected, int daysLeft)
        {
            var user = TempDatabase.AddUser("aged" + daysAgo, "pass12");
            // With 85 days and an hour gone of a 90-day life, 5 whole days remain, inside the
            // 7-day reminder; at 90 days and an hour, none remain and the password is expired.
            user.LastPasswordChangedTimeInUtc = DateTime.UtcNow.AddDays(-daysAgo).AddHours(-1);
            var login = new LoginViewModel(null, false) { UserName = user.Username, Password = "pass12" };

            Assert.Throws<NullReferenceException>(() => login.Login());

            Assert.Equal(expected, login.LoginViewResult);
            Assert.Equal(daysLeft, login.PasswordWillExpireInDays);
        }

        [Fact]
        public void WrongPasswordIsRefusedCountedAndRecorded()
        {
            var user = TempDatabase.AddUser("mistyped", "pass12");

            var login = TryLogin("mistyped", "pass13");

            // A wrong password leaves the result Unknown and writes one failed-login row and one
            // audit row for the user.
            Assert.Equal(Resources.FailedToLoginInvalidUserNameOrPassword, login.ErrorMesage);
            Assert.Equal(LoginViewResult.Unknown, login.LoginViewResult);
            Assert.Equal(1, _db.Count("SELECT COUNT(*) FROM [RecentFailedLogin] WHERE [UserId] = @userId", user.Id));
            Assert.Equal(1, _db.Count("SELECT COUNT(*) FROM [UserManagementAuditHistory] WHERE [UserId] = @userId AND [Operation] = 1001", user.Id));
        }

        [Fact]
        public void TheLastAllowedWrongPasswordLocksTheAccount()
        {
            TempDatabase.AddUser("locked", "pass12");
            // Clears any session user left by an earlier test, so the final null check reflects
            // only this test.
            UserSession.CurrentLoginUser = null;
            TryLogin("locked", "wrong1");
            TryLogin("locked", "wrong2");

            // The third wrong password reaches the limit of three and locks the account; the
            // message names the 15-minute lockout.
            var login = TryLogin("locked", "wrong3");
            Assert.True(login.IsAccountLocked);
            Assert.Equal(string.Format(Resources.FailedToLoginAccountLocked, 15), login.ErrorMesage);

            // Once the account is locked, even the right password is refused and no session user
            // is set.
            login = TryLogin("locked", "pass12");
            Assert.True(login.IsAccountLocked);
            Assert.Null(UserSession.CurrentLoginUser);
        }

        [Fact]
        public void DisabledAccountAndMissingInputAreRefused()
        {
            var user = TempDatabase.AddUser("disabled", "pass12");
            using (var repo = TempDatabase.Users())
            {
                // The status change on the user object is saved to the database with ModifyUser.
                user.Status = AccountStatus.Disabled;
                repo.ModifyUser(user);
            }

            Assert.Equal(Resources.FailedToLoginAccountDisabled, TryLogin("disabled", "pass12").ErrorMesage);
            // A disabled account is refused before any failed-login row is written.
            Assert.Equal(0, _db.Count("SELECT COUNT(*) FROM [RecentFailedLogin] WHERE [UserId] = @userId", user.Id));
            // Whitespace in the user name and an empty password are each refused with their own
            // message.
            Assert.Equal(Resources.UserNameCannotContainWhiteSpace, TryLogin("dis abled", "pass12").ErrorMesage);
            Assert.Equal(Resources.PasswordCannotBeNullOrOnlyWhiteSpace, TryLogin("disabled", "").ErrorMesage);
        }
    }
}
