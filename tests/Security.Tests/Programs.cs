/*
 * Starts a program of the project as a child process, collects its standard output into a locked
 * buffer, and lets a test wait for text in it, press Enter on it or stop it. The constructor
 * blocks until a ready line appears, so a caller gets either a running program or a failed
 * assertion. Disposal stops a process that is still running, first with a signal and then by
 * force.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The tests start the server on its one port: they must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemotingExample.Tests
{
    /// <summary>
    /// A program of the project started as the README starts it, with its console kept.
    /// </summary>
    sealed class Program : IDisposable
    {
        /// <summary>
        /// Every path the tests build starts here, found once from the folder the test binaries run
        /// in.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// This is the name of the folder above the test output folder: Debug for
        /// .../bin/Debug/net48/. The server is then taken from the same build configuration as the
        /// tests.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;

        readonly Process process;
        readonly StringBuilder console = new StringBuilder();

        Program(string file, string arguments, string folder, string ready)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = new Process { StartInfo = info };
            // Lines arrive on another thread, so appends and reads of the buffer share its lock.
            // The null line at the end of the stream adds only a line break.
            process.OutputDataReceived += (sender, e) => { lock (console) console.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            WaitFor(ready);
        }

        public static Program StartServer()
        {
            string folder = Path.Combine(Root, "src", "RemotingExample", "ConsoleServer", "bin", Configuration, "net48");
            return new Program("mono", "ConsoleServer.exe", folder, "Server started!");
        }

        public static Program StartWebClient()
        {
            return new Program("bash", Path.Combine(Root, "web.sh"), Root, "Web client at");
        }

        public string Console
        {
            get { lock (console) return console.ToString(); }
        }

        public void WaitFor(string text)
        {
            // Polls every 100 ms for at most 300 rounds, about 30 seconds, then asserts, so a
            // missing line fails the test instead of hanging it.
            for (int i = 0; i < 300 && !Console.Contains(text); i++)
                Thread.Sleep(100);
            Assert.Contains(text, Console);
        }

        /// <summary>Presses Enter on the server's console and gives its exit code.</summary>
        public int PressEnter()
        {
            process.StandardInput.WriteLine();
            Assert.True(process.WaitForExit(30000));
            return process.ExitCode;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                // SIGTERM, so that web.sh stops what it started.
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                // If the process is still alive 10 seconds after the signal, it is killed outright
                // so that disposal finishes.
                if (!process.WaitForExit(10000))
                    process.Kill();
            }
            process.Dispose();
        }

        static string FindRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Security.sln")))
                folder = folder.Parent;
            return folder.FullName;
        }
    }
}
