using System.Collections.Generic;
using Xunit;

namespace RoyalTS.Cli.Tests
{
    public class RoyalTsChildProcessMonitorTests
    {
        [Fact]
        public void WaitForOutcome_ChecksExitBeforeSignalAndPollsEveryHalfSecond()
        {
            // Exit and signal seen in the same poll: exit wins.
            Assert.Equal(RoyalTsChildOutcome.Exited, RoyalTsChildProcessMonitor.WaitForOutcome(_ => true, () => true));

            // A child that keeps running and signals on the third poll.
            var timeouts = new List<int>();
            var polls = 0;
            var outcome = RoyalTsChildProcessMonitor.WaitForOutcome(
                timeout =>
                {
                    timeouts.Add(timeout);
                    return false;
                },
                () => ++polls == 3);

            Assert.Equal(RoyalTsChildOutcome.PrimaryInstanceReady, outcome);
            Assert.Equal(new[] { 500, 500, 500 }, timeouts);
        }
    }
}
