using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    /// <summary>
    /// The login window shows its forgot-password button once the dialog counts a failed sign-in.
    /// </summary>
    [Collection("database")]
    public class LoginAttemptCounterTests
    {
        [Fact]
        public void AFailedSignInIsCounted()
        {
            TempDatabase.AddUser("forgetful", "pass12");
            var login = new LoginViewModel(null, false) { UserName = "forgetful" };
            login.Login();
            Assert.Equal(0, login.LoginAttemptCounter);

            login.Password = "pass13";
            login.Login();
            Assert.Equal(1, login.LoginAttemptCounter);
        }
    }
}
