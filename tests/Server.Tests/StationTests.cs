using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Server;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Station start and station settings, through Manager as the start program joins it.
    /// </summary>
    public class StationTests
    {
        [Fact]
        public void Client_up_makes_the_folders_and_log_of_each_project_type_and_saves_the_settings()
        {
            // Each Client_up sets Application_local_folder_path for its project type, so the
            // folders are checked straight after each call.
            foreach (var project_type in new[] { GlobalVariables.ProjectType.Robotest, GlobalVariables.ProjectType.Devtools, GlobalVariables.ProjectType.Robotools })
            {
                Manager.Client_up(project_type, "test " + project_type);

                string root = Manager.Application_local_folder_path;
                Assert.True(Directory.Exists(root + "Logs/"));
                Assert.True(Directory.Exists(root + "Temp/"));
                // The Logs folder can hold logs from other runs, so the log is found by its
                // version text; First throws if no log contains it.
                string log = Directory.GetFiles(root + "Logs/").Select(File.ReadAllText).First(text => text.Contains("test " + project_type));
                // The log line reads "<project type> Version -: <version text>".
                Assert.Contains(project_type + " Version -: test " + project_type, log);
            }
            Assert.True(Directory.Exists(Manager.Application_local_folder_path + "User Settings/"));
            Assert.True(Directory.Exists(Manager.Application_local_folder_path + "Company Settings/"));

            // The per-user configuration file must exist after Client_up and must list
            // Last_used_com_ports.
            string user_config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            Assert.True(File.Exists(user_config));
            Assert.Contains("Last_used_com_ports", File.ReadAllText(user_config));
        }

        [Fact]
        public void Server_settings_and_debug_window_view_persist_across_a_restart()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            var settings = new GlobalVariables.ServerSettingsInfo
            {
                update_version_baud_rate = Manager.Get_Baud_rate_List().Last(),
                Last_used_com_ports = new List<string> { "/dev/ttyS7", "/dev/ttyS3" },
                distance_format_feet = true,
                time_format_twelve_hours = true,
                Dealer_logo_image_path = ""
            };
            // The baud rate is the last entry of Get_Baud_rate_List, which the stored settings
            // below read as "115200".
            Manager.Set_server_settings(settings);
            Manager.Set_debug_window_view_configuration(false, true, false);

            // Get_server_settings returns the very object that was set, not a copy.
            Assert.Same(settings, Manager.Get_server_settings());
            // A new settings object reads what was saved, as the next start of the station does.
            var stored = new Server.Properties.Settings();
            Assert.Equal("115200", stored.update_version_baud_rate);
            Assert.Equal(new[] { "/dev/ttyS7", "/dev/ttyS3" }, stored.Last_used_com_ports.Cast<string>());
            Assert.True(stored.distance_format_feet);
            Assert.True(stored.time_format_twelve_hours);
            Assert.False(stored.Debug_window_show_raw_data);
            Assert.True(stored.Debug_window_show_selection);
            Assert.False(stored.Debug_window_show_graph);
        }

        [Fact]
        public void Dealer_logo_is_copied_once_and_an_existing_copy_is_kept()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            // A unique file name keeps a copy from an earlier run from satisfying the first check.
            string name = "dealer-" + System.Guid.NewGuid().ToString("N") + ".png";
            string source = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(source, "first logo");

            Manager.Set_dealer_info(GlobalVariables.DealerDetails.Is_set, source);
            string copy = Manager.Application_local_folder_path + "Company Settings/" + name;
            Assert.Equal("first logo", File.ReadAllText(copy));
            Assert.Equal(source, Manager.Get_dealer_info().Logo_image_path);
            Assert.Equal(source, new Server.Properties.Settings().Dealer_logo_image_path);

            File.WriteAllText(source, "second logo");
            // A second call with the same file name keeps the existing copy, so its text stays
            // "first logo".
            Manager.Set_dealer_info(GlobalVariables.DealerDetails.Is_set, source);
            Assert.Equal("first logo", File.ReadAllText(copy));

            // Any other detail changes nothing.
            Manager.Set_dealer_info(GlobalVariables.DealerDetails.logo_path, "/nowhere/else.png");
            Assert.Equal(source, Manager.Get_dealer_info().Logo_image_path);
        }
    }
}
