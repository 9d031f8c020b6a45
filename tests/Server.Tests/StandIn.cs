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
        public string Link { get; }

        public StandIn(string script, string arguments, string link)
        {
            this.script = script;
            this.arguments = arguments;
            Link = link;
            Start();
        }

        public void Start()
        {
            if (File.Exists(Link) || Directory.Exists(Path.GetDirectoryName(Link)) && new FileInfo(Link).LinkTarget != null)
                File.Delete(Link);
            process = Process.Start(new ProcessStartInfo("python3", Path.Combine(Root, script) + " --link " + Link + " " + arguments)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // The stand-in prints one line once its terminal is linked.
            process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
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
