using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The debug stream of the connected robot stand-in.
    /// </summary>
    [Collection("Robot")]
    public class DebugStreamTests
    {
        public DebugStreamTests(ConnectedRobot robot)
        {
            ConnectedRobot.Wait_until_connected();
            var table = new DataTable();
            foreach (string column in new[] { "product family id", "Debug Type", "Debug Row Number", "Debug Row Param Count" })
                table.Columns.Add(column, typeof(int));
            foreach (string column in new[] { "Debug Name", "Row Prefix", "Debug String", "Debug Group Name", "Param 1", "Param 2", "Param 3", "Param 4", "Param 5" })
                table.Columns.Add(column, typeof(string));
            // Values follow the column order above: family 2, debug type 1, row 1 and 4
            // parameters, then name, prefix "100", debug string, group, and the four parameter
            // names with Param 5 null.
            table.Rows.Add(2, 1, 1, 4, "Motors", "100", "motors", "Drive", "left speed", "right speed", "mow current", "spare", null);
            table.Rows.Add(2, 2, 1, 2, "Wire", "7", "wire", "Wire", "left signal", "right signal", null, null, null);
            Manager.Insert_debug_info_table_to_list(table);
            // Manager state is static, so clearing here keeps a prefix or column filter set by one
            // test from carrying into the other.
            Manager.Add_debug_raw_data_filter(clear_all: true);
        }

        /// <summary>
        /// Events with Is_text set are left out, so only data rows are checked.
        /// </summary>
        private static DebugEvent[] Data_rows() => Published.All().OfType<DebugEvent>().Where(e => !e.Is_text).ToArray();

        [Fact]
        public void Debug_rows_are_published_with_the_selected_values_and_saved_as_text()
        {
            // Only "left speed" of type 1 is made visible, which is why the graph below carries
            // exactly one parameter.
            Manager.Set_robot_gebug_parameter_visibility(1, "left speed", true);
            Manager.Set_debug_parameters(add_debug_timestamp: false, debug_selection_enable: true, debug_graph_enable: true);
            Manager.Init_debug_excel_param();
            // Clearing after the setup calls leaves only events from the stream started below.
            Published.Clear();
            Manager.Set_robot_debug_misc_bitmap(3);
            Manager.Robot_debug_enable(true);

            // The view is matched on the visible parameter's label, and it must begin with the
            // group name Drive.
            var row = Published.Wait_for<DebugEvent>(e => !e.Is_text && e.Debug_to_view != null && e.Debug_to_view.Contains("left speed: "));
            Assert.NotNull(row);
            Assert.StartsWith("Drive", row.Debug_to_view);
            Assert.Equal("left speed", Assert.Single(row.Debug_graph_parameters).Parameter_name);
            Assert.StartsWith("100 1 1 ", row.Debug_raw_data);
            Assert.NotNull(Published.Wait_for<DebugEvent>(e => e.Is_text && e.Debug_raw_data.Contains("motors")));
            Assert.Equal("left speed", Assert.Single(Manager.Get_robot_gebug_enable_parameter(1)).Name);
            Assert.Equal(new[] { "left speed", "right speed", "mow current", "spare" }, Manager.Get_robot_all_debug_parameters(1));

            // Disabling stops the stream.
            Manager.Robot_debug_enable(false);
            // The first pause lets rows already in flight arrive before the clear. The following
            // 600 ms window must then stay empty.
            Thread.Sleep(500);
            Published.Clear();
            Thread.Sleep(600);
            Assert.Empty(Published.All().OfType<DebugEvent>());

            string folder = Path.Combine(Path.GetTempPath(), "debug-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Published.Clear();
            // Saving reports through UpdateProgressBarEvent, and the event with the finish state
            // carries the outcome message.
            Manager.Save_debug_file(folder, "session", true);
            var saved = Published.Wait_for<UpdateProgressBarEvent>(e => e.State == GlobalVariables.ProccesState.finish);
            Assert.StartsWith("Text File Saved", saved.Message);
            Assert.Contains("100 1 1 ", File.ReadAllText(Path.Combine(folder, "session.txt")));
            Assert.Contains("motors", File.ReadAllText(Path.Combine(folder, "session_unfiltered.txt")));
            // Excel is not installed: the workbook is reported as not saved.
            if (Manager.Enable_excel_file)
                Assert.Contains("Excel File Not Saved", saved.Message);
        }

        [Fact]
        public void Raw_rows_are_filtered_by_prefix_and_by_column()
        {
            Manager.Set_robot_debug_misc_bitmap(3);
            // The bitmap read after another parameter's lands in its own slot (0).
            var slots = Manager.Response_info[Manager.Get_robot_api_message_id("Eeprom_param_get")].api_parameters;
            // Eeprom_params_received is reset before each request, so each WaitOne (limited to 2
            // s) sees only that request's reply.
            Manager.Robot_api.Eeprom_params_received.Reset();
            // Reading parameter 5 first puts another parameter's reply into the slots. Zeroing
            // slot 0 afterwards proves that the bitmap read writes 3 there again, rather than an
            // old value surviving.
            Manager.Robot_api.Robot_get_eeprom_param(5);
            Assert.True(Manager.Robot_api.Eeprom_params_received.WaitOne(2000));
            slots[0].parameter = 0;
            Manager.Get_robot_debug_misc_bitmap();
            Assert.True(Manager.Robot_api.Eeprom_params_received.WaitOne(2000));
            Assert.Equal(3L, slots[0].parameter);
            Manager.Robot_debug_enable(true);
            Assert.NotNull(Published.Wait_for<DebugEvent>(e => !e.Is_text));
            Manager.Add_debug_raw_data_filter("100");
            // The pause lets rows sent before the filter arrive before the clear. After it, only
            // rows starting with "100 " or with an empty raw string may appear.
            Thread.Sleep(300);
            Published.Clear();
            Thread.Sleep(800);
            Assert.Contains(Data_rows(), e => e.Debug_raw_data.StartsWith("100 "));
            Assert.All(Data_rows(), e => Assert.True(e.Debug_raw_data == "" || e.Debug_raw_data.StartsWith("100 ")));

            // Column 3 (the left speed) is left out of the raw rows.
            Manager.Add_debug_raw_data_filter(index: 3, is_enable: false);
            Thread.Sleep(300);
            Published.Clear();
            Assert.NotNull(Published.Wait_for<DebugEvent>(e => !e.Is_text && e.Debug_raw_data != ""));
            // With column 3 dropped, each non-empty row must split into exactly six fields. Trim
            // removes the trailing space that would otherwise add an empty field.
            Assert.All(Data_rows().Where(e => e.Debug_raw_data != ""), e => Assert.Equal(6, e.Debug_raw_data.Trim().Split(' ').Length));

            Manager.Add_debug_raw_data_filter(clear_all: true);
            Thread.Sleep(300);
            Published.Clear();
            // Once filters are cleared, rows of type 2 with prefix 7 get through again.
            Assert.NotNull(Published.Wait_for<DebugEvent>(e => e.Debug_raw_data.StartsWith("7 ")));
            Manager.Robot_debug_enable(false);
        }
    }
}
