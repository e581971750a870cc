namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    using System;

    /// <summary>
    /// The user signed in to this process, or null.
    /// </summary>
    public static class UserSession
    {
        public static event EventHandler<User> LoginUserUpdated;

        public static User CurrentLoginUser { get; set; }

        /// <summary>
        /// Takes the newly read copy of the signed-in user and tells the listeners.
        /// </summary>
        public static void UpdateLoginUserInfo(User user)
        {
            CurrentLoginUser = user;
            LoginUserUpdated?.Invoke(null, user);
        }
    }
}
