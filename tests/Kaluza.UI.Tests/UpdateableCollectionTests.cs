/*
 * Checks that Update reorders a view to match a source that gained two equal items at the front.
 * Update runs on a task with a five-second limit, so a hang fails the test rather than blocking
 * it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SELRODEX.Kaluza.UI.Common;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// A view's collection brought in line with its source list.
    /// </summary>
    public class UpdateableCollectionTests
    {
        [Fact]
        public void SourceWithARepeatedItemIsMatchedInOrder()
        {
            var source = new List<string> { "B" };
            var view = new UpdateableCollection<string>(source);
            source.InsertRange(0, new[] { "A", "A" });

            Assert.True(Task.Run(() => view.Update()).Wait(5000), "Update did not finish");
            Assert.Equal(new[] { "A", "A", "B" }, view);
        }
    }
}
