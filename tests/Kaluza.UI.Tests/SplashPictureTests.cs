using System.Resources;
using SELRODEX.Kaluza.Plugin.Management;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// The start's splash screen loads its picture from Kaluza.UI's WPF resources, under the name
    /// the analysis start gives, lower-cased as WPF's splash screen looks it up.
    /// </summary>
    public class SplashPictureTests
    {
        [Fact]
        public void SplashPictureIsInTheSplashScreensAssembly()
        {
            using (var resources = new ResourceReader(typeof(PluginManager).Assembly.GetManifestResourceStream("Kaluza.UI.g.resources")))
            {
                string type;
                byte[] picture;
                resources.GetResourceData("Common/images/splash/AnalysisSplashFinal.png".ToLowerInvariant(), out type, out picture);
                Assert.NotEmpty(picture);
            }
        }
    }
}
