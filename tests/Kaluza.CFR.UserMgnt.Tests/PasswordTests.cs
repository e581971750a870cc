/*
 * Checks the change-password view model against the shared fixture database. A valid change must
 * store the new password and drop the old one. Each input that breaks a rule must show the
 * matching resource message and leave the stored password as it was, read back through a fresh
 * repository.
 */
using System;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    [Collection("database")]
    public class PasswordTests
    {
        [Fact]
        public void ChangedPasswordReplacesTheOldOne()
        {
            var user = TempDatabase.AddUser("changer", "pass12");
            var change = new ChangePasswordViewModel(null, user) { Password = "pass12", NewPassword = "word34", ConfirmNewPassword = "word34" };

            // The test expects Submit to throw NullReferenceException. The checks after it require
            // that the password was already stored and the result set to Success before the throw.
            Assert.Throws<NullReferenceException>(() => change.Submit());

            Assert.Equal(string.Empty, change.ErrorMsg);
            Assert.Equal(LoginViewResult.Success, change.ChangeInitialPasswordResult);
            using (var repo = TempDatabase.Users())
            {
                Assert.True(repo.IsPasswordCorrect(user.Id, "word34"));
                Assert.False(repo.IsPasswordCorrect(user.Id, "pass12"));
            }
        }

        [Theory]
        [InlineData("wrong1", "word34", "word34", nameof(Resources.ChangePasswordInvalidOriginalPassword))]
        [InlineData("pass12", "", "", nameof(Resources.ChangePasswordPasswordCannotBeEmpty))]
        [InlineData("pass12", "abc12", "abc12", nameof(Resources.PasswordCannontBeShorterThanSix))]
        [InlineData("pass12", "abcdef", "abcdef", nameof(Resources.PasswordContainsAtLeastTwoKindCharactors))]
        [InlineData("pass12", "123456", "123456", nameof(Resources.PasswordContainsAtLeastTwoKindCharactors))]
        [InlineData("pass12", "old456", "old456", nameof(Resources.PasswordUsedBefore))]
        [InlineData("pass12", "word34", "word43", nameof(Resources.ChangePasswordNewPasswordNotSame))]
        public void PasswordAgainstTheRulesIsRefusedAndKept(string current, string newPassword, string confirmation, string message)
        {
            // Every row runs against the one fixture database, so each row gets a unique user
            // name. The user starts on old456 and is then moved to pass12, so the old456 row can
            // meet PasswordUsedBefore.
            var user = TempDatabase.AddUser("rules" + Guid.NewGuid().ToString("N"), "old456");
            using (var repo = TempDatabase.Users())
            {
                repo.ChangePassword(user.Id, "pass12");
            }

            var change = new ChangePasswordViewModel(null, user) { Password = current, NewPassword = newPassword, ConfirmNewPassword = confirmation };
            change.Submit();

            // message holds a resource name that is looked up here, because attribute arguments
            // must be constants and the Resources properties are not.
            Assert.Equal(Resources.ResourceManager.GetString(message), change.ErrorMsg);
            using (var repo = TempDatabase.Users())
            {
                Assert.True(repo.IsPasswordCorrect(user.Id, "pass12"));
            }
        }
    }
}
