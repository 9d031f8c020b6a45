/*
 * Handles docking station replies over the robot protocol. Each reply's miscellaneous type is read
 * at offset 6. A set_signal_type reply only signals the shared AutoResetEvent, while a
 * get_parameters reply is first unpacked into docking_station_parameters and then signals it.
 * Wait_for_acknowledge clears RobotAPI.Acknowledge_recived and the event, blocks for that signal,
 * and sets the flag again on success. Instance creates the object lazily, and the constructor also
 * overwrites it.
 */
using System.Threading;

namespace Server
{
    /// <summary>
    /// Define Docking Station API (Application Programming Interface)
    /// </summary>
    public class DockingStationAPI : RobotAPI
    {
        /// <summary>
        /// set_signal_type is 69 and get_parameters is 70, compared against the type read from
        /// replies.
        /// </summary>
        public enum MiscellaneousType { set_signal_type = 69, get_parameters }
        public enum Wire_signal_type { A = 1, B , C }
        public enum ApiMessageId { Miscellaneous = 22 }

        /// <summary>
        /// Values 1 to 10 index docking_station_parameters, and slot 0 is never written here.
        /// </summary>
        public enum Docking_station_parameters
        {
            software_version_release_id = 1, software_version_test_id, monitor_get_signal_type, system_mode, monitor_get_wire_state,
            amplitude_percent, garden_length, current_rms, rms_peak, frequency_peak
        }

        public enum Docking_station_commands { set_signal_type = 1, get_parameters, software_reset }// add new commands here

        private static volatile DockingStationAPI instance;///< Singleton implementation
        private static readonly object lockObj = new object();  
        private static System.Threading.AutoResetEvent Acknowledge_recived_auto_reset_event;

        public static DockingStationAPI Instance(GlobalVariables.ConnectionType connection_type)
        {
            if (instance == null)
            {
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new DockingStationAPI(connection_type);
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Eleven slots, so indexes 1 to 10 fit directly. They are filled only from get_parameters
        /// replies.
        /// </summary>
        public uint[] docking_station_parameters = new uint[11];
        
        public DockingStationAPI(GlobalVariables.ConnectionType connection_type = GlobalVariables.ConnectionType.Serial_port)
        :base(connection_type)
        {
            // Static event, replaced each time an instance is constructed.
            Acknowledge_recived_auto_reset_event = new System.Threading.AutoResetEvent(true);
            instance = this;
        }

        public override void Analyze_incoming_miscellaneous_message(byte[] incoming_packet)
        {        
            MiscellaneousType packet_miscellaneous_type = (MiscellaneousType)GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
            switch (packet_miscellaneous_type)
            {
                case MiscellaneousType.set_signal_type:
                    Acknowledge_recived_auto_reset_event.Set();
                    break;

                case MiscellaneousType.get_parameters:
                    // Fields start at offset 8. Two-byte values sit at 8, 15, 17, 19 and 21, and
                    // single bytes at 10 to 14, so the packet needs at least 23 bytes.
                    docking_station_parameters[(int)Docking_station_parameters.software_version_release_id] = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    docking_station_parameters[(int)Docking_station_parameters.software_version_test_id] = incoming_packet[10];
                    docking_station_parameters[(int)Docking_station_parameters.monitor_get_signal_type] = incoming_packet[11];
                    docking_station_parameters[(int)Docking_station_parameters.system_mode] = incoming_packet[12];
                    docking_station_parameters[(int)Docking_station_parameters.monitor_get_wire_state] = incoming_packet[13];
                    docking_station_parameters[(int)Docking_station_parameters.amplitude_percent] = incoming_packet[14];
                    docking_station_parameters[(int)Docking_station_parameters.garden_length] = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 15);
                    docking_station_parameters[(int)Docking_station_parameters.current_rms] = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 17);
                    docking_station_parameters[(int)Docking_station_parameters.rms_peak] = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 19);
                    docking_station_parameters[(int)Docking_station_parameters.frequency_peak] = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 21);
                    // Signalled only after every field is stored, so a released waiter reads a
                    // complete set.
                    Acknowledge_recived_auto_reset_event.Set();
                    break;

                default:
                    break;
            }      
        }

        public override bool Wait_for_acknowledge(int max_waiting_time = 500)
        {
            // The static flag is cleared first so other code sees no acknowledgement while this
            // wait is pending.
            RobotAPI.Acknowledge_recived = false;
            // Because the reset happens here, only a Set that comes after it releases the wait.
            Acknowledge_recived_auto_reset_event.Reset();
            if (!Acknowledge_recived_auto_reset_event.WaitOne(max_waiting_time))
            { 
                return false; 
            }
            // Set only on success, mirroring the return value.
            RobotAPI.Acknowledge_recived = true;
            return true;
        }
    }
}
