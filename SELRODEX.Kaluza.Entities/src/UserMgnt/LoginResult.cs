/*
 * Outcome of a sign-in; Successful is 0, the others name the failure.
 */
namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    public enum LoginResult
    {
        Successful = 0,
        InvalidUsernameOrPassword,
        UserIsDisabled,
        UserIsLocked,
        PasswordExpired,
    }
}
