/*
 * Links a parent process and its child through a named manual-reset event. The parent calls
 * CreateForChild before starting the child, which puts a uniquely named event in the Local
 * namespace and records its name in the child's environment. The child side calls
 * SignalFromEnvironment or TrySignal to set the event, and the parent polls IsSet.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;

namespace RoyalTS.Cli
{
    [SupportedOSPlatform("windows")]
    internal sealed class RoyalTsPrimaryInstanceSignal : IDisposable
    {
        internal const string EnvironmentVariableName = "ROYALTS_CLI_PRIMARY_INSTANCE_SIGNAL";
        private readonly EventWaitHandle _event;

        private RoyalTsPrimaryInstanceSignal(EventWaitHandle @event)
        {
            _event = @event;
        }

        internal bool IsSet
        {
            // WaitOne(0) tests the event without blocking. Because the event is manual-reset, it
            // stays set after it is observed.
            get { return _event.WaitOne(0); }
        }

        internal static RoyalTsPrimaryInstanceSignal CreateForChild(ProcessStartInfo startInfo)
        {
            ArgumentNullException.ThrowIfNull(startInfo);

            var eventName = $"Local\\RoyalTS-Cli-Primary-{Guid.NewGuid():N}";
            var eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            startInfo.Environment[EnvironmentVariableName] = eventName;

            return new RoyalTsPrimaryInstanceSignal(eventWaitHandle);
        }

        internal static bool SignalFromEnvironment()
        {
            return TrySignal(Environment.GetEnvironmentVariable(EnvironmentVariableName));
        }

        internal static bool TrySignal(string eventName)
        {
            // An unset or blank variable means there is no event to open.
            if (string.IsNullOrWhiteSpace(eventName))
            {
                return false;
            }

            // If the event no longer exists or access to it is denied, the method returns false
            // instead of throwing.
            try
            {
                using var signal = EventWaitHandle.OpenExisting(eventName);
                return signal.Set();
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _event.Dispose();
        }
    }
}
