/*
 * Exposes the signed-in user's full name and avatar for binding. It reads
 * UserSession.CurrentLoginUser on every get and raises change notifications for both properties
 * whenever UserSession reports a login user update.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Encryption;
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.CFR.UserMgnt.Views;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database.Internal.DbContexts;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
    public class CurrentLoginUserViewModel : ObservableObject
    {
        public CurrentLoginUserViewModel()
        {
            UserSession.LoginUserUpdated += UserSession_LoginUserUpdated;
        }

        void UserSession_LoginUserUpdated(object sender, User e)
        {
            RaisePropertyChanged("LoginUserFullName");
            RaisePropertyChanged("LoginUserAvatar");
        }

        private UserViewModel LoginUser
        {
            get
            {
                var user = UserSession.CurrentLoginUser;
                if (user != null)
                {
                    // A new UserViewModel wraps the user on each read, so nothing is cached
                    // between the two public properties.
                    return new UserViewModel(user);
                }
                return null;
            }
        }

        public string LoginUserFullName
        {
            get
            {
                var user = LoginUser;
                return user == null ? null : user.FullName;
            }
        }

        public byte[] LoginUserAvatar
        {
            get
            {
                var user = LoginUser;
                // When nobody is signed in, the default avatar is converted to BMP bytes on each
                // read, so that case never yields null.
                return user == null ? ByteArrayImageConverter.ToByteArray(UserViewModel.DefaultAvatar) : user.Avatar;
            }
        }
    }
}
