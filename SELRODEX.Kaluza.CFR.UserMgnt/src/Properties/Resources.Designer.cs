namespace SELRODEX.Kaluza.CFR.UserMgnt.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The user management texts and the default user picture, read from Resources.resx for the
    /// current UI culture.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SELRODEX.Kaluza.CFR.UserMgnt.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static Bitmap UserDefaultPhoto
        {
            get { return (Bitmap)ResourceManager.GetObject("UserDefaultPhoto", Culture); }
        }

        public static string ChangePasswordConfirmPasswordTitle
        {
            get { return ResourceManager.GetString("ChangePasswordConfirmPasswordTitle", Culture); }
        }

        public static string ChangePasswordDescription
        {
            get { return ResourceManager.GetString("ChangePasswordDescription", Culture); }
        }

        public static string ChangePasswordInputPasswordFirst
        {
            get { return ResourceManager.GetString("ChangePasswordInputPasswordFirst", Culture); }
        }

        public static string ChangePasswordInvalidOriginalPassword
        {
            get { return ResourceManager.GetString("ChangePasswordInvalidOriginalPassword", Culture); }
        }

        public static string ChangePasswordNewPasswordNotSame
        {
            get { return ResourceManager.GetString("ChangePasswordNewPasswordNotSame", Culture); }
        }

        public static string ChangePasswordNewPasswordTitle
        {
            get { return ResourceManager.GetString("ChangePasswordNewPasswordTitle", Culture); }
        }

        public static string ChangePasswordOldPasswordTitle
        {
            get { return ResourceManager.GetString("ChangePasswordOldPasswordTitle", Culture); }
        }

        public static string ChangePasswordPasswordCannotBeEmpty
        {
            get { return ResourceManager.GetString("ChangePasswordPasswordCannotBeEmpty", Culture); }
        }

        public static string Confirm_Dialog_Title
        {
            get { return ResourceManager.GetString("Confirm_Dialog_Title", Culture); }
        }

        public static string DaysNotifyNotMoreThanExpire
        {
            get { return ResourceManager.GetString("DaysNotifyNotMoreThanExpire", Culture); }
        }

        public static string ExceptionArgumentNegative
        {
            get { return ResourceManager.GetString("ExceptionArgumentNegative", Culture); }
        }

        public static string ExceptionArgumentNotPositive
        {
            get { return ResourceManager.GetString("ExceptionArgumentNotPositive", Culture); }
        }

        public static string FailedToLoginAccountDisabled
        {
            get { return ResourceManager.GetString("FailedToLoginAccountDisabled", Culture); }
        }

        public static string FailedToLoginAccountLocked
        {
            get { return ResourceManager.GetString("FailedToLoginAccountLocked", Culture); }
        }

        public static string FailedToLoginInvalidUserNameOrPassword
        {
            get { return ResourceManager.GetString("FailedToLoginInvalidUserNameOrPassword", Culture); }
        }

        public static string ForgotPasswordInvalidUserName
        {
            get { return ResourceManager.GetString("ForgotPasswordInvalidUserName", Culture); }
        }

        public static string ForgotPasswordOtherUser
        {
            get { return ResourceManager.GetString("ForgotPasswordOtherUser", Culture); }
        }

        public static string InvalidAvatarImage
        {
            get { return ResourceManager.GetString("InvalidAvatarImage", Culture); }
        }

        public static string Msg_Prompt_PasswordWillExpireToday
        {
            get { return ResourceManager.GetString("Msg_Prompt_PasswordWillExpireToday", Culture); }
        }

        public static string PasswordCannontBeShorterThanSix
        {
            get { return ResourceManager.GetString("PasswordCannontBeShorterThanSix", Culture); }
        }

        public static string PasswordCannotBeNullOrOnlyWhiteSpace
        {
            get { return ResourceManager.GetString("PasswordCannotBeNullOrOnlyWhiteSpace", Culture); }
        }

        public static string PasswordContainsAtLeastTwoKindCharactors
        {
            get { return ResourceManager.GetString("PasswordContainsAtLeastTwoKindCharactors", Culture); }
        }

        public static string PasswordUsedBefore
        {
            get { return ResourceManager.GetString("PasswordUsedBefore", Culture); }
        }

        public static string ResetAdminPasswordIncorrectCode
        {
            get { return ResourceManager.GetString("ResetAdminPasswordIncorrectCode", Culture); }
        }

        public static string ResetAdminPasswordSuccess
        {
            get { return ResourceManager.GetString("ResetAdminPasswordSuccess", Culture); }
        }

        public static string ResetPasswordFailed
        {
            get { return ResourceManager.GetString("ResetPasswordFailed", Culture); }
        }

        public static string ResetPasswordSuccessfully
        {
            get { return ResourceManager.GetString("ResetPasswordSuccessfully", Culture); }
        }

        public static string ResponseCodeCannotBeEmpty
        {
            get { return ResourceManager.GetString("ResponseCodeCannotBeEmpty", Culture); }
        }

        public static string UnlockUserSuccessfully
        {
            get { return ResourceManager.GetString("UnlockUserSuccessfully", Culture); }
        }

        public static string UserCannotBeDeletedBuiltin
        {
            get { return ResourceManager.GetString("UserCannotBeDeletedBuiltin", Culture); }
        }

        public static string UserCannotBeDeletedCurrentUser
        {
            get { return ResourceManager.GetString("UserCannotBeDeletedCurrentUser", Culture); }
        }

        public static string UserCannotBeDeletedHasSignedIn
        {
            get { return ResourceManager.GetString("UserCannotBeDeletedHasSignedIn", Culture); }
        }

        public static string UserFullNameCannotBeNullOrOnlyWhiteSpace
        {
            get { return ResourceManager.GetString("UserFullNameCannotBeNullOrOnlyWhiteSpace", Culture); }
        }

        public static string UserNameCannotBeNull
        {
            get { return ResourceManager.GetString("UserNameCannotBeNull", Culture); }
        }

        public static string UserNameCannotBeNullOrOnlyWhiteSpace
        {
            get { return ResourceManager.GetString("UserNameCannotBeNullOrOnlyWhiteSpace", Culture); }
        }

        public static string UserNameCannotContainWhiteSpace
        {
            get { return ResourceManager.GetString("UserNameCannotContainWhiteSpace", Culture); }
        }

        public static string UserNameIsInUser
        {
            get { return ResourceManager.GetString("UserNameIsInUser", Culture); }
        }

        public static string ValueShouldBeBetweenValue1AndValue2
        {
            get { return ResourceManager.GetString("ValueShouldBeBetweenValue1AndValue2", Culture); }
        }

        public static string ValueShouldBeGreaterThanZero
        {
            get { return ResourceManager.GetString("ValueShouldBeGreaterThanZero", Culture); }
        }

        public static string WhetherDeleteCurrentUser
        {
            get { return ResourceManager.GetString("WhetherDeleteCurrentUser", Culture); }
        }

        public static string WhetherResetCurrentUsersPassword
        {
            get { return ResourceManager.GetString("WhetherResetCurrentUsersPassword", Culture); }
        }
    }
}
