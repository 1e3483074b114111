using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RoyalTS.Cli.Tests
{
    /// <summary>
    /// Runs the built program as users do, with the RoyalTS.exe stand-in beside it.
    /// </summary>
    public class EndToEndTests
    {
        [Fact]
        public void RelaysTheChildsOutputAndExitCode()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "hello");
            File.WriteAllText(Path.Combine(folder, "empty.txt"), "");

            var (exitCode, output, error, _) = RunCli(folder, "notes.txt", "no such.txt", "empty.txt", "-x");
            // Deleted before the assertions so that a failing one does not leave the folder
            // behind.
            Directory.Delete(folder, true);

            Assert.Equal(1, exitCode);
            Assert.Contains("verbose: argument notes.txt\n", output);
            Assert.Contains("opened notes.txt (5 bytes)\n", output);
            // Quoted by the front, each quote tripled, so the child receives the quotes.
            Assert.Contains("verbose: argument \"no such.txt\"\n", output);
            Assert.Contains("warning: empty.txt is empty\n", output);
            Assert.DoesNotContain("error:", output);
            Assert.Contains("error: no such.txt not found\n", error);
            Assert.Contains("unknown option -x\n", error);
        }

        [Fact]
        public void ReturnsFiveSecondsAfterThePrimaryInstanceSignals()
        {
            var (exitCode, _, _, elapsed) = RunCli(Path.GetTempPath());

            Assert.Equal(0, exitCode);
            // The stand-in runs for ten seconds: the front must not wait for its exit.
            Assert.InRange(elapsed.TotalSeconds, 5, 8);
        }

        private static (int ExitCode, string Output, string Error, TimeSpan Elapsed) RunCli(string workingDirectory, params string[] args)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "RoyalTS.Cli"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory
            };
            foreach (var arg in args)
            {
                // ArgumentList hands each string over as a single argument, so no such.txt keeps
                // its space.
                startInfo.ArgumentList.Add(arg);
            }

            var stopwatch = Stopwatch.StartNew();
            using var process = Process.Start(startInfo);
            // Stderr is drained asynchronously while stdout is read, so a child blocked on a full
            // stderr pipe cannot stall the test.
            var errorTask = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            var error = errorTask.GetAwaiter().GetResult();
            process.WaitForExit();
            return (process.ExitCode, output, error, stopwatch.Elapsed);
        }
    }
}
