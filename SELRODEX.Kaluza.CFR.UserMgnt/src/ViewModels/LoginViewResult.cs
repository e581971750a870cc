/*
 * Names the outcomes a login view can report back to its caller.
 */
namespace SELRODEX.Kaluza.CFR.UserMgnt.ViewModels
{
	public enum LoginViewResult
	{
		Unknown = 0,
		NeedChangePassword = 1,
		PasswordWillExpired = 2,
		PasswordIsExpired = 3,
		Success = 4,
		ExitApp = 5
	}
}
