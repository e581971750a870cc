/*
 * Backs the dialog that creates a user or edits one; which constructor runs decides this, and
 * IsNewUser records it. Editable setters mark HasAnyModification and clear ErrorMesage.
 * IDataErrorInfo checks through Validator only start once something has changed, and SubmitCommand
 * is enabled only while there is a change and no error. Submit checks that the username is free,
 * builds a User with BuildUser, creates or modifies it through the lazily created repository, and
 * closes the owner window. IsEditing reports unsaved input by comparing against the defaults or
 * against the original UserViewModel.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Constants;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels {

    public class UserEditorViewModel : ObservableObject, IDisposable, IDataErrorInfo {
        private string _Username, _FullName, _Password;
        private AccountStatus _AccountStatus;
        private byte[] _Avatar;
        private int _RoleId;
        private string _ErrorMesage;
        private RelayCommand _SubmitCommand;
        private RelayCommand _ChangeAvatarCommand;
        private Role _SelectedRole;
        private string _ErrorImageSource;
        /// <summary>
        /// Guards Dispose so that repeated calls release the repository only once.
        /// </summary>
        private bool _IsDisposed;
        private IUserRepository _UserRepo;
        internal ICFRViewInteractions ViewInteraction {
            get;
            set;
        }

        /// <summary>
        /// Set by the UserName, FullName, Password, Avatar, SelectedRole and Status setters, and
        /// never cleared in this class. It gates both validation and CanSubmit.
        /// </summary>
        internal bool HasAnyModification {
            get;
            set;
        }

        /// <summary>
        /// Writes backing fields directly so HasAnyModification stays false, starting from the
        /// default password, Enabled status and default avatar. When IsNotUnitTest is true, the
        /// last role listed by the repository becomes the selection, and its id is kept for
        /// HasFillInForNewUser. When it is false, the repository is not queried here.
        /// </summary>
        public UserEditorViewModel(ICFRViewInteractions viewInteraction, bool IsNotUnitTest = true) {
            _Password = UserConstants.DefaultPassword;
            _AccountStatus = AccountStatus.Enabled; // default is Enabled
            IsBuiltIn = false;
            _Avatar = ByteArrayImageConverter.ToByteArray(UserViewModel.DefaultAvatar);
            IsNewUser = true;
            RoleId = 1;
            ViewInteraction = viewInteraction;
            IsOperateFinish = false;
            if (IsNotUnitTest) {
                _SelectedRole = Roles.Last();
                DefaultSelectedRoleId = SelectedRole.Id;
            }
       
        }

        /// <summary>
        /// Copies the existing user's values into backing fields without marking a modification. It
        /// keeps the UserViewModel as the baseline that IsUserModified and the rename check in
        /// Submit compare against.
        /// </summary>
        public UserEditorViewModel(ICFRViewInteractions viewInteraction, UserViewModel user, bool IsNotUnitTest = true) {
            _Username = user.Username;
            _FullName = user.FullName;
            _AccountStatus = user.Status;
            _SelectedRole = user.Role;
            IsBuiltIn = false;
            IsNewUser = false;
            _Avatar = user.Avatar;
            Id = user.Id;
            ViewInteraction = viewInteraction;
            UserToBeModified = user;
            IsOperateFinish = false;
            if (IsNotUnitTest) {
                // RoleId is 0 when the user's role name matches the first listed role, and 1
                // otherwise.
                RoleId = user.Role.Name.EqualOrdinal(Roles.First().Name, true) ? 0 : 1;
                // The role combo lists this repository's roles, so the user's role is taken from
                // among them.
                _SelectedRole = Roles.First(role => role.Id.EqualOrdinal(user.Role.Id, true));
            }
        }

        public void Dispose() {
            if (_IsDisposed) {
                return;
            }
            if (UserRepo != null) {
                UserRepo.Dispose();
            }
            _IsDisposed = true;
        }
        /// <summary>
        /// Id of the role preselected for a new user; it is null when the new-user constructor ran
        /// with IsNotUnitTest false.
        /// </summary>
        private string DefaultSelectedRoleId { get; set; }
        private UserViewModel UserToBeModified { get; set; }
        /// <summary>
        /// Id of the edited user. BuildUser reuses it instead of generating a new one.
        /// </summary>
        private string Id { get; set; }
        internal IUserRepository UserRepo {
            get {
                if (_UserRepo == null) {
                    _UserRepo = RepositoryFactory.CreateUserRepository();
                }
                return _UserRepo;
            }
            set {
                _UserRepo = value;
            }
        }
        /// <summary>
        /// Each editable setter works the same way. When the value differs, it marks
        /// HasAnyModification, clears the message left by the last submit attempt, stores the value
        /// and notifies the view.
        /// </summary>
        public string UserName {
            get {
                return _Username;
            }
            set {
                if (!_Username.EqualOrdinal(value, true)) {
                    HasAnyModification = true;
                    ErrorMesage = string.Empty;
                    _Username = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }
        public string FullName {
            get {
                return _FullName;
            }
            set {
                if (!_FullName.EqualOrdinal(value, true)) {
                    HasAnyModification = true;
                    ErrorMesage = string.Empty;
                    _FullName = value;
                    RaisePropertyChanged("FullName");
                }
            }
        }
        public string Password {
            get {
                return _Password;
            }
            set {
                if (!_Password.EqualOrdinal(value, false)) {
                    HasAnyModification = true;
                    ErrorMesage = string.Empty;
                    _Password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }
        /// <summary>
        /// Compared by reference, so assigning a new array with identical bytes still marks a
        /// modification; IsEditing compares the content instead.
        /// </summary>
        public byte[] Avatar {
            get {
                return _Avatar;
            }
            set {
                if (!ReferenceEquals(_Avatar, value)) {
                    HasAnyModification = true;
                    ErrorMesage = string.Empty;
                    _Avatar = value;
                    RaisePropertyChanged("Avatar");
                }
            }
        }

        private bool IsBuiltIn {
            get; set;
        }
        public bool IsNewUser {
            get; set;
        }
        public bool IsOperateFinish {
            get; set;
        }
        /// <summary>
        /// Calls GetAllRoles and builds a new list on every read, so each access returns fresh Role
        /// instances.
        /// </summary>
        public List<Role> Roles {
            get {
                var userRoles = UserRepo.GetAllRoles();
                return userRoles.ToList();
            }
        }
        public Role SelectedRole {
            get {
                return _SelectedRole;
            }
            set {
                // Reference comparison, so picking an equivalent role from a fresh Roles list
                // still marks a modification.
                if (!ReferenceEquals(_SelectedRole, value)) {
                    HasAnyModification = true;
                    ErrorMesage = string.Empty;
                    _SelectedRole = value;
                    RaisePropertyChanged("SelectedRole");
                }
            }
        }
        /// <summary>
        /// Unlike the editable setters, changing RoleId neither marks HasAnyModification nor clears
        /// the error.
        /// </summary>
        public int RoleId {
            get {
                return _RoleId;
            }
            set {
                if (_RoleId != value) {
                    _RoleId = value;
                    RaisePropertyChanged("RoleId");
                }
            }
        }
        public AccountStatus Status {
            get {
                return _AccountStatus;
            }
            set {
                if (_AccountStatus != value) {
                    HasAnyModification = true;
                    ErrorMesage = string.Empty;
                    _AccountStatus = value;
                    RaisePropertyChanged("Status");
                }
            }
        }
        /// <summary>
        /// Property used for UI binding
        /// </summary>
        public bool IsEnabled {
            // Locked also reads as false here. Setting the property replaces the status with
            // Enabled or Disabled through Status, which marks the modification.
            get {
                if (Status == AccountStatus.Enabled) {
                    return true;
                }
                return false;
            }
            set {
                if (value) {
                    Status = AccountStatus.Enabled;
                }
                else {
                    Status = AccountStatus.Disabled;
                }
                RaisePropertyChanged("IsEnabled");
            }
        }
        public bool CanChangeRole {
            get {
                // IsNewUser is tested first, so UserToBeModified, which is null for a new user, is
                // not read. For an edit, the signed-in user cannot change the role or status of
                // their own account.
                return IsNewUser || !UserSession.CurrentLoginUser.Id.EqualOrdinal(UserToBeModified.Id, true);
            }
        }
        public bool CanChangeStatus {
            get {
                return IsNewUser || !UserSession.CurrentLoginUser.Id.EqualOrdinal(UserToBeModified.Id, true);
            }
        }
        public string ErrorMesage {
            get { return _ErrorMesage; }
            set {
                if (!_ErrorMesage.EqualOrdinal(value, true)) {
                    _ErrorMesage = value;
                    RaisePropertyChanged("ErrorMesage");
                    RaisePropertyChanged("HasError");
                }
            }
        }
        public string ErrorImageSource {
            get { return _ErrorImageSource; }
            set {
                if (!_ErrorImageSource.EqualOrdinal(value, true)) {
                    _ErrorImageSource = value;
                    RaisePropertyChanged("ErrorImageSource");
                }
            }
        }
        /// <summary>
        /// Reading this property sets ErrorImageSource to match, in the same way as in the
        /// change-password dialog.
        /// </summary>
        public bool HasError {
            get {
                bool hasError = !String.IsNullOrWhiteSpace(ErrorMesage);
                if (hasError) {
                    ErrorImageSource = "/Kaluza.UI;component/Common/Images/32x32/error.png";
                }
                else {
                    ErrorImageSource = null;
                }
                return hasError;
            }
        }
        public RelayCommand SubmitCommand {
            get {
                // CanSubmit is the enable condition, so the button stays disabled until something
                // changes and no field reports an error.
                return _SubmitCommand ?? (_SubmitCommand = new RelayCommand(Submit, CanSubmit));
            }
        }
        public RelayCommand ChangeAvatarCommand {
            get {
                return _ChangeAvatarCommand ?? (_ChangeAvatarCommand = new RelayCommand(ChangeAvatar));
            }
        }
        /// <summary>
        /// Once Submit has saved, IsOperateFinish makes both checks return false, so a closing
        /// window is not treated as holding unsaved input.
        /// </summary>
        public bool IsEditing() {
            if (IsNewUser) {
                return HasFillInForNewUser();
            }
            return IsUserModified();
        }

        private bool HasFillInForNewUser() {
            if (IsOperateFinish) {
                return false;
            }
            // A new user counts as filled in when a name is typed, the role differs from the
            // default, or the status is Disabled or Locked.
            if (
                !string.IsNullOrWhiteSpace(UserName) ||
                !string.IsNullOrWhiteSpace(FullName) ||
                !SelectedRole.Id.EqualOrdinal(DefaultSelectedRoleId, true) ||
                Status == AccountStatus.Disabled ||
                Status == AccountStatus.Locked
                ) {
                return true;
            }
            var defaultAvatar = ByteArrayImageConverter.ToByteArray(UserViewModel.DefaultAvatar);
            // Compared byte by byte, because Avatar came from a separate conversion of the same
            // default image.
            return !Avatar.SequenceEqual(defaultAvatar);
        }

        private bool IsUserModified() {
            if (IsOperateFinish) {
                return false;
            }
            string trimmedFullName = null;
            if (FullName != null) {
                trimmedFullName = FullName.Trim();
            }

            // Full name is trimmed before comparing, matching what BuildUser saves, so padding
            // alone is not counted as a change. Role is compared by id, as the listed roles are
            // other instances than the user's.
            if (!UserToBeModified.Username.EqualOrdinal(UserName, true) ||
                !UserToBeModified.FullName.EqualOrdinal(trimmedFullName, true) ||
                !UserToBeModified.Role.Id.EqualOrdinal(SelectedRole.Id, true) ||
                UserToBeModified.Status != Status) {
                return true;
            }
            return !UserToBeModified.Avatar.SequenceEqual(Avatar);
        }
        private bool CanSubmit() {
            // Error is empty while HasAnyModification is false, so this requires a change and
            // valid UserName and FullName values.
            return HasAnyModification && string.IsNullOrEmpty(Error);
        }

        internal void Submit() {
            // Username uniqueness is checked for a new user or when an edit renames the user;
            // keeping the same name skips the lookup, so the user is not matched against their own
            // record. An edit with no real difference writes nothing, but the window still closes.
            if (!String.IsNullOrEmpty(Error)) {
                return;
            }
            if (IsNewUser && UserRepo.IsUsernameOccupied(UserName)) {
                ErrorMesage = Resources.UserNameIsInUser;
                return;
            }
            if (!IsNewUser && !UserToBeModified.Username.EqualOrdinal(UserName, true) && UserRepo.IsUsernameOccupied(UserName)) {
                ErrorMesage = Resources.UserNameIsInUser;
                return;
            }
            var user = BuildUser();
            if (IsNewUser) {
                UserRepo.CreateUser(user, Password);
                IsOperateFinish = true;
            }
            else if (IsUserModified()) {
                UserRepo.ModifyUser(user);
                IsOperateFinish = true;

            }
            ViewInteraction.CloseOwnerWindow();
        }

        /// <summary>
        /// Leaves Avatar unchanged when AvatarUtils returns null; otherwise the Avatar setter marks
        /// the modification.
        /// </summary>
        private void ChangeAvatar() {
            var avatar = AvatarUtils.ChangeAvatar(ViewInteraction);
            if (avatar != null) {
                Avatar = avatar;
            }
        }

        /// <summary>
        /// The full name is trimmed and stays null when none was entered, and a null Avatar falls
        /// back to the default image bytes. A new user gets a fresh GUID written as 32 uppercase
        /// hex digits with no hyphens, while an edit keeps the existing Id.
        /// </summary>
        private User BuildUser() {
            var user = new User {
                Username = UserName, FullName=null,//fullname if not entered set to null
                Status = Status
            };
            user.Roles.Add(SelectedRole);
            if (FullName != null) {
                user.FullName = FullName.Trim();

            }
            if (IsNewUser) {
                user.Id = Guid.NewGuid().ToString("N").ToUpper(CultureInfo.InvariantCulture);
            }
            else {
                user.Id = Id;
            }
            if (Avatar != null) {
                user.Avatar = Avatar;
            }
            else {
                user.Avatar = ByteArrayImageConverter.ToByteArray(UserViewModel.DefaultAvatar);
            }
            return user;
        }

        /// <summary>
        /// Returns the first failing field, UserName before FullName, or an empty string when both
        /// pass.
        /// </summary>
        public string Error {
            get {
                string error = this["UserName"];
                if (!string.IsNullOrEmpty(error))
                    return error;
                error = this["FullName"];
                if (!string.IsNullOrEmpty(error))
                    return error;
                return string.Empty;
            }
        }
        /// <summary>
        /// Validation is held back until HasAnyModification is set, so a newly opened dialog shows
        /// no errors. Any other column name yields an empty string.
        /// </summary>
        public string this[string columnName] {
            get {

                if (HasAnyModification)
                {
                    switch (columnName)
                    {
                        case "UserName":
                            return Validator.ValidateUserName(UserName);
                        case "FullName":
                            return Validator.ValidateFullName(FullName);
                        default:
                            break;
                    }
                }

                return string.Empty;

            }

        }

        /// <summary>
        /// Runs the same avatar picker as ChangeAvatarCommand.
        /// </summary>
        public void ChangePhoto()
        {
            ChangeAvatar();
        }
    }
}
