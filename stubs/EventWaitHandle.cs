// Stand-in for Windows' named events, compiled in only when building off Windows, where .NET does
// not support named synchronization primitives. Declared in RoyalTS.Cli so that it takes the place
// of System.Threading.EventWaitHandle for that namespace's files. The state lives in a file under
// the temp directory so that it is shared across processes: the file exists while the event does,
// and holds a byte once the event is set. Only manual reset is supported.
using System;
using System.IO;
using System.Threading;

namespace RoyalTS.Cli
{
    internal sealed class EventWaitHandle : IDisposable
    {
        private readonly string _path;
        private readonly bool _ownsEvent;

        internal EventWaitHandle(bool initialState, EventResetMode mode, string name)
            : this(PathFor(name), true)
        {
            File.WriteAllBytes(_path, initialState ? new byte[] { 1 } : Array.Empty<byte>());
        }

        private EventWaitHandle(string path, bool ownsEvent)
        {
            _path = path;
            _ownsEvent = ownsEvent;
        }

        internal static EventWaitHandle OpenExisting(string name)
        {
            var path = PathFor(name);
            if (!File.Exists(path))
            {
                throw new WaitHandleCannotBeOpenedException($"No event named {name} exists.");
            }

            return new EventWaitHandle(path, false);
        }

        internal bool Set()
        {
            // Opens without creating, so setting an event whose creator removed it fails instead of
            // bringing it back.
            using var stream = new FileStream(_path, FileMode.Open, FileAccess.Write);
            stream.WriteByte(1);
            return true;
        }

        /// <summary>
        /// Tests the state without blocking: the files only call it with a zero timeout.
        /// </summary>
        internal bool WaitOne(int millisecondsTimeout)
        {
            return new FileInfo(_path).Length > 0;
        }

        public void Dispose()
        {
            if (_ownsEvent)
            {
                File.Delete(_path);
            }
        }

        private static string PathFor(string name)
        {
            return Path.Combine(Path.GetTempPath(), name.Replace('\\', '_'));
        }
    }
}
