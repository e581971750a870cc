/*
 * Holds the signed-in user's details for display and keeps them in step with UserSession. The
 * constructor subscribes to LoginUserUpdated, whose handler replaces both the entity and its
 * UserViewModel, and Dispose unsubscribes and releases the repository. Each permission flag asks
 * the repository, on every read, whether User.Id holds a given permission id. ChangeAvatar saves a
 * picked avatar and passes the reloaded user to the session.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;
using System;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels {
    public class UserInfoViewModel : ObservableObject, IDisposable {
        private UserViewModel _UserViewModel;
        private User UserEntity { get; set; }
        private IUserRepository UserRepository {
            get;
            set;
        }
        private bool IsDisposed { get; set; }
        public UserViewModel User {
            get { return _UserViewModel; }
            set {
                _UserViewModel = value;
                this.RaisePropertyChanged("User");
            }
        }

        public bool HasUserManagementPermission {
            get {
                return UserRepository.HasPermission(User.Id, "A3596C60F4B946189D4F7C0C6C6E7508");
            }
        }

        public bool HasAccountPolicyPermission {
            get {
                return UserRepository.HasPermission(User.Id, "A3596C60F4B946189D4F7C0C6C6E7509");
            }
        }

        public bool HasViewAuditReportPermission {
            get {
                return UserRepository.HasPermission(User.Id, "A3596C60F4B946189D4F7C0C6C6E7510");
            }
        }

        public bool HasAuditLogArchivePermission {
            get {
                return UserRepository.HasPermission(User.Id, "A3596C60F4B946189D4F7C0C6C6E7511");
            }
        }

        /// <summary>
        /// The repository is created here rather than lazily, so the permission getters can use it
        /// at once.
        /// </summary>
        public UserInfoViewModel(User userEntity) {
            UserEntity = userEntity;
            User = new UserViewModel(userEntity);
            UserRepository = RepositoryFactory.CreateUserRepository();
            UserSession.LoginUserUpdated += UserSession_LoginUserUpdated;
        }

        private void UserSession_LoginUserUpdated(object sender, User updatedUser) {
            UserEntity = updatedUser;
            User = new UserViewModel(updatedUser);
        }

        /// <summary>
        /// A null result from the picker changes nothing. Otherwise, both the bound UserViewModel
        /// and the entity get the new bytes before ModifyUser, and then the user is reloaded by id
        /// and passed to UserSession.UpdateLoginUserInfo.
        /// </summary>
        public void ChangeAvatar(ICFRViewInteractions viewInteraction) {
            var avatar = AvatarUtils.ChangeAvatar(viewInteraction);
            if (avatar != null) {
                User.Avatar = avatar;
                UserEntity.Avatar = avatar;
                UserRepository.ModifyUser(UserEntity);
                var user = UserRepository.GetUserById(User.Id);
                UserSession.UpdateLoginUserInfo(user);
            }
        }

        public void Dispose() {
            if (IsDisposed) {
                return;
            }
            // The session event holds a reference to this handler, so it is removed before the
            // repository is released. The IsDisposed flag makes later calls do nothing.
            UserSession.LoginUserUpdated -= UserSession_LoginUserUpdated;
            if (UserRepository != null) {
                UserRepository.Dispose();
            }
            IsDisposed = true;
        }
    }
}
