/*
 * Exercises the user editor and user manager view models on the shared fixture database: creating
 * a user, refusing bad or taken names, saving edits, which manager commands are offered by user
 * kind and status, and the search filter. Results are read back through fresh repositories or a
 * newly built manager.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using SELRODEX.Kaluza.Entities.UserMgnt;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    [Collection("database")]
    public class UserTests
    {
        [Fact]
        public void NewUserIsSavedWithTheDefaultPasswordAndListed()
        {
            // The padded full name must be stored trimmed, as the New Comer check below shows.
            var editor = new UserEditorViewModel(null) { UserName = "newcomer", FullName = "  New Comer " };
            Assert.True(editor.SubmitCommand.CanExecute(null));

            // The checks after the expected NullReferenceException require the user to be stored
            // already, with the default password, Enabled status and Operator as its single role.
            Assert.Throws<NullReferenceException>(() => editor.Submit());

            using (var repo = TempDatabase.Users())
            {
                var user = repo.GetUserByUsername("newcomer");
                Assert.Equal("New Comer", user.FullName);
                Assert.Equal(AccountStatus.Enabled, user.Status);
                Assert.Equal("Operator", user.Roles.Single().Name);
                Assert.True(repo.IsPasswordCorrect(user.Id, UserConstants.DefaultPassword));
            }

            var listed = new UserManagerViewModel(null).UsersList.Single(u => u.Username == "newcomer");
            Assert.Equal("New Comer", listed.FullName);
            Assert.NotNull(listed.CreationTimeInLocal);
        }

        [Fact]
        public void NewUserNeedsAFreeNameWithoutSpaces()
        {
            var editor = new UserEditorViewModel(null);
            Assert.False(editor.SubmitCommand.CanExecute(null));

            editor.UserName = "two words";
            editor.FullName = "Two Words";
            // A user name with a space is flagged in Error and keeps the submit command disabled,
            // even with a full name given.
            Assert.Equal(Resources.UserNameCannotContainWhiteSpace, editor.Error);
            Assert.False(editor.SubmitCommand.CanExecute(null));

            // The upper-cased admin name is still reported as taken, so the name check ignores
            // case. Here Submit returns normally and stores nothing.
            editor.UserName = UserConstants.AdminAccountName.ToUpperInvariant();
            editor.Submit();
            Assert.Equal(Resources.UserNameIsInUser, editor.ErrorMesage);
            using (var repo = TempDatabase.Users())
            {
                Assert.DoesNotContain(repo.GetAllUsers(), u => u.FullName == "Two Words");
            }
        }

        [Fact]
        public void EditedUserIsSaved()
        {
            var user = TempDatabase.AddUser("edited", "pass12");
            // IsEnabled set to false must be saved as Disabled while the password stays pass12.
            var editor = new UserEditorViewModel(null, new UserViewModel(user)) { FullName = "Edited Name", IsEnabled = false };

            Assert.Throws<NullReferenceException>(() => editor.Submit());

            using (var repo = TempDatabase.Users())
            {
                var saved = repo.GetUserById(user.Id);
                Assert.Equal("Edited Name", saved.FullName);
                Assert.Equal(AccountStatus.Disabled, saved.Status);
                Assert.True(repo.IsPasswordCorrect(user.Id, "pass12"));
            }
        }

        [Fact]
        public void ManagerOffersEditAndDeleteForOrdinaryUsersAndUnlockForLockedOnes()
        {
            TempDatabase.AddUser("ordinary", "pass12");
            var manager = new UserManagerViewModel(null);

            // The built-in account can have its password reset but can be neither modified nor
            // deleted.
            manager.SelectedUser = manager.UsersList.Single(u => u.IsBuiltin);
            Assert.False(manager.ModifyUserCommand.CanExecute(null));
            Assert.False(manager.DeleteUserCommand.CanExecute(null));
            Assert.True(manager.ResetPasswordCommand.CanExecute(null));

            manager.SelectedUser = manager.UsersList.Single(u => u.Username == "ordinary");
            Assert.True(manager.DeleteUserCommand.CanExecute(null));
            Assert.False(manager.UnlockCommand.CanExecute(null));
            // Changing Status on the selected item is enough for UnlockCommand to become
            // available.
            manager.SelectedUser.Status = AccountStatus.Locked;
            Assert.True(manager.UnlockCommand.CanExecute(null));
        }

        [Fact]
        public void ManagerSearchNarrowsTheListByUserNameOrFullName()
        {
            TempDatabase.AddUser("searched", "pass12");
            // Search ignores case and matches part of a name: SEARCH finds searched, and no other
            // user in the shared database contains it.
            var manager = new UserManagerViewModel(null) { TextToSearch = "SEARCH" };
            Assert.Equal("searched", manager.UsersList.Single().Username);

            // The built-in administrator's full name is Administrator.
            manager.TextToSearch = "administrator";
            Assert.Equal("admin", manager.UsersList.Single().Username);

            // An empty search brings back the full list, built-in account included.
            manager.TextToSearch = string.Empty;
            Assert.Contains(manager.UsersList, u => u.IsBuiltin);
            Assert.Contains(manager.UsersList, u => u.Username == "searched");
        }
    }
}
