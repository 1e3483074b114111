/*
 * Starts RoyalTS.exe as a child process, passes it this program's raw command-line arguments, and
 * relays the child's output to the console. Before the child starts, a named event is created and
 * its name goes into the child's environment. RoyalTsChildProcessMonitor then polls until the
 * child either exits or sets that event. If the event is set first, the wrapper waits five seconds
 * and returns 0 without reading the output. Otherwise it prints standard output with colours
 * chosen by line prefix, copies standard error, and returns the child's exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Threading;

namespace RoyalTS.Cli
{
    [SupportedOSPlatform("windows")]
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var programPath = Environment.GetCommandLineArgs()[0];
            var rawCommandline = Environment.CommandLine;
            // This cuts the program path out of the raw command line and trims the quote that is
            // left behind. For example, `"C:\x\a.exe" -v "b c"` becomes ` -v "b c"`.
            var rawParams = rawCommandline.Remove(rawCommandline.IndexOf(programPath), programPath.Length).TrimStart('"');
            // Substring(1) drops the separator space left over from the previous step, so ` -v "b
            // c"` becomes `-v """b c"""`.
            var fixedParams = (rawParams.Length > 0 ? rawParams.Substring(1) : "").Replace("\"", "\"\"\""); // Triple each quote for escaping
            var startInfo = new ProcessStartInfo("RoyalTS.exe", fixedParams)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            // The signal must be created before Start, because it writes the event name into
            // startInfo's environment, and the child only receives that environment when it
            // starts.
            using var primaryInstanceSignal = RoyalTsPrimaryInstanceSignal.CreateForChild(startInfo);
            using var process = new Process();
            process.StartInfo = startInfo;

            process.Start();
            // Both streams are drained asynchronously before any wait, so the child cannot stall
            // on a full output pipe while this process is waiting for it to exit.
            var standardOutputTask = process.StandardOutput.ReadToEndAsync();
            var standardErrorTask = process.StandardError.ReadToEndAsync();

            // The int overload of process.WaitForExit serves as the timed poll.
            var outcome = RoyalTsChildProcessMonitor.WaitForOutcome(process.WaitForExit, () => primaryInstanceSignal.IsSet);
            if (outcome == RoyalTsChildOutcome.PrimaryInstanceReady)
            {
                // In this case the child's output and exit code are never read.
                Thread.Sleep(5000);
                return 0;
            }

            // The parameterless wait is needed after the timed polls so that the redirected
            // streams are fully read before their results are taken.
            process.WaitForExit();
            var stdOut = standardOutputTask.GetAwaiter().GetResult();
            var stdError = standardErrorTask.GetAwaiter().GetResult();

            if (!string.IsNullOrEmpty(stdOut))
            {
                // Output that ends with a newline yields an empty last element, which is printed
                // as a blank line.
                var lines = stdOut.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (var line in lines)
                {
                    // The colour is reset for every line, so a coloured line does not tint the
                    // lines after it.
                    Console.ResetColor();
                    if (line.StartsWith("error: ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.BackgroundColor = ConsoleColor.Black;
                        // Lines starting with "error: " go to standard error, while all other
                        // lines go to standard output.
                        Console.Error.WriteLine(line);
                    }
                    else if (line.StartsWith("warning: ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.BackgroundColor = ConsoleColor.Black;
                        Console.WriteLine(line);
                    }
                    else if (line.StartsWith("verbose: ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Console.ForegroundColor = ConsoleColor.DarkGray;
                        Console.BackgroundColor = ConsoleColor.Black;
                        Console.WriteLine(line);
                    }
                    else
                    {
                        Console.WriteLine(line);
                    }
                }

                // The last line has no reset after it when the output does not end with a newline;
                // resetting here keeps its colour off standard error and the user's terminal.
                Console.ResetColor();
            }

            if (!string.IsNullOrEmpty(stdError))
            {
                Console.Error.Write(stdError);
            }

            return process.ExitCode;
        }
    }

    internal static class RoyalTsChildProcessMonitor
    {
        private const int ProcessPollIntervalMilliseconds = 500;

        /// <summary>
        /// Each pass waits up to 500 ms for the child to exit and only then checks the signal. A
        /// child that exits and signals within the same interval is therefore reported as Exited.
        /// The loop has no overall timeout.
        /// </summary>
        internal static RoyalTsChildOutcome WaitForOutcome(Func<int, bool> waitForExit, Func<bool> isPrimaryInstanceReady)
        {
            ArgumentNullException.ThrowIfNull(waitForExit);
            ArgumentNullException.ThrowIfNull(isPrimaryInstanceReady);

            while (true)
            {
                if (waitForExit(ProcessPollIntervalMilliseconds))
                {
                    return RoyalTsChildOutcome.Exited;
                }

                if (isPrimaryInstanceReady())
                {
                    return RoyalTsChildOutcome.PrimaryInstanceReady;
                }
            }
        }
    }

    internal enum RoyalTsChildOutcome
    {
        Exited,
        PrimaryInstanceReady
    }
}
