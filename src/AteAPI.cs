/*
 * Sends commands over the robot protocol and parses the replies. Garden, port, LED and motor
 * commands are packed into byte lists and sent as miscellaneous or drive-motor packets. Commands
 * that want confirmation first reset a shared static AutoResetEvent, then send.
 * Wait_for_acknowledge then blocks until Analyze_incoming_miscellaneous_message sets that event
 * for one of the four known miscellaneous types, or until the timeout passes. A2D replies are
 * unpacked into A2d_parameters, one 16-bit value per A2dType slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Define Ate API (Application Programming Interface)
    /// </summary>

    public class AteAPI : RobotAPI
    {
        /// <summary>
        /// Values 0 to 13 name the fourteen A2d_parameters slots, matching MAX_A2D_PARAMETERS.
        /// All_parameters, 255, indexes no slot.
        /// </summary>
        public enum A2dType { Mainboard_version = 0, Drive_motor_2_current, Mainboard_temperature, Garden_current, System_disable_device,
            Lift, Wire_amplitude, System_current_low, Charge_current, Robot_button_stop, Battery_volt, Wire_gain, Drive_motor_1_current, Charge_volt,
            All_parameters = 255 };

        public enum ApiMessageId { A2d = 1, Miscellaneous = 22, drive_motor = 24 }
        public enum GardenType { A = 1, B = 2 }

        /// <summary>
        /// Each member's value is the code sent in the garden length byte, e.g. Three_hundred_meter
        /// is 3.
        /// </summary>
        public enum GardenLength
        {
            No_garden = 0, One_hundred_meter = 1, Two_hundred_meter, Three_hundred_meter, Four_hundred_meter, Five_hundred_meter,
            Six_hundred_meter, Seven_hundred_meter, Eight_hundred_meter, Nine_hundred_meter, One_thousand_meter, One_thousand_one_hundred_meter,
            One_thousand_two_hundred_meter
        }

        public enum WireThickness { None = 0, One_ohm, Two_ohm }
        public enum AteLeds { Led_1 = 0, Led_2, Led_3, Led_4, Led_5 }

        // add new commands here

        public enum MiscellaneousType
        {
            /// <summary>
            /// The members that follow count up from 72: Set_port_enable_disable is 73, Open_garden
            /// 74 and Close_garden 75. The same numbers come back at offset 6 of replies.
            /// </summary>
            Set_configuration_port_input_output = 72,/**<Set Configuration Input Output*/
            Set_port_enable_disable, Open_garden, Close_garden /**<Open Close Garden*/
        }

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully published object.
        /// </summary>
        private static volatile AteAPI instance;///< Singleton implementation
        private const int MAX_A2D_PARAMETERS = 14;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Static, so every AteAPI shares one event, and constructing a newer instance replaces it.
        /// </summary>
        private static System.Threading.AutoResetEvent Acknowledge_recived_auto_reset_event;
        /// <summary>
        /// Indexed by A2dType. Slots beyond the count in the latest reply keep their older values.
        /// </summary>
        public int[] A2d_parameters;

        /// <summary>
        /// Double-checked lock: the object is created once, and later calls return it and ignore
        /// connection_type.
        /// </summary>
        public static AteAPI Instance(GlobalVariables.ConnectionType connection_type)
        {
            if (instance == null)
            {
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new AteAPI(connection_type);
                    }
                }
            }
            return instance;
        }

        public AteAPI(GlobalVariables.ConnectionType connection_type = GlobalVariables.ConnectionType.Serial_port)
            : base(connection_type)
        {
            // Even an object made with a direct new becomes the one that Instance returns
            // afterwards.
            instance = this;
            // Starts signalled, but each command resets it before it is sent, so that initial
            // state never satisfies a wait.
            Acknowledge_recived_auto_reset_event = new System.Threading.AutoResetEvent(true);
            A2d_parameters = new int[MAX_A2D_PARAMETERS];
        }

        public bool Open_garden(GardenType garden_type, GardenLength garden_length, WireThickness wire_thicknes = WireThickness.None, bool open = true)
        {
            // Four bytes in fixed order. For example, garden B at Three_hundred_meter with default
            // thickness and open gives {2, 3, 0, 1}.
            List<byte> data_list = new List<byte> { (byte)garden_type, (byte)garden_length, (byte)wire_thicknes, System.Convert.ToByte(open) };
            // GetHashCode on an enum yields its numeric value, here 74. The result is just that of
            // the base send with an acknowledgement requested and 2000 ms allowed.
            if (Robot_send_miscellaneous(MiscellaneousType.Open_garden.GetHashCode(), data_list, true, 2000)) return true;
            return false;
        }

        public bool Close_all_gardens()
        {
            // Empty payload: the command id alone is sent.
            List<byte> data_list = new List<byte> {  };
            if (Robot_send_miscellaneous(MiscellaneousType.Close_garden.GetHashCode(), data_list, true, 500)) return true; 
            return false;

        }

        public bool Open_leds(bool[] leds)
        {
            // Sends leds[0] to leds[3], one byte each with 1 for on. The array needs at least four
            // entries or indexing throws.
            List<byte> data_list = new List<byte> { System.Convert.ToByte(leds[0]), System.Convert.ToByte(leds[1]), System.Convert.ToByte(leds[2]), System.Convert.ToByte(leds[3])};
            if (Robot_send_miscellaneous(MiscellaneousType.Set_port_enable_disable.GetHashCode(), data_list, true, 500)) return true;
            return false;
        }

        public override void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {            
            // Each side's direction is paired with its pwm, left first, which differs from the
            // parameter order.
            List<byte> data_list = new List<byte> {left_direction, left_pwm, right_direction, right_pwm };
            // No acknowledgement is requested or awaited for motor packets.
            Robot_packet_send(Robot_prepare_packet_to_send(ApiMessageId.drive_motor.GetHashCode(), 0, 0, data_list, 0, 0));
        }

        private bool Open_close_ports(List<byte> ports, bool open)
        {
            List<byte> data_list = new List<byte> { };
            // A count byte comes first, then four bytes per port {1, port, 0, flag}. For example,
            // ports {3, 5} opened give {2, 1,3,0,1, 1,5,0,1}. The count is cast to a byte.
            data_list.Add((byte)ports.Count);
            for (byte i = 0; i < ports.Count; i++)
            {
                data_list.Add(1);
                data_list.Add(ports.ElementAt(i));
                data_list.Add(0);
                data_list.Add(System.Convert.ToByte(open));
            }
            if (Robot_send_miscellaneous(MiscellaneousType.Set_port_enable_disable.GetHashCode(), data_list, true, 500)) return true;
            return false;
        }

        private bool Configuration_input_output_ports(List<byte> ports, bool input)
        {
            List<byte> data_list = new List<byte> { };
            // Same layout as Open_close_ports, but the last byte of each group is the input flag
            // and the command id is 72.
            data_list.Add((byte)ports.Count);
            for (byte i = 0; i < ports.Count; i++)
            {
                data_list.Add(1);
                data_list.Add(ports.ElementAt(i));
                data_list.Add(0);
                data_list.Add(System.Convert.ToByte(input));
            }
            if (Robot_send_miscellaneous(MiscellaneousType.Set_configuration_port_input_output.GetHashCode(), data_list, true, 500)) return true;
            return false;
        }

        public override void Analyze_incoming_miscellaneous_message(byte[] incoming_packet)
        {
            // The type is a 16-bit value starting at offset 6 of the packet.
            MiscellaneousType packet_miscellaneous_type = (MiscellaneousType)GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);

            switch (packet_miscellaneous_type)
            {
                case MiscellaneousType.Set_configuration_port_input_output:
                case MiscellaneousType.Set_port_enable_disable:
                case MiscellaneousType.Open_garden:
                case MiscellaneousType.Close_garden:
                    // Releases one pending Wait_for_acknowledge. Any other type matches no case
                    // and is ignored.
                    Acknowledge_recived_auto_reset_event.Set();
                    break;
            }
        }

        public override void Analyze_incoming_a2d_message(byte[] incoming_packet)
        {
            // Byte 6 holds the value count, capped at the fourteen slots.
            int message_length = Math.Min(incoming_packet[6], A2d_parameters.Length);
            // Values are two-byte pairs from offset 7. The second condition stops before a pair
            // would run past the end. For example, a count of 3 in a 12-byte packet reads offsets
            // 7 and 9, then stops because byte 12 is missing.
            for (int i = 0; i < message_length && 7 + i * 2 + 1 < incoming_packet.Length; i++)
            {
                A2d_parameters[i] = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7 + i * 2);
            }
        }

        /// <summary>
        /// Reset clears any acknowledgement left from earlier before the command goes out, so one
        /// arriving even before the wait starts counts.
        /// </summary>
        public override bool Robot_send_miscellaneous(int parameter_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Acknowledge_recived_auto_reset_event.Reset();
            return base.Robot_send_miscellaneous(parameter_id, parameters, wait_for_ack, max_waiting_time);
        }

        public override bool Wait_for_acknowledge(int max_waiting_time = 500)
        {
            // Returns false if max_waiting_time milliseconds pass without a Set. A successful wait
            // resets the event automatically, so each Set satisfies one wait.
            if (!Acknowledge_recived_auto_reset_event.WaitOne(max_waiting_time)) return false;
            return true;
        }
    }
}
