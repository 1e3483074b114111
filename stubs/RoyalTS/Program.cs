// Stand-in for RoyalTS.exe, the main program that the console front starts; the real host program
// is not rebuilt. With no arguments it acts as the primary instance opening its window: it signals
// the front's event and keeps running. With arguments it reports on each as a document path, so
// that its output and exit code follow from its input.
using System;
using System.IO;
using System.Threading;
using RoyalTS.Cli;

namespace RoyalTS
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Writes nothing after signalling: the front may be gone by then.
                RoyalTsPrimaryInstanceSignal.SignalFromEnvironment();
                Thread.Sleep(10000);
                return 0;
            }

            var errors = 0;
            foreach (var arg in args)
            {
                Console.WriteLine($"verbose: argument {arg}");
                var path = arg.Trim('"');
                if (arg.StartsWith('-'))
                {
                    Console.Error.WriteLine($"unknown option {arg}");
                }
                else if (!File.Exists(path))
                {
                    Console.WriteLine($"error: {path} not found");
                    errors++;
                }
                else
                {
                    var length = new FileInfo(path).Length;
                    Console.WriteLine(length == 0 ? $"warning: {path} is empty" : $"opened {path} ({length} bytes)");
                }
            }

            return errors;
        }
    }
}
