using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Server;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Remote file sync through the start program, against the file servers and the SQL
    /// stand-in, and the housekeeping calls.
    /// </summary>
    [Collection("Station tables")]
    public class FileSyncTests
    {
        /// <summary>
        /// This served root is deleted before the sync test so that no change from an earlier run
        /// remains.
        /// </summary>
        private const string SERVED = "/tmp/server-tests-files";

        /// <summary>
        /// Runs the start program in folder until it reports its downloads (or 20 s pass), then
        /// stops it with Enter; returns what it printed.
        /// </summary>
        private static List<string> Run_station(string folder)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(StandIn.Root, "example/Station/bin/Debug/net10.0/Station.dll") + " Robotools")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            var lines = new List<string>();
            using (var station = Process.Start(start))
            {
                // Output events arrive on another thread, so every access to lines is made under
                // the lock.
                station.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                station.BeginOutputReadLine();
                var stopwatch = Stopwatch.StartNew();
                while (stopwatch.ElapsedMilliseconds < 20000)
                {
                    lock (lines)
                        if (lines.Any(line => line.Contains("files downloaded") || line.Contains("connection error")) && stopwatch.ElapsedMilliseconds > 3000)
                            break;
                    System.Threading.Thread.Sleep(100);
                }
                // Enter is what stops the station, and WaitForExit gives it at most 10 s.
                station.StandardInput.WriteLine();
                station.WaitForExit(10000);
            }
            lock (lines)
                return lines.ToList();
        }

        private static string[] Downloads(List<string> output) => output.Where(line => line.Contains("Message=\"Download ")).ToArray();

        [Fact]
        public void First_start_downloads_everything_and_a_restart_only_what_changed()
        {
            string folder = Path.Combine(Path.GetTempPath(), "station-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (Directory.Exists(SERVED))
                Directory.Delete(SERVED, true);
            using (new StandIn("stubs/files/file_servers.py", "--root " + SERVED, "/tmp/server-tests-files.link", "/usr/bin/python3"))
            {
                // On Linux "C:/..." is not a rooted path, so Path.Combine places it inside folder.
                string files = Path.Combine(folder, "C:/RenbeLio/Robotools/Project/Files/");
                Assert.Equal(7, Downloads(Run_station(folder)).Length);
                Assert.True(File.Exists(files + "Test Images/battery.png"));
                Assert.True(File.Exists(files + "Buttons Icon/Drive/drive.png"));
                Assert.True(File.Exists(files + "Local DB/README.txt"));

                string changed = Path.Combine(SERVED, "rt/Files/Software Versions/RC_261_8.hex");
                File.AppendAllText(changed, ":00000001FF\n");
                // Moving the write time two minutes ahead makes the served file newer, so the
                // restart downloads only this file.
                File.SetLastWriteTime(changed, DateTime.Now.AddMinutes(2));
                // The file name is in the first quoted part of the line, for example "Download
                // RC_261_8.hex".
                Assert.Equal("RC_261_8.hex", Assert.Single(Downloads(Run_station(folder))).Split('"')[1].Replace("Download ", ""));
                Assert.Equal(File.ReadAllText(changed), File.ReadAllText(files + "Software Versions/RC_261_8.hex"));
            }
            // Without file servers the station reports it and goes on.
            var output = Run_station(folder);
            // The servers stopped when the using block ended, so this run must report the error,
            // still come up, and download nothing.
            Assert.Contains(output, line => line.Contains("Remote server http connection error"));
            Assert.Contains(output, line => line.StartsWith("Station up"));
            Assert.Empty(Downloads(output));
        }

        [Fact]
        public void Old_log_files_are_deleted_and_recent_ones_kept()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "today.txt"), "log");
            // A file written just now is younger than 7 days and stays. With -1 days every file is
            // past the limit and is deleted.
            Manager.Delete_old_log_file(folder, 7);
            Assert.True(File.Exists(Path.Combine(folder, "today.txt")));
            Manager.Delete_old_log_file(folder, -1);
            Assert.False(File.Exists(Path.Combine(folder, "today.txt")));
        }

        [Fact]
        public void Order_datatable_writes_words_from_the_ninth_column_on()
        {
            var table = new DataTable();
            for (int i = 0; i < 9; i++)
                table.Columns.Add("c" + i);
            // Words in the ninth column are split at underscores, hyphens, dots and spaces, then
            // capitalized. "robot_arm-v2.x  tool" becomes "Robot Arm V2 X Tool", and the double
            // space yields no empty word.
            table.Rows.Add("a_b", "", "", "", "", "", "", "", "robot_arm-v2.x  tool");
            table.Rows.Add("c", "", "", "", "", "", "", "", "_-.");
            Manager.Order_datatable(ref table);
            Assert.Equal("a_b", table.Rows[0][0]);
            Assert.Equal("Robot Arm V2 X Tool", table.Rows[0][8]);
            // Separators alone leave no words.
            Assert.Equal("", table.Rows[1][8]);
        }
    }
}
