using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Built-in tests and database-defined test sequences on the robot stand-in, with
    /// the station tables of the SQL stand-in.
    /// </summary>
    [Collection("Robot")]
    public class TestingTests
    {
        private const int TEST_DRIVE = 5;
        private const int DRIVE_CHECK = 2;
        private const int SAVED_GSM_CHECK = 3;
        private readonly ConnectedRobot robot;

        public TestingTests(ConnectedRobot robot)
        {
            this.robot = robot;
            ConnectedRobot.Wait_until_connected();
            robot.Robot.Send("fault 5 0");
            robot.Robot.Send("bit_answer 1");
        }

        /// <summary>
        /// Shared with RxBitTests; a BIT result gets up to 3 s.
        /// </summary>
        internal static BitTestResultsEvent Run_bit(Action start)
        {
            Published.Clear();
            start();
            return Published.Wait_for<BitTestResultsEvent>(timeout_ms: 3000);
        }

        [Fact]
        public void Bit_passes_and_fails_with_the_messages_of_its_error_bits()
        {
            Assert.Equal(4, Manager.Robot_info.Robot_configuration);
            // BIT 5 started by number with no inputs given.
            var pass = Run_bit(() => Manager.Start_bit_test(1, TEST_DRIVE));
            Assert.True(pass.Test_pass);
            // The first input is reserved; "duration" is sent, and the outputs follow.
            Assert.Contains("duration", pass.Output_names);
            Assert.Equal("3", pass.Output_values[pass.Output_names.IndexOf("duration")]);
            // The output "left current" reads 315.
            Assert.Equal("315", pass.Output_values[pass.Output_names.IndexOf("left current")]);

            robot.Robot.Send("fault 5 1");
            // The same BIT started by name, with input 1 set to "150".
            var fail = Run_bit(() => Manager.Start_bit_test(1, "test_drive", new Dictionary<int, string> { { 1, "150" } }));
            Assert.False(fail.Test_pass);
            Assert.Equal(new[] { "Left drive motor stuck", "Right drive motor stuck" }, fail.Errors_messages);
            // Looking up error bit 1 of test_drive alone gives only the left motor message.
            Assert.Equal(new[] { "Left drive motor stuck" }, Manager.Get_bit_error_messages("test_drive", GlobalVariables.RobotType.RC_robot, 1));

            robot.Robot.Send("fault 5 8");
            // A fault value of 8 matches no message in the table, so the result carries "Unknown
            // error".
            var unknown = Run_bit(() => Manager.Start_bit_test(1, TEST_DRIVE));
            Assert.Equal(new[] { "Unknown error" }, unknown.Errors_messages);

            Assert.Contains("test_drive", Manager.Get_robot_bits(GlobalVariables.RobotType.RC_robot));
            Manager.Get_bit_test_input_params(TEST_DRIVE);
            // The input names arrive as a published BitTestInputsEvent, not as a return value.
            Assert.Equal(new[] { "speed", "duration" }, Published.Wait_for<BitTestInputsEvent>().Input_names);
        }

        [Fact]
        public void Bit_without_an_answer_ends_at_its_timeout()
        {
            robot.Robot.Send("bit_answer 0");
            Published.Clear();
            // The wait starts before the BIT so it is already waiting when the request goes out;
            // with answers off, it must end at its 500 ms timeout within 3 s and publish no
            // result.
            var run = Task.Run(() => Testing.Waiting_for_bit_result(500));
            Manager.Start_bit_test(1, TEST_DRIVE);
            Assert.True(run.Wait(3000));
            Assert.False(Manager.Wait_for_bit_result);
            Assert.Empty(Published.All().OfType<BitTestResultsEvent>());
        }

        [Fact]
        public void Drive_check_passes_fails_through_its_error_map_and_is_cancelled()
        {
            // Answers every prompt with its OK button.
            var pass = Run_test_sequence(prompt => prompt.Ok_button);
            Assert.Equal(GlobalVariables.TestState.Finish_Success, pass);
            var rows = Published.All().OfType<UpdateTestTreeEvent>().Select(e => e.Row).ToList();
            // Among the test tree rows published is "battery state" with the value 2.
            Assert.Contains(rows, row => row.Result_Name == "battery state" && row.Result_value == "2");
            Assert.Contains(Published.All().OfType<TestResultEvent>(), e => e.Message == "Drive check passed");

            robot.Robot.Send("fault 5 1");
            var fail = Run_test_sequence(prompt => prompt.Ok_button);
            Assert.Equal(GlobalVariables.TestState.Finish_Fail, fail);
            // Error bit 0 led to the second BIT, whose failure ends the test.
            Assert.Contains(Published.All().OfType<TestResultEvent>(), e => e.Message == "Replace the drive motor");

            // Answering Cancel to a prompt ends the run as Canceled.
            var cancel = Run_test_sequence(prompt => GlobalVariables.DialogsUserButton.Cancel);
            Assert.Equal(GlobalVariables.TestState.Canceled, cancel);
        }

        [Fact]
        public void Saved_parameter_out_of_its_range_is_saved_again_while_sampled_and_kept()
        {
            // Reads the settings again so the sequence starts from the EEPROM values the robot
            // holds now, after other tests have written the GSM flag.
            ConnectedRobot.Read_settings_again();
            var state = Run_test_sequence(prompt => prompt.Ok_button, SAVED_GSM_CHECK);
            // A saved value other than -1 passes once its sampling time is over.
            Assert.Equal(GlobalVariables.TestState.Finish_Success, state);
            Assert.Contains(Published.All().OfType<TestResultEvent>(), e => e.Message == "GSM flag saved");
        }

        /// <summary>
        /// Runs a test sequence (the Drive check unless given), answering each operator prompt with the answer for its text.
        /// </summary>
        private static GlobalVariables.TestState Run_test_sequence(Func<TestResultEvent, GlobalVariables.DialogsUserButton> answer, int test_id = DRIVE_CHECK)
        {
            // Runs for every published event; for a prompt it answers from another task after 200
            // ms, outside the publisher's call.
            EventHandler<BaseEventArgs> operator_answers = (sender, e) =>
            {
                if (e is TestResultEvent prompt)
                    Task.Run(async () => { await Task.Delay(200); Manager.User_response_ready(answer(prompt)); });
            };
            // Subscribed before the start and removed in finally, so later tests get no automatic
            // answers.
            Publisher.Instance.Event_published += operator_answers;
            try
            {
                Published.Clear();
                // Start_test returns a task, and the run must finish within 30 s.
                Assert.True(Manager.Start_test(test_id).Wait(30000));
                // Every prompt carries the running test; its state is final once the run ends.
                return Published.All().OfType<TestResultEvent>().Last().Current_test.Test_state;
            }
            finally
            {
                Publisher.Instance.Event_published -= operator_answers;
            }
        }
    }

    /// <summary>
    /// BITs of an RX robot, whose replies are read as RC's.
    /// </summary>
    [Collection("Software update")]
    public class RxBitTests
    {
        private readonly UpdateStation station;

        public RxBitTests(UpdateStation station) => this.station = station;

        [Fact]
        public void Rx_bit_passes_with_its_outputs_and_fails_with_the_messages_of_its_error_bits()
        {
            // An RX robot with the default serial RX0001234.
            station.Connect("RX", GlobalVariables.RobotType.RX_robot);
            var pass = TestingTests.Run_bit(() => Manager.Start_bit_test(1, 5));
            Assert.True(pass.Test_pass);
            // The stand-in's drive currents follow the "duration" input RX's table sends.
            Assert.Equal("4", pass.Output_values[pass.Output_names.IndexOf("duration")]);
            // Against RC's 3 and 315, the RX run reports "duration" 4 and "left current" 320.
            Assert.Equal("320", pass.Output_values[pass.Output_names.IndexOf("left current")]);

            // A fault value of 3 makes the BIT fail with both drive motor messages.
            station.Robot.Send("fault 5 3");
            var fail = TestingTests.Run_bit(() => Manager.Start_bit_test(1, 5));
            Assert.False(fail.Test_pass);
            Assert.Equal(new[] { "Left drive motor stuck", "Right drive motor stuck" }, fail.Errors_messages);
        }
    }
}
