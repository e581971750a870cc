/*
 * Checks that the user editor, opened on a user from the user manager's list, selects the matching
 * instance from its own role list and saves a changed role.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    [Collection("database")]
    public class UserRoleEditTests
    {
        /// <summary>
        /// The user comes from the user manager's list, whose roles are other instances than the
        /// ones the editor's role combo lists.
        /// </summary>
        [Fact]
        public void EditedUserOpensWithItsListedRoleAndSavesAnotherOne()
        {
            TempDatabase.AddUser("roleholder", "pass12");
            var listed = new UserManagerViewModel(null).UsersList.Single(u => u.Username == "roleholder");
            var editor = new UserEditorViewModel(null, listed);

            // The selected role must be one of the combo's own instances, not the list's copy, and
            // an untouched editor reports no edit.
            Assert.Contains(editor.SelectedRole, editor.Roles);
            Assert.Equal("Operator", editor.SelectedRole.Name);
            Assert.False(editor.IsEditing());

            editor.SelectedRole = editor.Roles.First(role => role.Name != "Operator");
            Assert.True(editor.IsEditing());
            // Submit is expected to throw, yet the repository read below must already show the new
            // role as the user's only role.
            Assert.Throws<NullReferenceException>(() => editor.Submit());

            using (var repo = TempDatabase.Users())
            {
                Assert.Equal(editor.SelectedRole.Id, repo.GetUserByUsername("roleholder").Roles.Single().Id);
            }
        }
    }
}
