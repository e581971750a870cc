/*
 * Checks how the plot error container handles a failed engine call. An InvalidOperationException
 * that wraps a KaluzaException is stored as that inner error and reported to the host once. One
 * with no such inner error is rethrown inside a TargetInvocationException and nothing is stored.
 * Clearing notifies the host only while errors are held. Parallel test runs are turned off for the
 * whole assembly, so its tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELRODEX.Kaluza.Plot.Tests
{
    /// <summary>
    /// A compute engine error of a plot is kept for the sheet to list and reported to the plot
    /// once; clearing reports the reset only when there was an error to clear.
    /// </summary>
    public class PlotErrorContainerTests
    {
        /// <summary>
        /// Counts the notifications the container sends; its own HasErrors and Errors never change,
        /// so only the two counters carry results.
        /// </summary>
        private sealed class Host : IPlotErrorHost
        {
            public int ErrorCount;
            public int ResetCount;

            public bool HasErrors { get { return false; } }

            public IEnumerable<KaluzaException> Errors { get { return PlotErrorContainer.Empty; } }

            public void OnPlotError() { ErrorCount++; }

            public void OnResetPlotError() { ResetCount++; }
        }

        [Fact]
        public void EngineErrorIsKeptReportedAndCleared()
        {
            var host = new Host();
            var container = new PlotErrorContainer();
            var error = new KaluzaException("gate not found");

            // Clearing a container that holds nothing must not raise a reset, which the ResetCount
            // of zero below checks.
            container.Clear(host);
            container.Add(host, new InvalidOperationException("engine", error));

            Assert.True(container.HasErrors);
            Assert.Same(error, container.Errors.Single());
            Assert.Equal(1, host.ErrorCount);
            Assert.Equal(0, host.ResetCount);

            container.Clear(host);
            container.Clear(host);

            Assert.False(container.HasErrors);
            Assert.Equal(1, host.ResetCount);
        }

        [Fact]
        public void ErrorThatIsNoKaluzaErrorIsNotSwallowed()
        {
            var host = new Host();
            var container = new PlotErrorContainer();

            var thrown = Assert.Throws<TargetInvocationException>(() => container.Add(host, new InvalidOperationException("bug")));

            Assert.IsType<InvalidOperationException>(thrown.InnerException);
            Assert.False(container.HasErrors);
            Assert.Equal(0, host.ErrorCount);
        }
    }
}
