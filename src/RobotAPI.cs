/*
 * Exchanges framed byte messages with a robot over a serial port or HTTP client link. Requests are
 * built into frames, queued, and written by a background sender thread. A background parser thread
 * rebuilds frames from the link's cyclic receive buffer and sends each one to a handler chosen by
 * source device and message id. Frame layout is preamble, total length including the checksum,
 * device type, message id, two packet-id bytes, payload, and a checksum in the last byte. Handlers
 * write decoded values into the shared Response_info slots and global tables, then wake waiting
 * callers through AutoResetEvents; a caller resets the event or field, sends, and then waits.
 */
using Server.API;
using Server.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// The parser and sender threads, the outgoing queue and most wait events are static, so every
    /// instance shares them, and the threads belong to the most recently constructed instance.
    /// Members that look up nested enums by name use reflection on the runtime class, so what they
    /// return depends on the class that derives from this one.
    /// </summary>
    public abstract class RobotAPI : DeviceTypeAPI, IRobotAPI
    {
        public const int SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE = 10;
        public const int BATTERY_RUN_TIME_HISTORY_SIZE = 10;
        public const UInt32 EMPTY_EEPROM = 0XFFFFFFFF;

        /// <summary>
        /// Values for the bitmap byte that follows the parameter id in EEPROM get and set frames.
        /// The literal 254 that this class passes as a bitmap equals bitmap_type_fixed_id (0xFE).
        /// </summary>
        public enum EepromParameterBitmap
        {
            bitmap_type_eeprom_index = 0xFF,
            bitmap_type_fixed_id = 0xFE,         //append fixed message id 254
            bitmap_type_bitmap_bit_0 = 0x01,
            bitmap_type_bitmap_bit_1 = 0x02,
            bitmap_type_bitmap_bit_2 = 0x04,
            bitmap_type_bitmap_bit_3 = 0x08,
            bitmap_type_bitmap_bit_4 = 0x10,
            bitmap_type_bitmap_bit_5 = 0x20,
            bitmap_type_bitmap_bit_6 = 0x40,
            bitmap_type_bitmap_bit_7 = 0x80,
        };

        /// <summary>
        /// Slot indexes in the Robot_configuration entry of Response_info, filled by
        /// Update_robot_configuration.
        /// </summary>
        private enum RobotConfigurationParameters
        {
            family_type = 0,
            software_configuration_id = 1,
            software_version_release_id = 2,
            mainboard_version = 3,
            Configuration = 4
        }
        /// <summary>
        /// Static thread handles. Each loop keeps running only while its own thread is the one
        /// stored here, so storing a new thread retires the old loop.
        /// </summary>
        private static System.Threading.Thread incoming_communication_buffer_handler_thread = null; //incoming_buffer parser thread
        private static System.Threading.Thread outgoing_communication_handler_thread = null;
        /// <summary>
        /// Created by the first constructor and kept for later instances, so packets queued by any
        /// instance go through the same sender.
        /// </summary>
        private static OutgoingPacketsQueue outgoing_packets_queue = null;

        public enum Markers
        {
            MARKER_ID_DS_ZONE_MAIN = 0,
            MARKER_ID_DS_ZONE_A,
            MARKER_ID_DS_ZONE_B,
            MARKER_ID_MISC_1,
            MARKER_ID_MISC_2,
            MARKER_ID_MISC_3,
            MARKER_ID_MISC_4,
            MARKER_ID_MISC_5,
            MARKER_ID_MISC_6,
            MARKER_ID_MISC_7,
            MARKER_ID_MISC_8,
            MARKER_ID_MISC_9,
            MARKER_ID_MISC_10
        };
        //Devices in the system
        public CommunicationType Robot_communication_device;
        /// <summary>
        /// Replaced by each constructor. The previous event is set afterwards to release the older
        /// parser thread.
        /// </summary>
        public static AutoResetEvent Incoming_byte_auto_reset_event; //from o to 255 - the port received new byte and ready to be analyzed 
        public static AutoResetEvent Find_robot_auto_reset_event;
        public static AutoResetEvent Get_rom_crc_reset_event;
        /// <summary>
        /// Static, so switching the link on one instance changes what Find_robot and
        /// Get_robot_connection_type see on every instance.
        /// </summary>
        private static ConnectionType Robot_connection_type = ConnectionType.Serial_port;
        /// <summary>
        /// Set by Robot_start_bit before the BIT frame is queued, and reset to 0 by each
        /// constructor.
        /// </summary>
        public static int Bit_test_id = 0;           //test type on which last bit was started - smart\commanded
        public bool Is_smart_test = false;
        /// <summary>
        /// The base versions of these tables return null. Lawn_options_table takes its columns from
        /// Lawn_options_table_columns, and Convert_area_robot_to_pc takes its names from the two
        /// zone area arrays.
        /// </summary>
        public virtual String[] Language_name { get { return null; } }
        public virtual String[] Lawn_options_table_columns { get { return null; } }
        public virtual String[] Operation_events_log_table_columns { get { return null; } }
        public virtual String[] Battery_run_time_log_table_columns { get { return null; } }
        public virtual string[] Zone_area_name_in_meters { get { return null; } }
        public virtual string[] Zone_area_name_in_feet { get { return null; } }

        /// <summary>
        /// Random packet ids drawn for the last frame sent without ids of its own. Acknowledge
        /// replies and EEPROM block replies are accepted only when their bytes 4 and 5 equal these
        /// two values.
        /// </summary>
        private byte Packet_id_1 = 0;
        private byte Packet_id_2 = 0;
        //event flags
        private static AutoResetEvent Acknowledge_recived_auto_reset_event;   //acknowledge recived and checked    
        /// <summary>
        /// Set by any valid received Robot_ble or Robot frame. Wait_for_ble_connection and
        /// Wait_for_uart_connection reset them and then wait.
        /// </summary>
        public AutoResetEvent ble_connection_type;
        public AutoResetEvent uart_connection_type;
        public AutoResetEvent Eeprom_params_received;                               //a signal that we got what we wanted for the last mesage (eeprom parameter id in Eeprom_param_index variable)
        public static Boolean Acknowledge_recived = false;
        public int Requested_string_id = -1;
        public static int Requested_eeprom_param_index = 0;                         //holds the last recived eeprom parameter index - used to verify we are reading the parameter we wanted
        public static int Requested_eeprom_param_value = 0;
        /// <summary>
        /// The same list object as Manager.Response_info, indexed by API message id.
        /// Build_family_tables appends one entry per id, and each reply handler writes into the
        /// entry for its message.
        /// </summary>
        public List<ResponseInfoType> Response_info = Manager.Response_info;
        /// <summary>
        /// Robot type from the last accepted configuration reply. Find_robot and
        /// Robot_get_configuration return it.
        /// </summary>
        private RobotType found_robot = RobotType.None;
        /// <summary>
        /// Counts frames rejected for a wrong preamble, a zero length or a checksum mismatch.
        /// </summary>
        private int fail = 0;
        public string Debug_Raw_data_filter = string.Empty;
        /// <summary>
        /// One show flag per debug data column. The debug parser adds a true flag for each column
        /// it has not seen before, so new columns are shown by default.
        /// </summary>
        public List<bool> Debug_Raw_data_index_filter = new List<bool>();
        /// <summary>
        /// Rolling counter placed into the remote-control bitmap. It is static, so all instances
        /// share one sequence.
        /// </summary>
        public static byte Remote_control_safety_counter = 0;
        /// <summary>
        /// Id of the last EEPROM string stored, or -1 while a string request is outstanding.
        /// </summary>
        public int Received_string_id = -1;
        private string debug_raw_data = string.Empty;
        public DebugInfoType Debug_info = null;
        public List<DebugGraphParameterType> Debug_graph_parameters = null;

        public bool Add_timestamp = false;
        public bool Debug_selection_enable = true;
        public bool Debug_graph_enable = true;

        /// <summary>
        /// Resets the settings, creates the events, binds the link for connection_type, and starts
        /// new parser and sender threads. The acknowledge, UART, BLE and EEPROM events start
        /// signaled, so each wait method here resets its event before waiting. The byte, find and
        /// ROM CRC events start unsignaled. Robot_connection_type is first set to No_connection and
        /// is then overwritten by Set_Connection_Type.
        /// </summary>
        public RobotAPI(ConnectionType connection_type) : base(connection_type, DeviceType.Robot)
        {
            Init_Robot_settings();
            Robot_connection_type = ConnectionType.No_connection;
            Acknowledge_recived_auto_reset_event = new AutoResetEvent(true);
            uart_connection_type = new AutoResetEvent(true);
            ble_connection_type = new AutoResetEvent(true);
            Eeprom_params_received = new AutoResetEvent(true);
            // Kept so that the parser still waiting on the old event can be released once the new
            // parser has started.
            var previous_incoming_byte_event = Incoming_byte_auto_reset_event;
            Incoming_byte_auto_reset_event = new AutoResetEvent(false);
            Find_robot_auto_reset_event = new AutoResetEvent(false);
            Get_rom_crc_reset_event = new AutoResetEvent(false);
            // Must follow the creation of the new Incoming_byte_auto_reset_event, because the
            // link's Instance call receives that field by ref.
            Set_Connection_Type(connection_type);
            if (outgoing_packets_queue == null) outgoing_packets_queue = new OutgoingPacketsQueue();
            Bit_test_id = 0;

            // The parser and sender threads are static. Constructing another instance replaces
            // them; the previous instance's threads leave their loops, so only the newest RobotAPI
            // is serviced.
            incoming_communication_buffer_handler_thread = new System.Threading.Thread(new ThreadStart(Incoming_communication_handler));
            incoming_communication_buffer_handler_thread.IsBackground = true;
            incoming_communication_buffer_handler_thread.Name = "Robot Api Incomming thread";
            incoming_communication_buffer_handler_thread.Start();
            // The previous parser waits on the event replaced above; woken, it leaves its loop.
            previous_incoming_byte_event?.Set();

            outgoing_communication_handler_thread = new System.Threading.Thread(new ThreadStart(Outgoing_communication_handler));
            outgoing_communication_handler_thread.IsBackground = true;
            outgoing_communication_handler_thread.Name = "Robot Api Outgoing thread";
            outgoing_communication_handler_thread.Start();

        }

        /// <summary>
        /// Clears per-connection state: packet ids, requested ids, debug buffers and filters, the
        /// remote-control counter and the found robot type. It leaves events, threads and the link
        /// alone, so it can run while the threads keep running.
        /// </summary>
        public void Init_Robot_settings()
        {
            debug_raw_data = string.Empty;
            Requested_string_id = 0;
            Packet_id_1 = 0;
            Packet_id_2 = 0;
            Received_all_robot_settings = false;
            Number_of_eeproms_in_robot = 0;
            Requested_eeprom_param_index = 0;
            Requested_eeprom_param_value = 0;
            Remote_control_safety_counter = 0;
            Acknowledge_recived = false;
            Debug_info = new DebugInfoType();
            Debug_graph_parameters = new List<DebugGraphParameterType>();
            Add_timestamp = false;
            Debug_selection_enable = true;
            Debug_graph_enable = true;
            found_robot = RobotType.None;
            Debug_Raw_data_filter = string.Empty;
            Debug_Raw_data_index_filter = new List<bool>();
        }

        /// <summary>
        /// Picks the link singleton for the given type. For Ble, or any type without a case, no
        /// device is assigned, so Robot_communication_device keeps whatever value it held before.
        /// </summary>
        public virtual void Set_Connection_Type(ConnectionType connection_type)
        {
            Manager.Add_line_to_log_file("Set Robot Connection Type", "Connection Type - " + connection_type.ToString());
            Robot_connection_type = connection_type;
            switch (connection_type)
            {
                case ConnectionType.Serial_port:
                    Robot_communication_device = ComPort.Instance(ref Incoming_byte_auto_reset_event);
                    break;
                case ConnectionType.Http_client:
                    Robot_communication_device = HttpClientDevice.Instance(ref Incoming_byte_auto_reset_event);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds frames on the parser thread by draining bytes between its own read index and
        /// the device's write index. A state machine does the work: state 0 waits for the preamble,
        /// state 1 takes the length, state 2 accepts only the listed device types, and state 3
        /// collects bytes until the count reaches the length. A complete frame is analyzed on this
        /// thread before any more bytes are parsed. Example: a length of 9 fills indexes 0 to 8;
        /// once index 8 is stored the count is 9 and the frame is analyzed.
        /// </summary>
        public override void Incoming_communication_handler()
        {
            byte new_byte = 0;
            // A new handler starts at the bytes still to come; older ones belong to the previous one.
            int receive_buffer_read_index = Robot_communication_device.Receive_buffer_cyclic_index;
            var communication_device = Robot_communication_device;
            // 255 bytes hold any frame whose length fits in the single length byte.
            byte[] incoming_packet = new byte[255];
            byte incoming_packet_state = 0;
            byte index = 0;
            // Runs only while this thread is the current static parser. After a newer constructor
            // replaces it, this loop exits on its next wake.
            while (incoming_communication_buffer_handler_thread == Thread.CurrentThread)
            {
                if (Robot_communication_device.Incoming_byte_auto_reset_event != null)
                {
                    Robot_communication_device.Incoming_byte_auto_reset_event.WaitOne();
                    // A switched link (serial port, remote access) has its own buffer: reading
                    // goes on from its newest byte. A switch while draining takes effect at the
                    // next wake, so the read index never runs over the other link's buffer.
                    if (communication_device != Robot_communication_device)
                    {
                        communication_device = Robot_communication_device;
                        receive_buffer_read_index = communication_device.Receive_buffer_cyclic_index;
                        incoming_packet_state = 0;
                    }
                    while (incoming_communication_buffer_handler_thread == Thread.CurrentThread && communication_device.Receive_buffer_cyclic_index != receive_buffer_read_index)
                    {
                        new_byte = communication_device.Incomming_buffer[receive_buffer_read_index++];
                        // Wraps the read index to the start of the buffer: with a buffer size of
                        // N, index N becomes 0.
                        receive_buffer_read_index = receive_buffer_read_index % CommunicationType.RECEIVE_BUFFER_SIZE;
                        switch (incoming_packet_state)
                        {
                            // Bytes before a preamble are dropped one at a time, so the parser
                            // resynchronises after noise or a broken frame.
                            case 0:
                                //validate start packet
                                if (new_byte == API_MSG_PREAMBLE)
                                {
                                    incoming_packet[0] = new_byte;
                                    incoming_packet_state = 1;
                                }
                                break;
                            case 1:
                                incoming_packet_state = 2;
                                incoming_packet[1] = new_byte;
                                // The next byte, the device type, is stored at index 2 by state 2,
                                // which then moves the index to 3.
                                index = 2;
                                break;
                            case 2:
                                incoming_packet[2] = new_byte;
                                switch (new_byte)
                                {
                                    case (byte)GlobalVariables.Device_types.Eth_eeprom_simulator:
                                    case (byte)GlobalVariables.Device_types.Debug:
                                    case (byte)GlobalVariables.Device_types.Debug_data:
                                    case (byte)GlobalVariables.Device_types.Robot:
                                    case (byte)GlobalVariables.Device_types.Robot_wifi:
                                    case (byte)GlobalVariables.Device_types.Robot_ble:
                                        {
                                            index++;
                                            incoming_packet_state = 3;
                                        }
                                        break;
                                    // An unknown device type discards the partial frame, and
                                    // scanning resumes at the next preamble.
                                    default:
                                        incoming_packet_state = 0;
                                        break;
                                }
                                break;
                            case 3:
                                // index is a byte. Stopping at 255 keeps it from wrapping to 0 and
                                // keeps every write inside incoming_packet. A frame whose stated
                                // length the index never reaches is dropped here.
                                if (index < 255)
                                { //check buffer overflow
                                    incoming_packet[index] = new_byte;
                                    index++;
                                    if (index == incoming_packet[1])
                                    {//if we reached the lenght of the message, end of packet
                                        incoming_packet_state = 0;
                                        index = 0;
                                        // The same array is reused for the next frame, so a
                                        // handler has to copy out anything it keeps before it
                                        // returns.
                                        Analyze_incoming_communication_packet(incoming_packet);
                                        // Clears wake-ups that arrived while the frame was
                                        // handled. Bytes still in the buffer are drained by the
                                        // inner loop regardless.
                                        Robot_communication_device.Incoming_byte_auto_reset_event.Reset();
                                    }
                                }
                                else
                                {
                                    Robot_communication_device.Incoming_byte_auto_reset_event.Reset();
                                    incoming_packet_state = 0;
                                    index = 0;
                                }
                                break;
                            default:
                                incoming_packet_state = 0;
                                index = 0;
                                break;
                        }
                    }

                }
            }
            // Passes the wake-up on, so a signal consumed by this exiting thread is not lost for
            // the thread that replaced it.
            Robot_communication_device.Incoming_byte_auto_reset_event.Set();
        }

        /// <summary>
        /// Runs on the sender thread. Each queue signal wakes it to drain the queue in priority
        /// order and write each frame to the link. A frame is dropped without a retry when the link
        /// is closed or when the frame is shorter than its length byte says.
        /// </summary>
        public override void Outgoing_communication_handler()
        {
            while (outgoing_communication_handler_thread == Thread.CurrentThread)
            {
                outgoing_packets_queue.m_outgoing_communication_auto_reset_event.WaitOne();
                int count = outgoing_packets_queue.Count;
                while (count > 0)
                {
                    int index = outgoing_packets_queue.Index_get_by_priority();
                    // An index outside the current count ends this pass, and the loop waits for
                    // the next signal.
                    if (!(index >= 0 && index <= count - 1))
                    {
                        break;
                    }

                    // An expired item is removed unsent, and the next item by priority is taken in
                    // its place.
                    if (outgoing_packets_queue.Item_is_timeout(index))
                    {
                        outgoing_packets_queue.Dequeue(index);
                        index = outgoing_packets_queue.Index_get_by_priority();
                    }

                    byte[] packet = null;
                    var outgoing_packet_item = outgoing_packets_queue.Dequeue(index);
                    if (outgoing_packet_item != null) packet = outgoing_packet_item.Values;

                    if (packet != null)
                    {
                        // Needs two bytes to read the length and at least as many bytes as the
                        // length byte states. Exactly packet[1] bytes are written, so any bytes
                        // past that are not sent.
                        if ((packet.Count() > 1) && (packet.Count() >= packet[1])) // packet length must be greater than 2 (start byte + message lenth)
                        {
                            if (Robot_communication_device.Is_open())
                            {
                                Robot_communication_device.Write(packet, 0, packet[1]);
                            }
                        }
                    }

                    count = outgoing_packets_queue.Count;
                }
            }
            // Passes the signal on so that the sender thread now stored in the static field still
            // wakes.
            outgoing_packets_queue.m_outgoing_communication_auto_reset_event.Set();
        }

        /// <summary>
        /// Queues a finished frame for the sender thread and returns at once, along with the
        /// device's current port object. Nothing here waits for the frame to be written.
        /// </summary>
        public void Robot_packet_send(byte[] outgoing_packet)
        {
            object port = Robot_communication_device.Communication_port;
            outgoing_packets_queue.Enqueue(outgoing_packet, ref port, 5, 1);
        }

        /// <summary>
        /// Tries the mutex for 5 ms. False means it was not obtained, and Mutex_unlock must not be
        /// called then, because ReleaseMutex throws for a mutex the thread does not own.
        /// </summary>
        public Boolean Mutex_lock(Mutex mutex)
        {
            return mutex.WaitOne(5) ? true : false;
        }
        public void Mutex_unlock(Mutex mutex)
        {
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Probes each RobotType except None by sending a configuration request and waiting for
        /// Update_robot_configuration to set Find_robot_auto_reset_event. On a serial link the port
        /// is set up for each type and opened before the probe, and closed after a miss. On an HTTP
        /// link the request is resent with a 200 ms pause after each miss, and BLE is not probed.
        /// The first accepted reply returns its own type byte, which can differ from the type being
        /// probed; None means no reply came.
        /// </summary>
        public RobotType Find_robot(string port)
        {
            Robot_communication_device.Discard_in_buffer();
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            foreach (RobotType robot_type in Enum.GetValues(typeof(RobotType)))
            {
                if (robot_type != RobotType.None)
                {
                    //check robot type 
                    try
                    {
                        switch (Robot_connection_type)
                        {
                            case ConnectionType.Serial_port:
                                {
                                    bool open_port_success = true;
                                    bool update_port_parameters = Robot_communication_device.Update_port_parameters(port, DeviceType.Robot, robot_type);
                                    open_port_success = Robot_communication_device.Open(5);
                                    stopwatch.Restart();
                                    // Reset before sending, so a signal left over from an earlier
                                    // reply cannot pass for this probe's answer.
                                    Find_robot_auto_reset_event.Reset();
                                    Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Robot_configuration")));
                                    if (Find_robot_auto_reset_event.WaitOne(Robot_communication_device.Robot_get_configuration_wait_time))
                                    {
                                        stopwatch.Stop();
                                        Manager.Add_line_to_log_file("Found Robot", "Robot type - " + robot_type.ToString() + ", Found in " + stopwatch.ElapsedMilliseconds + " MilSec");
                                        return found_robot;
                                    }
                                    Robot_communication_device.Close("Find_robot");
                                }
                                break;
                            case ConnectionType.Http_client:
                                {
                                    Find_robot_auto_reset_event.Reset();
                                    Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Robot_configuration")));
                                    if (Find_robot_auto_reset_event.WaitOne(Robot_communication_device.Robot_get_configuration_wait_time))
                                    {
                                        return found_robot;
                                    }
                                    Thread.Sleep(200);
                                }
                                break;
                            case ConnectionType.Ble:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex is UnauthorizedAccessException)
                        {
                            Robot_communication_device.Add_new_locked_comport(port);
                        }
                        Manager.Catch_exception(ex, "Find_robot");
                        Robot_communication_device.Close("Find_robot");
                        continue;
                    }
                }
            }
            return RobotType.None;
        }

        /// <summary>
        /// Checks and dispatches one complete frame. A frame is accepted only with 0xAA first, a
        /// nonzero length and a matching checksum at index length-1; otherwise fail is incremented.
        /// Debug frames reach the debug parser only while a robot is connected with debug enabled,
        /// and a Robot_ble frame only signals the BLE event. Robot frames signal the UART event and
        /// are dispatched by the message name for byte 3; then Api_params_returned is set and bytes
        /// 4 and 5 are stored as that message's packet id.
        /// </summary>
        public virtual void Analyze_incoming_communication_packet(byte[] incoming_packet)
        {
            try
            {
                if ((incoming_packet[0] == 0xAA) && (incoming_packet[1] > 0) &&
                    (incoming_packet[incoming_packet[1] - 1] == GlobalFunctions.Check_sum(incoming_packet, incoming_packet[1])))
                {
                    int device_src = incoming_packet[2];
                    int[] packet_id = new int[2];
                    if (incoming_packet[1] > 5)
                    {
                        packet_id[0] = incoming_packet[4];
                        packet_id[1] = incoming_packet[5];
                    }
                    switch ((Device_types)device_src)
                    {
                        case Device_types.Debug:
                        case Device_types.Debug_data:
                            {
                                if (Manager.Robot_info.Is_connected && Manager.Get_robot_debug_enable())
                                {
                                    Analyze_incoming_communication_packet_debug(incoming_packet);
                                }
                            }
                            break;
                        case Device_types.Robot_ble:
                            ble_connection_type.Set();
                            break;
                        case Device_types.Robot:
                            {
                                uart_connection_type.Set();
                                int message_id = incoming_packet[3];
                                var key = Manager.Get_robot_api_message_id(message_id);
                                switch (key)
                                {
                                    case "A2d":
                                        Analyze_incoming_a2d_message(incoming_packet);
                                        break;
                                    case "Telemetry":
                                        Analyze_incoming_telemetry_message(incoming_packet);
                                        break;
                                    case "Bit":
                                        Analyze_incoming_bit_message(incoming_packet);
                                        break;
                                    case "Acknowledge":
                                        Analyze_incoming_acknowledge_message(incoming_packet);
                                        break;
                                    case "Eeprom_param_get_default":
                                    case "Eeprom_param_get":
                                        Analyze_incoming_eeprom_param_get_message(incoming_packet, message_id);
                                        break;
                                    case "eeprom_default_params_get":
                                    case "eeprom_params_get":
                                    case "external_data":
                                    case "eeprom_params_get_1":
                                        Analyze_incoming_eeprom_params_get_message(incoming_packet, message_id);
                                        break;
                                    case "Robot_configuration":
                                        // A configuration reply also releases the acknowledge
                                        // event, which ends waits in Wait_for_acknowledge and
                                        // Robot_set_eeprom_string.
                                        Acknowledge_recived_auto_reset_event.Set();
                                        Update_robot_configuration(incoming_packet);
                                        break;
                                    // A remote-control reply changes nothing here but still
                                    // reaches the common bookkeeping after the switch.
                                    case "remote_control":
                                        break;
                                    case "Eeprom_string_get":
                                        Analyze_incoming_eeprom_string_get_message(incoming_packet);
                                        break;
                                    case "Miscellaneous":
                                        Analyze_incoming_miscellaneous_message(incoming_packet);
                                        break;
                                    case "special_information":
                                        Analyze_incoming_special_information_message(incoming_packet);
                                        break;
                                    case "rom_memory_test":
                                        Analyze_incoming_rom_memory_test_message(incoming_packet);
                                        break;
                                    case "user_message":
                                        if (Manager.Robot_info.Robot_type != RobotType.None)
                                            Analyze_incoming_user_message(incoming_packet);
                                        break;
                                    // Unknown names return before the bookkeeping, so
                                    // Api_params_returned stays unset and Response_info is left as
                                    // it was.
                                    default:
                                        return;
                                }
                                // Reached for every named message, including user_message frames
                                // that were skipped because no robot type is set yet.
                                Manager.Api_params_returned.Set();
                                Response_info[message_id].packet_id[0] = incoming_packet[4];
                                Response_info[message_id].packet_id[1] = incoming_packet[5];
                            }
                            break;
                    }
                }
                else
                {
                    fail++;
                }
            }

            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Analyze_incoming_communication_packet", error_description: "Analyze incoming communication packet ");
            }
        }

        /// <summary>
        /// Byte 6 gives the number of readings. Each reading is an unsigned 16-bit value from byte
        /// 7 on, stored from slot 0 up. Example: a count of 3 reads bytes 7-8, 9-10 and 11-12 into
        /// slots 0, 1 and 2.
        /// </summary>
        public virtual void Analyze_incoming_a2d_message(byte[] incoming_packet)
        {
            int num_of_a2d_values = incoming_packet[6];
            for (int i = 0; i < num_of_a2d_values; i++)
            {
                Response_info[Manager.Get_robot_api_message_id("A2d")].api_parameters[i].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7 + (i * 2));
            }
        }
        /// <summary>
        /// Decodes a block of 4-byte EEPROM values, but only when bytes 4 and 5 match the ids of
        /// the last randomly numbered request; any such send in between replaces the expected ids.
        /// Slot 0 gets the count (length-7)/4, and slots 1 and up get the values from byte 6 in
        /// steps of 4. Example: a length of 15 gives a count of 2, with values at bytes 6 and 10;
        /// 14 is past the bound of 10, so the loop stops.
        /// </summary>
        public virtual void Analyze_incoming_eeprom_params_get_message(byte[] incoming_packet, int message_id)
        {
            if ((incoming_packet[4] == Packet_id_1) &&
                (incoming_packet[5] == Packet_id_2))
            {
                int param_id = 1;
                Response_info[message_id].api_parameters[0].parameter = (incoming_packet[1] - 7) / 4;
                for (int index = 6; index <= (incoming_packet[1] - 5); index += 4)
                {
                    Response_info[message_id].api_parameters[param_id].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, index);
                    param_id++;
                }
                Eeprom_params_received.Set();
            }
        }
        /// <summary>
        /// Does nothing in the base class. It is virtual, so a subclass can decode BIT results.
        /// </summary>
        public virtual void Analyze_incoming_bit_message(byte[] incoming_packet)
        {

        }

        /// <summary>
        /// A telemetry frame: each field of Telemetry_data_dictionary starts at the frame offset the
        /// dictionary gives and runs to the next field (the last one to the checksum), big-endian.
        /// Headings, accelerometer, tilt angles and phase shifts are signed, as are 4-byte fields.
        /// Fields beyond a shorter frame (older firmware) keep their last value.
        /// </summary>
        public virtual void Analyze_incoming_telemetry_message(byte[] incoming_packet)
        {
            var parameters = Response_info[Manager.Get_robot_api_message_id("Telemetry")].api_parameters;
            // Sorting by offset lets each field's width come from where the next field starts.
            // Example: fields at 6, 8 and 12 in a frame of length 17 (checksum at 16) read 2, 4
            // and 4 bytes. With a length of 13, the field at 12 has a width of 0 and is skipped.
            var fields = GlobalVariables.Telemetry_data_dictionary.OrderBy(field => field.Value).ToList();
            int checksum_index = incoming_packet[1] - 1;
            for (int i = 0; i < fields.Count; i++)
            {
                // Values are stored in the slot numbered by the field's frame offset, not by its
                // position in the sorted list.
                int offset = fields[i].Value;
                int width = (i + 1 < fields.Count ? fields[i + 1].Value : checksum_index) - offset;
                if (offset + width > checksum_index || width <= 0)
                    continue;
                string name = fields[i].Key;
                bool signed = name.Contains("heading") || name.Contains("accelerometer") || name.Contains("tilt_angle") || name.Contains("phase_shift");
                if (width == 1)
                    parameters[offset].parameter = incoming_packet[offset];
                else if (width == 2)
                    parameters[offset].parameter = signed ? GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, offset)) : GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, offset);
                else
                    parameters[offset].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, offset);
            }
        }
        /// <summary>
        /// Stores the received packet ids in slots 0 and 1 whatever they are. The acknowledge event
        /// is signaled only when they equal the last random ids sent.
        /// </summary>
        public virtual void Analyze_incoming_acknowledge_message(byte[] incoming_packet)
        {
            Response_info[Manager.Get_robot_api_message_id("Acknowledge")].api_parameters[0].parameter = incoming_packet[4];
            Response_info[Manager.Get_robot_api_message_id("Acknowledge")].api_parameters[1].parameter = incoming_packet[5];
            if ((incoming_packet[4] == Packet_id_1) && (incoming_packet[5] == Packet_id_2))
            {
                Acknowledge_recived_auto_reset_event.Set(); // set the flag that we got the acknowledge packet!
            }
        }
        /// <summary>
        /// Stores the 4-byte value at byte 6 under Requested_eeprom_param_index, the id of the most
        /// recent single-parameter request, because the reply is matched neither by id nor by
        /// packet ids. It also copies the value to Requested_eeprom_param_value and signals
        /// Eeprom_params_received.
        /// </summary>
        public virtual void Analyze_incoming_eeprom_param_get_message(byte[] incoming_packet, int message_id)
        {
            Response_info[message_id].api_parameters[Requested_eeprom_param_index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, 6);
            Requested_eeprom_param_value = (int)(GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, 6));
            Eeprom_params_received.Set();
        }

        public virtual void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            // The string is stored under the id the robot names in byte 5, so a late reply to an
            // earlier request lands in its own slot. The id is kept apart from Received_string_id,
            // which a new request clears meanwhile, and is published once the string is stored.
            int string_id = incoming_packet[5];
            try
            {
                Response_info[Manager.Get_robot_api_message_id("Eeprom_string_get")].api_parameters[string_id].parameter_string = string.Empty;
                // Example: a length of 12 gives 5 characters from bytes 6 to 10, with byte 11 as
                // the checksum. Each byte becomes one char with the same code, so bytes above 127
                // map to Latin-1 characters.
                int complate_string_size = incoming_packet[1] - 7;//- 7 refer to : start byte, length, dst, src, message id ,attachment if exists and chack sum
                for (int i = 0; i < complate_string_size; i++)
                {
                    Response_info[Manager.Get_robot_api_message_id("Eeprom_string_get")].api_parameters[string_id].parameter_string += Convert.ToChar(incoming_packet[6 + i]);
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Analyze_incoming_eeprom_string_get_message");
            }
            // Set even after a failure, so a waiter sees the id together with whatever part of the
            // string was stored.
            Received_string_id = string_id;
        }

        /// <summary>
        /// A robot's Miscellaneous reply: the subtype (u16 at 6) goes to slot 0 and its value
        /// (u16 at 8, e.g. the last EEPROM parameter id) to slot eeprom_param_number.
        /// </summary>
        public virtual void Analyze_incoming_miscellaneous_message(byte[] incoming_packet)
        {
            // Eleven bytes is the smallest frame that holds both 16-bit values at bytes 6-9 plus
            // the checksum at 10. Shorter frames leave both slots unchanged.
            if (incoming_packet[1] < 11)
                return;
            var parameters = Response_info[Manager.Get_robot_api_message_id("Miscellaneous")].api_parameters;
            parameters[0].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
            parameters[Manager.Get_index_of_enum_value("MiscellaneousEepromParameterType", "eeprom_param_number")].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
        }

        /// <summary>
        /// Byte 6 holds the sign encoding. The value count is (length-8)/2, and each value is a
        /// signed 16-bit number read from byte 7 on and stored from slot 2. Example: a length of 14
        /// gives 3 values at bytes 7, 9 and 11, with the checksum at 13.
        /// </summary>
        public virtual void Analyze_incoming_special_information_message(byte[] incoming_packet)
        {
            int values = (incoming_packet[1] - 8) / 2; // check if number of values is as inspected
            Response_info[Manager.Get_robot_api_message_id("special_information")].api_parameters[0].parameter = incoming_packet[6]; //sign encoding type
            Response_info[Manager.Get_robot_api_message_id("special_information")].api_parameters[1].parameter = values; //number of values

            for (int i = 0; i < values; i++)
            {
                Response_info[Manager.Get_robot_api_message_id("special_information")].api_parameters[2 + i].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7 + (i * 2)));
            }

        }
        /// <summary>
        /// A CRC of zero is ignored, which leaves a waiter in Robot_get_rom_crc to time out. A
        /// nonzero CRC is stored in slot 0, and the ROM CRC event is set after a 50 ms pause.
        /// </summary>
        public virtual void Analyze_incoming_rom_memory_test_message(byte[] incoming_packet)
        {
            if (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) != 0)
            {
                Response_info[Manager.Get_robot_api_message_id("rom_memory_test")].api_parameters[0].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
                Thread.Sleep(50);
                Get_rom_crc_reset_event.Set();
            }
        }

        /// <summary>
        /// Byte 4 is a bitmap read bit by bit. Bit 0 is a user message with its id in the 16-bit
        /// value at byte 5, not looked up for RS robots. Bit 1 is a system failure with its id at
        /// byte 9, which also stops the running test. Bit 2 is a stop reason with its id at byte 7,
        /// used only when the failure id at byte 9 is zero. Each id is looked up in
        /// Robot_user_messages for the current robot type and sent as a notification when found.
        /// </summary>
        public virtual void Analyze_incoming_user_message(byte[] incoming_packet)
        {
            RobotUserMessageType found_message;
            string message_string = string.Empty;
            long bitmap_mask = 0x0001;
            int num_of_bits = 3;
            if (incoming_packet[4] == 0 || (int)Manager.Robot_info.Robot_type == 0) return;
            if (Manager.Robot_info.Robot_type == RobotType.RK_robot) return;
            for (int i = 0; i < num_of_bits; i++)
            {
                //Message//
                if ((i == 0) && ((incoming_packet[4] & bitmap_mask) != 0))
                {
                    if (Manager.Robot_info.Robot_type != RobotType.RS_robot)
                    {
                        found_message = Robot_user_messages.Find(message => message.Message_type == 0 && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 5));
                        if (found_message != null)
                        {
                            message_string = found_message.Message;
                            Manager.Send_robot_message_Notification(message_string, RobotMessageType.User_message);
                        }
                    }
                }
                //System Failure//
                else if ((i == 1) && ((incoming_packet[4] & bitmap_mask) != 0))
                {
                    found_message = Robot_user_messages.Find(message => message.Message_type == RobotMessageType.System_failure && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9));
                    if (found_message != null)
                    {
                        message_string = found_message.Message;
                        Manager.Send_robot_message_Notification(message_string, RobotMessageType.System_failure);
                        Manager.Stop_test_by_system_failure(message_string);
                    }
                }
                //Stop Reason//
                else if ((i == 2) && ((incoming_packet[4] & bitmap_mask) != 0) && (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9) == 0))
                {
                    found_message = Robot_user_messages.Find(message => message.Message_type == RobotMessageType.Stop_reason && message.Robot_type == Manager.Robot_info.Robot_type && message.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7));
                    if (found_message != null)
                    {
                        message_string = found_message.Message;
                        Manager.Send_robot_message_Notification(message_string, RobotMessageType.Stop_reason);
                    }
                }
                // Example: a bitmap of 0b101 reports a user message, and also a stop reason when
                // bytes 9-10 hold zero.
                bitmap_mask = bitmap_mask << 1;
            }
        }

        /// <summary>
        /// Turns debug frames into text, structured rows and graph points, publishes a DebugEvent,
        /// and appends to the debug text and Excel files. Debug frames carry UTF-8 text from byte 3
        /// up to the byte before the checksum. Debug_data frames carry a value type in byte 3 and
        /// the values from byte 4 on.
        /// </summary>
        public void Analyze_incoming_communication_packet_debug(byte[] incoming_packet)
        {
            try
            {
                debug_raw_data = string.Empty;
                string temp_debug_text = string.Empty;
                List<string> debug_data = new List<string>();
                System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();

                Debug_info = null;
                string debug_to_view = null;
                string time_stamp = DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff");
                switch (incoming_packet[2])
                {
                    case (byte)GlobalVariables.Device_types.Debug:
                        temp_debug_text += Environment.NewLine;
                        // The decoded span is the length minus the 3 header bytes and the
                        // checksum: a length of 10 decodes bytes 3 to 8.
                        temp_debug_text += utf8.GetString(incoming_packet, 3, incoming_packet[1] - 3 - 1);
                        if ((Debug_Raw_data_filter != string.Empty) && (!temp_debug_text.StartsWith(Debug_Raw_data_filter)))
                            debug_raw_data = string.Empty;
                        else
                        {
                            debug_raw_data = temp_debug_text;
                            if (!debug_raw_data.EndsWith(Environment.NewLine))
                            {
                                debug_raw_data += Environment.NewLine;
                            }
                        }
                        Manager.Publish(new Server.Events.DebugEvent(debug_raw_data, null, DateTime.Now, true, null));
                        break;
                    case (byte)GlobalVariables.Device_types.Debug_data:
                        switch (incoming_packet[3])
                        {
                            case (int)GlobalVariables.DebugTypeIndex.Signed_byte: //Signed Byte
                                // Signed bytes come from bytes 4 to length-2. Example: a length of
                                // 10 gives 5 values from bytes 4 to 8.
                                for (int index = 1; index <= (incoming_packet[1] - 3 - 2); index++)
                                {
                                    debug_data.Add(GlobalFunctions.Convert_ubyte_to_sbyte(incoming_packet[3 + index]).ToString());
                                }
                                break;
                            case (int)GlobalVariables.DebugTypeIndex.Signed_short: //Signed Short
                                for (int index = 1; index <= (incoming_packet[1] - 3 - 2); index += 2)
                                {
                                    byte[] short_param = new byte[2] { incoming_packet[3 + index], incoming_packet[3 + index + 1] };
                                    debug_data.Add(GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(short_param, 0)).ToString());
                                }
                                break;
                            case (int)GlobalVariables.DebugTypeIndex.Signed_long: //Signed Long
                                for (int index = 1; index <= (incoming_packet[1] - 3 - 2); index += 4)
                                {
                                    byte[] long_param = new byte[4] { incoming_packet[3 + index],
                                                                      incoming_packet[3 + index + 1],
                                                                      incoming_packet[3 + index + 2],
                                                                      incoming_packet[3 + index + 3]};
                                    debug_data.Add(GlobalFunctions.Convert_ulong_to_slong(GlobalFunctions.Convert_byte_array_to_ulong_value(long_param, 0)).ToString());
                                }
                                break;

                        }
                        // Adds a shown flag for each column not seen before, so every value has a
                        // flag before the loop below indexes the filter.
                        if (Debug_Raw_data_index_filter.Count() < debug_data.Count())
                        {
                            for (int i = Debug_Raw_data_index_filter.Count(); i < debug_data.Count(); i++)
                            {
                                Debug_Raw_data_index_filter.Add(true);
                            }
                        }
                        // temp_debug_text keeps every value for the text file and the prefix
                        // filter. debug_raw_data keeps only the columns whose flag is set.
                        for (int index = 0; index < debug_data.Count(); index++)
                        {
                            temp_debug_text += debug_data[index] + " ";
                            if (Debug_Raw_data_index_filter[index])
                            {
                                debug_raw_data += debug_data[index];
                                if (!(index == (debug_data.Count() - 1)))
                                    debug_raw_data += " ";
                            }
                        }
                        if ((Debug_Raw_data_filter != string.Empty) && (!temp_debug_text.StartsWith(Debug_Raw_data_filter)))
                            debug_raw_data = string.Empty;
                        else if (debug_raw_data != string.Empty)
                        {
                            if (Add_timestamp)
                                debug_raw_data += " - " + time_stamp;
                            debug_raw_data += Environment.NewLine;
                        }

                        // A structured view needs at least two values. Rows with prefix 100 are
                        // looked up by prefix, debug id (value 1) and row number (value 2), and
                        // their fields start at value 3. Other prefixes match on the prefix alone,
                        // with fields starting at value 2. Any failure here, such as too few
                        // values or a non-numeric field, is swallowed and keeps whatever was built
                        // up to that point.
                        if ((Debug_selection_enable || Debug_graph_enable) && debug_data.Count() > 1)
                        {
                            try
                            {
                                Debug_info = new DebugInfoType();
                                Debug_graph_parameters = new List<DebugGraphParameterType>();

                                int debug_type_number;
                                int.TryParse(debug_data[1], out debug_type_number);
                                int debug_row;
                                int.TryParse(debug_data[2], out debug_row);

                                string debug_prefix = debug_data[0];
                                int size;
                                if (debug_prefix == "100")
                                {
                                    size = 3;
                                    Debug_info = Debug_info_Table.Find(recived_debug => recived_debug.Robot_type == Manager.Robot_info.Robot_type &&
                                                                                recived_debug.Debug_id == debug_type_number &&
                                                                                recived_debug.Row_prefix == debug_prefix &&
                                                                                recived_debug.Debug_row_number == debug_row);
                                }
                                else
                                {
                                    size = 2;
                                    Debug_info = Debug_info_Table.Find(recived_debug => recived_debug.Robot_type == Manager.Robot_info.Robot_type &&
                                                                                recived_debug.Row_prefix == debug_prefix);
                                }
                                // The entry found in Debug_info_Table is updated in place, so its
                                // values stay there until the next matching row overwrites them.
                                if (Debug_info != null)
                                {
                                    Debug_info.Time_stamp = time_stamp;
                                    for (int i = 0; i < Debug_info.Debug_data.Count - 1; i++)
                                    {
                                        Debug_info.Debug_data[i].Value = debug_data[i + size];
                                        if (Debug_info.Debug_data[i].Show_param)
                                        {
                                            debug_to_view += Debug_info.Debug_data[i].Name + ": " + Debug_info.Debug_data[i].Value + Environment.NewLine;
                                            if (Debug_graph_enable)
                                                Debug_graph_parameters.Add(new DebugGraphParameterType(Debug_info.Debug_data[i].Name,
                                                                            new DebugGraphParameterType.GraphValueType(DateTime.Now, double.Parse(Debug_info.Debug_data[i].Value))));
                                        }
                                    }
                                    if (debug_to_view != null)
                                    {
                                        if (Add_timestamp)
                                            debug_to_view = Debug_info.Debug_gruop_name + " - " + Debug_info.Time_stamp + Environment.NewLine + debug_to_view + Environment.NewLine;
                                        else
                                            debug_to_view = Debug_info.Debug_gruop_name + Environment.NewLine + debug_to_view + Environment.NewLine;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Published even when both texts are empty, together with this row's graph
                        // points.
                        Manager.Publish(new Server.Events.DebugEvent(debug_raw_data, debug_to_view, DateTime.Now, false, Debug_graph_parameters));
                        break;
                }
                // Runs for both frame types. Debug_info is null for text frames and when no table
                // entry matched.
                Manager.Add_debug_row_to_text_file(debug_raw_data, temp_debug_text);
                Manager.Add_new_debug_line_to_excel_file(Debug_info);
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Analyze_incoming_communication_packet_debug");
            }

        }
        /// <summary>
        /// What the RS and RC constructors do, from the runtime class's own nested enums: one
        /// Response_info entry per message id, and new telemetry, EEPROM string, A2D, EEPROM
        /// parameter and user-setting tables.
        /// </summary>
        protected void Build_family_tables()
        {
            GlobalVariables.Telemetry_data_dictionary = new Dictionary<string, int>();
            GlobalVariables.Eeprom_string_dictionary = new Dictionary<string, int>();
            GlobalVariables.Analog_data_dictionary = new Dictionary<string, int>();
            GlobalVariables.User_settings_dictionary = new List<UserSettingType>();
            GlobalVariables.Eeprom_param_values = new List<APIEepromParameterType>();

            // Adds one entry for each id from 0 to the largest ApiMessageId, gaps included, so the
            // list can be indexed directly by message id. Example: ids 0, 3 and 7 add eight
            // entries. Each dictionary below maps an enum member's name to its value.
            for (int id = 0; id <= Get_nested_enum_names("ApiMessageId").Keys.Max(); id++)
                Response_info.Add(new ResponseInfoType { api_message_id = id });
            foreach (var ep in Get_nested_enum_names("TelemetryIndex"))
                GlobalVariables.Telemetry_data_dictionary.Add(ep.Value, ep.Key);
            foreach (var ep in Get_nested_enum_names("EepromStringId"))
                GlobalVariables.Eeprom_string_dictionary.Add(ep.Value, ep.Key);
            foreach (var ep in Get_nested_enum_names("A2dType"))
                GlobalVariables.Analog_data_dictionary.Add(ep.Value, ep.Key);
            foreach (var ep in Get_nested_enum_names("EepromParameterId"))
                GlobalVariables.Eeprom_param_values.Add(new APIEepromParameterType(ep.Value, ep.Key));
            foreach (var ep in Get_nested_enum_names("UserSettingEepromNames"))
                GlobalVariables.User_settings_dictionary.Add(new UserSettingType(ep.Key, ep.Value, 0));
        }

        /// <summary>
        /// The value of an EEPROM parameter as last read from the robot (-1 when it has none).
        /// </summary>
        protected static long Eeprom_value(int id)
        {
            return GlobalFunctions.Get_eeprom_value_by_id(id, GlobalVariables.Eeprom_param_values);
        }

        /// <summary>
        /// The lawn-options table: one row per zone, its name first, then one cell per column id
        /// block (zone z at id + z). The first block is the active flag, the second the area band.
        /// </summary>
        protected DataTable Lawn_options_table(int[] zone_column_ids)
        {
            DataTable table = GlobalFunctions.Get_table_with_columns(Lawn_options_table_columns);
            for (int zone = 0; zone < GlobalVariables.ZONE_ALL_ZONE_NUMBER; zone++)
            {
                DataRow row = table.NewRow();
                row[0] = GlobalVariables.Zone_name[zone];
                for (int column = 0; column < zone_column_ids.Length; column++)
                {
                    // Example: with column ids {100, 120}, zone 2 reads parameter 102 as its
                    // active flag and parameter 122 as its area band.
                    long value = Eeprom_value(zone_column_ids[column] + zone);
                    if (column == 0)
                        row[column + 1] = value == GlobalVariables.ACTIVE_ZONE_NOT_SET_VALUE ? "Not Set" : value == 1 ? "Active" : "Inactive";
                    else if (column == 1)
                        row[column + 1] = Convert_area_robot_to_pc(value);
                    else
                        row[column + 1] = value.ToString();
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Minutes since midnight as a time of day; the not-set marker gives zero.
        /// </summary>
        protected static TimeSpan Minutes_to_time(long minutes)
        {
            // Example: 90 gives 01:30. Negative values, and values from TIME_MINUTE_IN_DAY up,
            // give zero.
            return minutes < 0 || minutes >= GlobalVariables.TIME_MINUTE_IN_DAY ? TimeSpan.Zero : TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Writes each parameter; true only when every write was read back.
        /// </summary>
        protected bool Write_eeprom_values(Dictionary<int, long> values)
        {
            bool result = true;
            foreach (var value in values)
                result &= Update_eeprom(value.Key, value.Value);
            return result;
        }

        /// <summary>
        /// Maps an area band index to its display name in feet or meters, following the user
        /// setting. An index out of range shows the first name.
        /// </summary>
        public string Convert_area_robot_to_pc(long area)
        {
            string[] zone_area_name;
            if (Properties.Settings.Default.distance_format_feet)
            {
                zone_area_name = Zone_area_name_in_feet;
            }
            else
            {
                zone_area_name = Zone_area_name_in_meters;
            }
            if (area >= 0 && (area < zone_area_name.Length))
                return zone_area_name[area];
            else
                return zone_area_name[0];
        }

        /// <summary>
        /// The base versions of these table and lawn-options members return null or false.
        /// </summary>
        public virtual DataTable Get_lawn_options_table()
        {
            return null;
        }

        public virtual DataTable Get_operation_events_log_table()
        {
            return null;
        }
        public virtual DataTable Get_battery_run_time_log_table()
        {
            return null;
        }

        public virtual LawnOptionsInfo Get_lawn_options_info()
        {
            return null;
        }

        public virtual LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            return null;
        }

        public virtual bool Send_lawn_options_info(LawnOptionsInfo lawn_options_info)
        {
            return false;
        }

        public virtual bool Send_lawn_options_info(LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            return false;
        }

        /// <summary>
        /// Accepts a configuration reply only when byte 4 is a nonzero, defined RobotType and the
        /// 16-bit release id at byte 6 is nonzero. Byte 5 then becomes the software configuration
        /// id and byte 8 the mainboard version. found_robot takes byte 4, and the find event
        /// releases Find_robot or Robot_get_configuration. The family_type slot is filled from
        /// Manager.Robot_info.Robot_type as it stands at that moment.
        /// </summary>
        public virtual void Update_robot_configuration(byte[] incoming_packet)
        {
            if (incoming_packet[4] != 0 && Enum.IsDefined(typeof(GlobalVariables.RobotType), (int)incoming_packet[4]) &&
                GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) != 0)   //software release id
            {
                Manager.Robot_info.Software_configuration_id = incoming_packet[5];  //software config id
                Manager.Robot_info.Software_release_id = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
                Manager.Robot_info.Mainboard_version = incoming_packet[8];
                Response_info[Manager.Get_robot_api_message_id("Robot_configuration")].api_parameters[(int)RobotConfigurationParameters.family_type].parameter = (int)Manager.Robot_info.Robot_type;
                Response_info[Manager.Get_robot_api_message_id("Robot_configuration")].api_parameters[(int)RobotConfigurationParameters.software_configuration_id].parameter = Manager.Robot_info.Software_configuration_id;
                Response_info[Manager.Get_robot_api_message_id("Robot_configuration")].api_parameters[(int)RobotConfigurationParameters.software_version_release_id].parameter = Manager.Robot_info.Software_release_id;
                Response_info[Manager.Get_robot_api_message_id("Robot_configuration")].api_parameters[(int)RobotConfigurationParameters.mainboard_version].parameter = Manager.Robot_info.Mainboard_version;
                found_robot = (RobotType)incoming_packet[4];
                Find_robot_auto_reset_event.Set();
            }
        }

        /// <summary>
        /// Builds one frame: 0xAA, a length byte filled in last, device type Robot, the message id,
        /// two packet ids, a payload chosen by message name, and a checksum. When both ids are zero
        /// and the message id is neither 22 nor 15, fresh random ids are drawn and kept in
        /// Packet_id_1/2 for matching replies. Ids passed in explicitly are sent as given and leave
        /// those fields unchanged.
        /// </summary>
        public virtual byte[] Robot_prepare_packet_to_send(int message_id, byte packet_id1 = 0, byte packet_id2 = 0, List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0)
        {
            if (packet_id1 == 0 && packet_id2 == 0 && message_id != 22 && message_id != 15)
            {
                Random rnd = new Random();
                byte[] b = new byte[2];
                rnd.NextBytes(b);
                Packet_id_1 = b[0];
                Packet_id_2 = b[1];
                packet_id1 = Packet_id_1;
                packet_id2 = Packet_id_2;
            }

            List<byte> packet = new List<byte>();
            packet.Add(0xAA);
            packet.Add(0);
            packet.Add((byte)GlobalVariables.Device_types.Robot);
            packet.Add((byte)message_id);
            packet.Add(packet_id1);
            packet.Add(packet_id2);
            var key = Manager.Get_robot_api_message_id(message_id);
            switch (key)
            {
                case "Telemetry":
                case "Robot_configuration":
                case "Reset":
                case "Final_test_enable":
                case "rom_memory_test":
                case "Charge_prepare":
                case "user_message":
                    break;
                case "A2d":
                    packet.Add(0xff);
                    break;
                case "special_information":
                    packet.Add((byte)parameter_id);
                    break;
                case "Bit":
                case "Factory_default":
                    packet.AddRange(parameters);
                    break;
                // Payload is the id from Convert_short_value_to_byte_array followed by the bitmap.
                // An Eeprom_param_get frame is therefore 6 + 3 + 1 = 10 bytes long.
                case "Eeprom_string_get":
                case "Eeprom_param_get":
                    byte[] parameter_id_byte_array = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(parameter_id_byte_array[0]);
                    packet.Add(parameter_id_byte_array[1]);
                    packet.Add(bitmap);
                    break;
                case "eeprom_default_params_get":
                case "eeprom_params_get":
                case "Fake_button_press":
                case "drive_motor":
                case "Mow_motor":
                case "remote_control":
                case "Automatic_operation":
                case "eeprom_params_get_1":
                case "Sleep":
                case "Charge_exit":
                case "Drive_navigation":
                case "robot_operation_information_get":
                    if (parameters != null)
                    {
                        foreach (byte parameter in parameters)
                        {
                            packet.Add(parameter);
                        }
                    }
                    break;
                case "Eeprom_param_set":
                case "eeprom_string_set":
                    byte[] parameter_id_byte_array2 = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(parameter_id_byte_array2[0]);
                    packet.Add(parameter_id_byte_array2[1]);
                    packet.Add(bitmap);
                    if (parameters != null)
                    {
                        foreach (byte parameter in parameters)
                        {
                            packet.Add(parameter);
                        }
                    }
                    break;
                // These messages carry the 16-bit id and the parameters but no bitmap byte, so any
                // bitmap passed in is not sent.
                case "Miscellaneous":
                case "external_data":
                case "eeprom_params_set":
                    byte[] parameter_id_byte_array3 = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(parameter_id_byte_array3[0]);
                    packet.Add(parameter_id_byte_array3[1]);
                    if (parameters != null)
                    {
                        foreach (byte parameter in parameters)
                        {
                            packet.Add(parameter);
                        }
                    }
                    break;
                // For this message the bitmap comes before the 16-bit id.
                case "Menu_place_set":
                    packet.Add(bitmap);
                    byte[] parameter_id_byte_array4 = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    packet.Add(parameter_id_byte_array4[0]);
                    packet.Add(parameter_id_byte_array4[1]);
                    break;
                // Messages without a case, Dummy among them, carry no payload.
                default:
                    break;
            }
            // The length counts every byte, including the checksum about to be appended. Example:
            // a Telemetry request has 6 header bytes and gets a length of 7.
            packet[1] = (byte)(packet.Count() + 1);
            packet.Add(GlobalFunctions.Check_sum(packet.ToArray(), packet[1]));
            return packet.ToArray();
        }

        /// <summary>
        /// Sends a configuration request. With wait_for_ack it returns the type from a reply that
        /// arrives within max_waiting_time ms, or None if none does. Without wait_for_ack it
        /// returns found_robot at once, which holds the type from the last reply before this call.
        /// </summary>
        public virtual RobotType Robot_get_configuration(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Find_robot_auto_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Robot_configuration")));
            if (wait_for_ack)
            {
                if (Find_robot_auto_reset_event.WaitOne(max_waiting_time))
                {
                    return found_robot;
                }
                return RobotType.None;
            }
            return (found_robot);
        }

        /// <summary>
        /// The payload is one byte holding the factory default type. With wait_for_ack the result
        /// says whether an acknowledge arrived in time; without it the result is true.
        /// </summary>
        public virtual bool Factory_default_performe(FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Factory_default"), parameters: new List<byte> { (byte)factory_default_type }));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }

        /// <summary>
        /// Sends a Miscellaneous frame with the given id and a single payload byte of 60, without
        /// waiting.
        /// </summary>
        public virtual void Robot_connector_keep_alive(int parameter_id = 0)
        {
            List<byte> parameters = new List<byte>() { 60 };
            Robot_send_miscellaneous(parameter_id, parameters, false, 500);
        }

        /// <summary>
        /// Sends the same Miscellaneous frame with an empty payload.
        /// </summary>
        public virtual void Robot_reset_sleep_counter(int parameter_id = 0)
        {
            Robot_send_miscellaneous(parameter_id, new List<byte>(), false, 500);
        }

        public virtual void Robot_get_user_messages()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("user_message"))); // send robot user message request
        }

        /// <summary>
        /// The id of a BIT by its name in the robot family's BitNormalType; 0 (none) for an unknown name.
        /// </summary>
        public virtual int Get_bit_test_id(string test_name)
        {
            Type bit_type = GetType().GetNestedType("BitNormalType");
            if (bit_type == null || !Enum.IsDefined(bit_type, test_name))
                return 0;
            return (int)Enum.Parse(bit_type, test_name);
        }

        public virtual void Robot_get_telemetry()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Telemetry"))); // send robot telemetry message
        }

        public virtual bool Reset(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Reset"))); // send robot reset message
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            return true;
        }

        /// <summary>
        /// Sends a frame with no payload and reports whether an acknowledge arrived within
        /// max_waiting_time.
        /// </summary>
        public virtual bool Dummy(int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Dummy"))); // send robot dummy message
            return Wait_for_acknowledge(max_waiting_time);
        }

        public virtual void Robot_get_special_information(int type)
        {

        }

        /// <summary>
        /// Passes explicit packet ids, so no random ids are drawn and Packet_id_1/2 stay as the
        /// last request left them. The reply is stored under the string id it names in byte 5, and
        /// Received_string_id changes from -1 once it has been stored.
        /// </summary>
        public virtual bool Robot_get_eeprom_string(int string_id, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            byte[] string_id_array = GlobalFunctions.Convert_short_value_to_byte_array((short)string_id);
            Requested_string_id = string_id;
            // The id of an earlier reply must not pass for this one's.
            Received_string_id = -1;
            // send get eeprom string
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Eeprom_string_get"), 70, string_id_array[1], null, string_id, 0xfe));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }

        public virtual void Robot_get_analog_data()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("A2d"))); // send A2D
        }

        /// <summary>
        /// Records the id before sending so that Analyze_incoming_eeprom_param_get_message stores
        /// the reply under it. The zero packet ids passed here make random ids get drawn.
        /// </summary>
        public virtual void Robot_get_eeprom_param(int param_id)
        {
            Requested_eeprom_param_index = param_id;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Eeprom_param_get"), 0, 0, null, param_id, 254)); // send get eeprom param
        }

        /// <summary>
        /// The payload is the first and the last parameter id, two bytes each. api_msg_id selects
        /// the message, and the random packet ids let Analyze_incoming_eeprom_params_get_message
        /// accept only the reply to this request.
        /// </summary>
        public virtual bool Robot_get_eeprom_params(int api_msg_id, short param_id_first, short param_id_last, bool get_defaults = false, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            List<byte> parameters = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            parameters.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last).ToList()); // add last eeprom

            Robot_packet_send(Robot_prepare_packet_to_send(api_msg_id, 0, 0, parameters));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }

        /// <summary>
        /// The bitmap 254 does not reach the frame, because eeprom_default_params_get frames carry
        /// only the parameters.
        /// </summary>
        public virtual void Robot_get_eeprom_params_default(short param_id_first, short param_id_last)
        {
            List<byte> parameters = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            parameters.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last).ToList()); // add last eeprom
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_default_params_get"), parameters: parameters, bitmap: 254));
        }

        public virtual bool Robot_send_miscellaneous(int parameter_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Miscellaneous"), parameters: parameters, parameter_id: parameter_id, bitmap: 0));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }

        /// <summary>
        /// Returns the frame that was sent, or a one-byte zero array when an acknowledge was
        /// awaited and did not arrive, so a failure shows up as a frame of length 1.
        /// </summary>
        public virtual byte[] Robot_send_api_message(int message_id, List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            var message = Robot_prepare_packet_to_send(message_id, parameters: parameters, parameter_id: parameter_id, bitmap: bitmap);
            Robot_packet_send(message);
            if (wait_for_ack)
                if (!Wait_for_acknowledge(max_waiting_time))
                {
                    return new byte[1];
                }
            return message;
        }

        /// <summary>
        /// Resolves the name through Get_bit_test_id, so an unknown name sends test id 0.
        /// </summary>
        public virtual void Robot_start_bit(byte bit_test_type, string test_name, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3)
        {
            Robot_start_bit(bit_test_type, Get_bit_test_id(test_name), param_to_change, wait_for_ack, max_waiting_time, max_retry);
        }
        /// <summary>
        /// Starts a BIT. The payload is the test type, the test id, the number of inputs, then each
        /// input as 16 bits: the BIT's defaults from Bit_input_params_table (its first entry is
        /// reserved and not sent), replaced by param_to_change where it names the input's index.
        /// With wait_for_ack it is sent up to max_retry times until the robot acknowledges.
        /// </summary>
        public virtual void Robot_start_bit(byte bit_test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3)
        {
            Bit_test_id = test_id;
            // Example: defaults of [x, 10, 20] for this test with param_to_change {2: "5"} give a
            // payload of type, id, 2, then 10 and 5 as 16-bit values. With no matching table
            // entry, zero inputs are sent. A non-numeric override makes short.Parse throw before
            // anything is sent.
            var inputs = Bit_input_params_table.Find(param => param.test_id == test_id && param.robot_type == (int)Manager.Robot_info.Robot_type)?.input_params ?? new List<BitTestInputParam.InputParam>();
            var parameters = new List<byte> { bit_test_type, (byte)test_id, (byte)Math.Max(inputs.Count - 1, 0) };
            for (int i = 1; i < inputs.Count; i++)
            {
                short value = (short)inputs[i].param_value;
                if (param_to_change != null && param_to_change.ContainsKey(i))
                    value = short.Parse(param_to_change[i]);
                parameters.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(value));
            }
            // Each attempt builds a new frame with new random ids, so only an acknowledge of the
            // latest send releases the wait.
            for (int i = 0; i < max_retry; i++)
            {
                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Bit"), parameters: parameters));
                if (!wait_for_ack || Wait_for_acknowledge(max_waiting_time))
                    break;
            }
        }

        /// <summary>
        /// The payload is the 4-byte value, placed after the 16-bit id and the bitmap 254.
        /// </summary>
        public virtual bool Robot_set_eeprom_param(int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            List<byte> parameters = GlobalFunctions.Convert_long_value_to_byte_array(param_value).ToList();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Eeprom_param_set"), 0, 0, parameters, param_id, 254)); // send set eeprom param
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }

        /// <summary>
        /// The payload is a length byte followed by the ASCII bytes; Encoding.ASCII turns
        /// characters outside ASCII into '?'. The method then waits up to 500 ms for the
        /// acknowledge event, which a matching acknowledge or any configuration reply sets.
        /// </summary>
        public virtual bool Robot_set_eeprom_string(int param_id, string param_value)
        {
            List<byte> parameters = new List<byte>();
            List<byte> temp_param = Encoding.ASCII.GetBytes(param_value.ToCharArray()).ToList();
            parameters.Add((byte)temp_param.Count()); //size of string;
            foreach (byte parameter in temp_param)
            {
                parameters.Add(parameter);
            }
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_string_set"), 0, 0, parameters, param_id, 254)); // send set eeprom string
            Acknowledge_recived_auto_reset_event.Reset();
            if (Acknowledge_recived_auto_reset_event.WaitOne(500) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Sends the same frame as Robot_get_eeprom_param, and the reply is stored under
        /// parameter_id in the same way.
        /// </summary>
        public virtual void Robot_get_debug_misc_bitmap(int parameter_id = 0)
        {
            Requested_eeprom_param_index = parameter_id;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Eeprom_param_get"), parameter_id: parameter_id, bitmap: 254)); // send get debug misc bitmap
        }

        public virtual void Robot_set_debug_misc_bitmap(uint param_value, int parameter_id = 0)
        {
            Robot_set_eeprom_param(parameter_id, param_value);
        }

        public virtual void Robot_fake_button_press(byte button_index)
        {
            List<byte> parameters = new List<byte>() { button_index, 0xFE };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Fake_button_press"), parameters: parameters)); // send fake button press
        }

        public virtual void Final_test_enable()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Final_test_enable"))); // send final test enable
        }

        /// <summary>
        /// Zeroes the two packet-id slots that Analyze_incoming_acknowledge_message fills.
        /// </summary>
        public virtual void Robot_response_init()
        {
            Response_info[Manager.Get_robot_api_message_id("Acknowledge")].api_parameters[0].parameter = 0x0000;
            Response_info[Manager.Get_robot_api_message_id("Acknowledge")].api_parameters[1].parameter = 0x0000;
        }

        /// <summary>
        /// Runs the blade motors for time seconds: time (2 bytes), then left direction, left pwm,
        /// right direction, right pwm, as the drive command orders them. No acknowledgement is awaited.
        /// </summary>
        public virtual void Mow_motors_enable(Int16 time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            // The time comes first, as the two bytes from Convert_short_value_to_byte_array. Zero
            // packet ids are passed, so random ids are drawn.
            List<byte> data_list = GlobalFunctions.Convert_short_value_to_byte_array(time).ToList();
            data_list.AddRange(new List<byte> { left_direction, left_pwm, right_direction, right_pwm });
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Mow_motor"), 0, 0, data_list));
        }

        /// <summary>
        /// Wire order is left direction, left pwm, right direction, right pwm. No acknowledgement is
        /// awaited.
        /// </summary>
        public virtual void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {
            List<byte> data_list = new List<byte> { left_direction, left_pwm, right_direction, right_pwm };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("drive_motor"), 0, 0, data_list));
        }

        /// <summary>
        /// Builds a remote-control frame that carries the bitmap and the direction in the two
        /// packet-id bytes. A diagonal wins over a single direction, and among single directions up
        /// beats right, right beats left and left beats down. With no direction it sends 255 and
        /// speed 0; otherwise speed is 100. Example: down and right together give backward_right.
        /// </summary>
        public virtual void Remote_control_enable(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            int dynamic_watch_dog_enable = 1;
            int parameter_bitmap_value = 0;
            int direction_control_bitmap = 255; // inactive
            int speed_value = 100;
            int mow_motor_enable = (mow_enable) ? 1 : 0;

            if (up_enable && right_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_forward_right;
            else if (up_enable && left_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_forward_left;
            else if (down_enable && right_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_backward_right;
            else if (down_enable && left_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_backward_left;
            else if (up_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_forward;
            else if (right_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_right;
            else if (left_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_left;
            else if (down_enable)
                direction_control_bitmap = (int)DirectionControlBitmap.bitmap_direction_backward;

            if (direction_control_bitmap == 255)
                speed_value = 0;

            // Sets the mow enable bit, a watchdog flag that is always 1, and the safety counter at
            // positions taken from ParameterRemoteControlBitmapIndex. The combined value is cast
            // to a byte when sent.
            parameter_bitmap_value |= (mow_motor_enable) << (int)ParameterRemoteControlBitmapIndex.mow_motor;
            parameter_bitmap_value |= (dynamic_watch_dog_enable) << (int)ParameterRemoteControlBitmapIndex.dynamic_watchdog;
            parameter_bitmap_value |= (Remote_control_safety_counter) << (int)ParameterRemoteControlBitmapIndex.drive_safety_counter;

            var parameters = new List<byte> { (byte)speed_value, 0, 0 };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("remote_control"), (byte)parameter_bitmap_value, (byte)direction_control_bitmap, parameters));
            // The counter steps on every call and goes back to 0 when it reaches
            // drive_safety_counter_reset.
            Remote_control_safety_counter++; // safety counter to have WD in drive motors
            if (!(Remote_control_safety_counter < (int)ParameterRemoteControlBitmapIndex.drive_safety_counter_reset))
                Remote_control_safety_counter = 0;
        }

        public virtual void Robot_automatic_operation(List<byte> parameters)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("Automatic_operation"), parameters: parameters));
        }

        /// <summary>
        /// Sends the PC clock as external_data: day, month, the year in two bytes, day of week
        /// (Sunday is 0 in .NET), hour, minute, then a flags byte. Bit 0 is set unless the short
        /// time pattern is exactly HH:mm, and bit 1 unless the short date pattern is exactly
        /// dd/MM/yyyy. Example: en-US, with h:mm tt and M/d/yyyy, gives flags 3.
        /// </summary>
        public virtual void Set_robot_date_time()
        {
            byte[] current_date_and_time = new byte[8];

            current_date_and_time[0] = (byte)System.DateTime.Now.Day;
            current_date_and_time[1] = (byte)System.DateTime.Now.Month;
            current_date_and_time[2] = GlobalFunctions.Convert_short_value_to_byte_array((short)System.DateTime.Now.Year)[0];
            current_date_and_time[3] = GlobalFunctions.Convert_short_value_to_byte_array((short)System.DateTime.Now.Year)[1];

            current_date_and_time[4] = (byte)System.DateTime.Now.DayOfWeek;
            current_date_and_time[5] = (byte)System.DateTime.Now.Hour;
            current_date_and_time[6] = (byte)System.DateTime.Now.Minute;
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.ToString() == "HH:mm")
                current_date_and_time[7] = 0;
            else
                current_date_and_time[7] = 1;
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString() == "dd/MM/yyyy")
                current_date_and_time[7] |= 0;
            else
                current_date_and_time[7] |= 0b10;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("external_data"), parameters: current_date_and_time.ToList(),
                                                            parameter_id: Manager.Get_index_of_enum_value("ExternalDataType", "current_date_and_time"))); // send external data packet
        }
        /// <summary>
        /// Each of these returns the members of one nested enum of the runtime class, keyed by
        /// value, and is empty when the class has no such enum.
        /// </summary>
        public virtual Dictionary<int, string> Get_eeprom_param_names()
        {
            return Get_nested_enum_names("EepromParameterId");
        }
        public virtual Dictionary<int, string> Get_eeprom_string_names()
        {
            return Get_nested_enum_names("EepromStringId");
        }
        public virtual Dictionary<int, string> Get_miscellaneous_names()
        {
            return Get_nested_enum_names("MiscellaneousType");
        }
        public virtual Dictionary<int, string> Get_api_messages_names()
        {
            return Get_nested_enum_names("ApiMessageId");
        }
        /// <summary>
        /// The members of the robot family's nested enum by value; empty when the family has none.
        /// </summary>
        private Dictionary<int, string> Get_nested_enum_names(string enum_name)
        {
            var names = new Dictionary<int, string>();
            Type enum_type = GetType().GetNestedType(enum_name);
            if (enum_type != null)
                foreach (object value in Enum.GetValues(enum_type))
                    names[(int)value] = value.ToString();
            return names;
        }
        /// <summary>
        /// Writes without waiting for an acknowledge, then compares the value Manager reports for
        /// the parameter. That send call returns true without waiting, so the result depends on the
        /// value read back equaling new_value.
        /// </summary>
        public bool Update_eeprom(int parameter_id, long new_value)
        {
            bool result = Robot_set_eeprom_param(parameter_id, (uint)new_value, false, 1000);
            long reading = Manager.Get_robot_eeprom_parameter_value_by_index((short)parameter_id);
            return result && reading == new_value;
        }

        public virtual void Erase_operation_log()
        {
        }
        /// <summary>
        /// Asks the robot to run its ROM memory test; with wait_for_ack, false when its CRC does not
        /// arrive within max_waiting_time milliseconds.
        /// </summary>
        public virtual bool Robot_get_rom_crc(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            // Reset before sending, so only a CRC that arrives after this request counts.
            Get_rom_crc_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("rom_memory_test"), 0, 0, null));
            if (wait_for_ack && !Get_rom_crc_reset_event.WaitOne(max_waiting_time))
                return false;
            return true;
        }
        public virtual void Erase_battery_run_time_log()
        {
        }

        public ConnectionType Get_robot_connection_type()
        {
            return Robot_connection_type;
        }

        /// <summary>
        /// Any valid Robot frame sets this event. Resetting it first means only frames received
        /// after the call count.
        /// </summary>
        public bool Wait_for_uart_connection(int max_waiting_time)
        {
            uart_connection_type.Reset();
            if (uart_connection_type.WaitOne(max_waiting_time) == false) return false;
            return true;
        }
        /// <summary>
        /// Any valid Robot_ble frame sets this event. Resetting it first means only frames received
        /// after the call count.
        /// </summary>
        public bool Wait_for_ble_connection(int max_waiting_time)
        {
            ble_connection_type.Reset();
            if (ble_connection_type.WaitOne(max_waiting_time) == false) return false;
            return true;
        }
        /// <summary>
        /// Released by an acknowledge whose packet ids match the last random ids, or by any
        /// configuration reply. The static Acknowledge_recived flag mirrors the result.
        /// </summary>
        public virtual bool Wait_for_acknowledge(int max_waiting_time = 500)
        {
            Acknowledge_recived = false;
            Acknowledge_recived_auto_reset_event.Reset();
            if (Acknowledge_recived_auto_reset_event.WaitOne(max_waiting_time) == false) return false;
            else
            {
                Acknowledge_recived = true;
                return true;
            }
        }

        /// <summary>
        /// Sent as a single payload byte by Factory_default_performe.
        /// </summary>
        public enum FactoryDefaultType
        {
            None = 0,
            Factory_default_software = 1,
            Factory_default_hardware,
            Factory_default_erase,
            Factory_default_release,
            Factory_default_out_of_the_box,
            Software_upgrade
        }
    }
}
