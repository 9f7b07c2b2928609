/*
 * Runs the fire-spreading example and expects Fire1 to step to FirstExit at time 0.25.
 */
using System.IO;
using Xunit;

namespace TeltaLix.Tests
{
    public class StepTests
    {
        [Fact]
        public void FireSpreadingLeavesThroughItsOnlyExit()
        {
            var log = new StringWriter();
            HostRuns.Load("firespreading.json", log).Run();

            Assert.Contains("0.2500 step FireSpreading Fire1 -> FirstExit", log.ToString());
        }
    }
}
