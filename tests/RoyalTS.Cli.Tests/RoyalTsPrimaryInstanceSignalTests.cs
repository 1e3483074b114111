/*
 * Checks the named event that carries readiness from the child to the front: signalling needs an
 * existing event, and once set, the event stays set.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace RoyalTS.Cli.Tests
{
    public class RoyalTsPrimaryInstanceSignalTests
    {
        [Fact]
        public void TrySignal_ReturnsFalseWithoutAnEvent()
        {
            Assert.False(RoyalTsPrimaryInstanceSignal.TrySignal(" "));
            Assert.False(RoyalTsPrimaryInstanceSignal.TrySignal($"Local\\RoyalTS-Cli-Missing-{Guid.NewGuid():N}"));
        }

        [Fact]
        public void TrySignal_SetsTheEventCreatedForTheChild()
        {
            var startInfo = new ProcessStartInfo();
            // CreateForChild puts the event's name into the start info's environment, where
            // TrySignal then reads it back, as the child would.
            using var signal = RoyalTsPrimaryInstanceSignal.CreateForChild(startInfo);
            Assert.False(signal.IsSet);

            Assert.True(RoyalTsPrimaryInstanceSignal.TrySignal(startInfo.Environment[RoyalTsPrimaryInstanceSignal.EnvironmentVariableName]));

            // Manual reset: reading the state does not clear it.
            Assert.True(signal.IsSet);
            Assert.True(signal.IsSet);
        }
    }
}
