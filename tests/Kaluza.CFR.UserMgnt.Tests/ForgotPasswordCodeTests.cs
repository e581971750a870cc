using System;
using SELRODEX.Kaluza.CFR.UserMgnt.Encryption;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    public class ForgotPasswordCodeTests
    {
        /// <summary>
        /// The reset window's response box takes ten characters at most, and reformats what is
        /// typed into it with hyphens.
        /// </summary>
        [Fact]
        public void ResponseCodeFitsTheResponseBoxAndAnswersOnlyItsRequest()
        {
            var reset = new ForgotPasswordViewModel(null, "admin");
            string response = KeyCodeEncoder.Encode(reset.GetGuid(), reset.NewRequestCode);

            Assert.InRange(response.Length, 1, 10);
            Assert.Equal(response, KeyCodeEncoder.AddHyphens(KeyCodeEncoder.RemoveHyphens(response)).Substring(0, KeyCodeEncoder.MaxKeyLength));
            Assert.Equal(response, KeyCodeEncoder.Encode(reset.GetGuid(), reset.NewRequestCode.ToLowerInvariant()));
            Assert.Equal(string.Empty, KeyCodeEncoder.Encode(reset.GetGuid(), KeyCodeEncoder.GetNewCode(Guid.NewGuid())));
        }
    }
}
