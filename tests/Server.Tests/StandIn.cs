using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Server.Events;

namespace Server.Tests
{
    /// <summary>
    /// Runs a device stand-in of stubs/ (a Python program) for a test and stops it again.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string Root = Find_root();
        private readonly string script;
        private readonly string arguments;
        private Process process;
        private readonly ConcurrentQueue<string> output = new ConcurrentQueue<string>();
        public string Link { get; }

        private readonly string interpreter;

        public StandIn(string script, string arguments, string link, string interpreter = "python3")
        {
            this.interpreter = interpreter;
            this.script = script;
            this.arguments = arguments;
            Link = link;
            Start();
        }

        public void Start()
        {
            // A stand-in left over from an earlier run holds the same link (and port).
            Process.Start("pkill", "-f -- \"--link " + Link + "\"").WaitForExit();
            if (File.Exists(Link) || new FileInfo(Link).LinkTarget != null)
                File.Delete(Link);
            process = Process.Start(new ProcessStartInfo(interpreter, Path.Combine(Root, script) + " --link " + Link + " " + arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false
            });
            // The stand-in prints one line once it is ready; what it prints is kept.
            output.Clear();
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            Wait_for_output(line => true, 10000);
        }

        /// <summary>
        /// A line to the stand-in's standard input.
        /// </summary>
        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            Thread.Sleep(100);
        }

        /// <summary>
        /// Waits up to timeout_ms for an output line that passes the check.
        /// </summary>
        public string Wait_for_output(Func<string, bool> check, int timeout_ms = 3000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < timeout_ms)
            {
                string line = output.FirstOrDefault(check);
                if (line != null)
                    return line;
                Thread.Sleep(20);
            }
            return null;
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            // A link left behind would point at a pseudo-terminal the system may hand to the next
            // stand-in, while the station still searches the old link.
            if (new FileInfo(Link).LinkTarget != null)
                File.Delete(Link);
        }

        public void Dispose() => Stop();

        private static string Find_root()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// Every event the server publishes, kept for the tests to wait on.
    /// </summary>
    public static class Published
    {
        private static readonly ConcurrentQueue<BaseEventArgs> events = new ConcurrentQueue<BaseEventArgs>();

        static Published()
        {
            Publisher.Instance.Event_published += (sender, e) => events.Enqueue(e);
        }

        public static void Clear() => events.Clear();

        public static BaseEventArgs[] All() => events.ToArray();

        /// <summary>
        /// The first event of type T published since the last Clear that passes the check, waiting
        /// up to timeout_ms; null when none came.
        /// </summary>
        public static T Wait_for<T>(Func<T, bool> check = null, int timeout_ms = 10000) where T : BaseEventArgs
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < timeout_ms)
            {
                T found = events.OfType<T>().FirstOrDefault(e => check == null || check(e));
                if (found != null)
                    return found;
                Thread.Sleep(20);
            }
            return null;
        }
    }
}
