using System.Resources;
using Xunit;

namespace SELRODEX.Kaluza.Plot.Tests
{
    /// <summary>
    /// A new information table loads its grid styles from Kaluza.Plot's WPF resources, under the
    /// component path InformationExPlot gives, lower-cased and compiled as WPF looks it up.
    /// </summary>
    public class InfoExDataGridTemplateTests
    {
        [Fact]
        public void InfoTableGridStylesAreInKaluzaPlotsResources()
        {
            using (var resources = new ResourceReader(typeof(PlotAxis).Assembly.GetManifestResourceStream("Kaluza.Plot.g.resources")))
            {
                string type;
                byte[] dictionary;
                resources.GetResourceData("Layers/InformationExPlot/InfoExDataGridTemplate.baml".ToLowerInvariant(), out type, out dictionary);
                Assert.NotEmpty(dictionary);
            }
        }
    }
}
