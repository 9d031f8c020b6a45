/*
 * Defines the event payloads the server hands to its client, and the single channel they travel
 * through. Server code builds one of the BaseEventArgs subclasses, fills it through its
 * constructor and passes it to Publisher.Instance.Publish. Publish calls every handler attached to
 * Event_published synchronously, on the publishing thread. Every payload carries a Time_stamp
 * taken when the object is built, so it records construction time rather than delivery time.
 * Subscribers receive every kind through one event and must test the runtime type to tell them
 * apart. Payloads hold references to the lists, dictionaries and tables passed in, not copies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static Server.GlobalVariables;

namespace Server.Events
{
    #region Publisher

    /// <summary>
    /// Base of every event the server publishes to its client.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
        /// <summary>
        /// Initialised from the local clock before any derived constructor body runs. It is
        /// get-only, so it can't be changed after construction.
        /// </summary>
        public DateTime Time_stamp { get; } = DateTime.Now;
    }

    /// <summary>
    /// Hands every published event to the client, which subscribes to Event_published.
    /// </summary>
    public class Publisher
    {
        /// <summary>
        /// One shared publisher, created when the class is first used. Every publisher and
        /// subscriber must go through this instance for events to reach the client.
        /// </summary>
        public static Publisher Instance { get; } = new Publisher();

        /// <summary>
        /// A single multicast event carries every payload type, and handlers are called in the
        /// order they were attached.
        /// </summary>
        public event EventHandler<BaseEventArgs> Event_published;

        /// <summary>
        /// Blocks until all handlers return, and with no subscriber it does nothing. An exception
        /// thrown by a handler reaches the caller of Publish and stops later handlers from running.
        /// </summary>
        public void Publish(BaseEventArgs base_event)
        {
            Event_published?.Invoke(this, base_event);
        }
    }

    #endregion Publisher

    #region Robot events

    /// <summary>
    /// Reports which robot type is connected and over which connection kind; both values are stored
    /// as given.
    /// </summary>
    public class ConnectedRobotChangeEvent : BaseEventArgs
    {
        public RobotType Robot_type { get; set; }
        public ConnectionType Connection_type { get; set; }
        public ConnectedRobotChangeEvent(RobotType robot_type, ConnectionType connection_type)
        {
            Robot_type = robot_type;
            Connection_type = connection_type;
        }
    }

    /// <summary>
    /// Robot_configuration is an integer passed through unchanged; this class gives it no meaning
    /// of its own.
    /// </summary>
    public class RobotConfigurationEvent : BaseEventArgs
    {
        public RobotType Robot_type { get; set; }
        public int Robot_configuration { get; set; }
        public RobotConfigurationEvent(RobotType robot_type, int robot_configuration)
        {
            Robot_type = robot_type;
            Robot_configuration = robot_configuration;
        }
    }

    /// <summary>
    /// Carries no data of its own, so only its type and the inherited Time_stamp reach the
    /// subscriber.
    /// </summary>
    public class RobotResponseEvent : BaseEventArgs
    {
    }

    /// <summary>
    /// Index, value and name of one EEPROM parameter travel together, so the receiver gets the name
    /// without a separate lookup.
    /// </summary>
    public class EepromParameterResponseEvent : BaseEventArgs
    {
        public short Param_index { get; set; }
        public int Param_value { get; set; }
        public string Param_name { get; set; }
        public EepromParameterResponseEvent(short param_index, int param_value, string param_name)
        {
            Param_index = param_index;
            Param_value = param_value;
            Param_name = param_name;
        }
    }

    /// <summary>
    /// The five values are independent. Nothing here checks that Success agrees with
    /// Received_all_robot_settings, or that the two lists have matching lengths.
    /// </summary>
    public class EepromParametersResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info { get; set; }
        public List<APIEepromParameterType> Eeprom_param_values { get; set; }
        public bool Received_all_robot_settings { get; set; }
        public bool Success { get; set; }
        public bool Default_params { get; set; }
        public EepromParametersResponseEvent(List<ResponseInfoType> response_info, List<APIEepromParameterType> eeprom_param_values, bool received_all_robot_settings, bool success, bool default_params)
        {
            Response_info = response_info;
            Eeprom_param_values = eeprom_param_values;
            Received_all_robot_settings = received_all_robot_settings;
            Success = success;
            Default_params = default_params;
        }
    }

    /// <summary>
    /// Any_strings_missing is set by the caller and is not derived here from the dictionary's
    /// contents.
    /// </summary>
    public class EepromStringResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info { get; set; }
        public Dictionary<string, int> Eeprom_string_dictionary { get; set; }
        public bool Any_strings_missing { get; set; }
        public EepromStringResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> eeprom_string_dictionary, bool any_strings_missing)
        {
            Response_info = response_info;
            Eeprom_string_dictionary = eeprom_string_dictionary;
            Any_strings_missing = any_strings_missing;
        }
    }

    /// <summary>
    /// Telemetry values keyed by name. The dictionary is the caller's own object, so later changes
    /// to it show through this event.
    /// </summary>
    public class TelemetryResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info { get; set; }
        public Dictionary<string, int> Telemetry_data_dictionary { get; set; }
        public TelemetryResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> telemetry_data_dictionary)
        {
            Response_info = response_info;
            Telemetry_data_dictionary = telemetry_data_dictionary;
        }
    }

    /// <summary>
    /// Same shape as the telemetry reply, but for A2D readings: keyed by name, with int values.
    /// </summary>
    public class AnalogDataResponseEvent : BaseEventArgs
    {
        public List<ResponseInfoType> Response_info { get; set; }
        public Dictionary<string, int> Analog_data_dictionary { get; set; }
        public AnalogDataResponseEvent(List<ResponseInfoType> response_info, Dictionary<string, int> analog_data_dictionary)
        {
            Response_info = response_info;
            Analog_data_dictionary = analog_data_dictionary;
        }
    }

    /// <summary>
    /// Time is supplied by the caller and can differ from the inherited Time_stamp, which is taken
    /// at construction.
    /// </summary>
    public class DebugEvent : BaseEventArgs
    {
        public string Debug_raw_data { get; set; }
        public string Debug_to_view { get; set; }
        public DateTime Time { get; set; }
        public bool Is_text { get; set; }
        /// <summary>
        /// The constructor stores whatever it is given for each reference argument, including null.
        /// </summary>
        public List<DebugGraphParameterType> Debug_graph_parameters { get; set; }
        public DebugEvent(string debug_raw_data, string debug_to_view, DateTime time, bool is_text, List<DebugGraphParameterType> debug_graph_parameters)
        {
            Debug_raw_data = debug_raw_data;
            Debug_to_view = debug_to_view;
            Time = time;
            Is_text = is_text;
            Debug_graph_parameters = debug_graph_parameters;
        }
    }

    /// <summary>
    /// Factory_default_type uses the enum nested in RobotAPI, so the kind of reset travels together
    /// with its result and message.
    /// </summary>
    public class FactoryDefaultEvent : BaseEventArgs
    {
        public bool Result { get; set; }
        public string Message { get; set; }
        public RobotAPI.FactoryDefaultType Factory_default_type { get; set; }
        public FactoryDefaultEvent(bool result, string message, RobotAPI.FactoryDefaultType factory_default_type)
        {
            Result = result;
            Message = message;
            Factory_default_type = factory_default_type;
        }
    }

    /// <summary>
    /// Pairs a pass or fail flag with a text; both are stored as given.
    /// </summary>
    public class RomCrcTestEvent : BaseEventArgs
    {
        public bool Result { get; set; }
        public string Message { get; set; }
        public RomCrcTestEvent(bool result, string message)
        {
            Result = result;
            Message = message;
        }
    }

    /// <summary>
    /// Holds the caller's two DataTable objects, not snapshots. Rows added to them after Publish
    /// are seen by any handler that reads them later.
    /// </summary>
    public class OperationLogResponseEvent : BaseEventArgs
    {
        public DataTable Operation_events_log_table { get; set; }
        public DataTable Battery_run_time_log_table { get; set; }
        public OperationLogResponseEvent(DataTable operation_events_log_table, DataTable battery_run_time_log_table)
        {
            Operation_events_log_table = operation_events_log_table;
            Battery_run_time_log_table = battery_run_time_log_table;
        }
    }

    /// <summary>
    /// Lawn options arrive both as a table and as two typed objects. They are stored separately,
    /// and nothing here keeps them in step.
    /// </summary>
    public class LawnOptionsResponseEvent : BaseEventArgs
    {
        public DataTable Lawn_options_table { get; set; }
        public LawnOptionsInfo Lawn_options_info { get; set; }
        public LawnOptionsAlternativeInfo Lawn_options_alternative_info { get; set; }
        public LawnOptionsResponseEvent(DataTable lawn_options_table, LawnOptionsInfo lawn_options_info, LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            Lawn_options_table = lawn_options_table;
            Lawn_options_info = lawn_options_info;
            Lawn_options_alternative_info = lawn_options_alternative_info;
        }
    }

    /// <summary>
    /// Only a boolean outcome is reported; no reason for a failure travels with it.
    /// </summary>
    public class LoadSettingsResultEvent : BaseEventArgs
    {
        public bool Result { get; set; }
        public LoadSettingsResultEvent(bool result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// Describes a remote-access session: whether it is open, its station, id and robot serial,
    /// plus an in-progress flag, a message and a count pair. Total and Current are stored as given,
    /// and nothing here keeps Current within Total.
    /// </summary>
    public class RemoteAccessEvent : BaseEventArgs
    {
        public bool Is_open { get; set; }
        public string Station_name { get; set; }
        public int Session_id { get; set; }
        public string Robot_serial { get; set; }
        public bool In_progress { get; set; }
        public string Message { get; set; }
        public int Total { get; set; }
        public int Current { get; set; }
        public RemoteAccessEvent(bool is_open, string station_name, int session_id, string robot_serial, bool in_progress, string message, int total, int current)
        {
            Is_open = is_open;
            Station_name = station_name;
            Session_id = session_id;
            Robot_serial = robot_serial;
            In_progress = in_progress;
            Message = message;
            Total = total;
            Current = current;
        }
    }

    #endregion Robot events

    #region Test events

    /// <summary>
    /// Names and values come as two separate lists, and no check here makes them the same length.
    /// </summary>
    public class BitTestInputsEvent : BaseEventArgs
    {
        public List<string> Input_names { get; set; }
        public List<string> Input_values { get; set; }
        public BitTestInputsEvent(List<string> input_names, List<string> input_values)
        {
            Input_names = input_names;
            Input_values = input_values;
        }
    }

    /// <summary>
    /// Errors_messages and Warnings_messages are not set by the constructor, so they stay null
    /// until assigned after construction.
    /// </summary>
    public class BitTestResultsEvent : BaseEventArgs
    {
        public List<string> Output_names { get; set; }
        public List<string> Output_values { get; set; }
        public bool Test_pass { get; set; }
        public List<string> Errors_messages { get; set; }
        public List<string> Warnings_messages { get; set; }
        public BitTestResultsEvent(List<string> output_names, List<string> output_values, bool test_pass)
        {
            Output_names = output_names;
            Output_values = output_values;
            Test_pass = test_pass;
        }
    }

    /// <summary>
    /// Carries a message, an image path and two DialogsUserButton values for the given TestType,
    /// all stored as given.
    /// </summary>
    public class TestResultEvent : BaseEventArgs
    {
        public TestType Current_test { get; set; }
        public string Message { get; set; }
        public string Image_path { get; set; }
        public DialogsUserButton Ok_button { get; set; }
        public DialogsUserButton Cancel_button { get; set; }
        public TestResultEvent(TestType current_test, string message, string image_path, DialogsUserButton ok_button, DialogsUserButton cancel_button)
        {
            Current_test = current_test;
            Message = message;
            Image_path = image_path;
            Ok_button = ok_button;
            Cancel_button = cancel_button;
        }
    }

    /// <summary>
    /// Add_row and the two Show_in flags are independent booleans, passed through as given for the
    /// one row.
    /// </summary>
    public class UpdateTestTreeEvent : BaseEventArgs
    {
        public TestTreeType Row { get; set; }
        public bool Add_row { get; set; }
        public bool Show_in_tests { get; set; }
        public bool Show_in_calibrations { get; set; }
        public UpdateTestTreeEvent(TestTreeType row, bool add_row, bool show_in_tests, bool show_in_calibrations)
        {
            Row = row;
            Add_row = add_row;
            Show_in_tests = show_in_tests;
            Show_in_calibrations = show_in_calibrations;
        }
    }

    /// <summary>
    /// Error_counts and Error_messages are separate values; nothing here ties the count to the
    /// text.
    /// </summary>
    public class AddNewTestEvent : BaseEventArgs
    {
        public int New_test_id { get; set; }
        public int Error_counts { get; set; }
        public string Error_messages { get; set; }
        public AddNewTestEvent(int new_test_id, int error_counts, string error_messages)
        {
            New_test_id = new_test_id;
            Error_counts = error_counts;
            Error_messages = error_messages;
        }
    }

    #endregion Test events

    #region Station events

    /// <summary>
    /// Message becomes an empty string when the caller leaves it out. The two tables are held by
    /// reference.
    /// </summary>
    public class ServerPropertiesEvent : BaseEventArgs
    {
        public List<TestType> Tests_type_table { get; set; }
        public List<SoftwareVerions> Software_version_table { get; set; }
        public string Mac_address { get; set; }
        public bool Network_connection { get; set; }
        public bool Work_offline { get; set; }
        public string Message { get; set; }
        public ServerPropertiesEvent(List<TestType> tests_type_table, List<SoftwareVerions> software_version_table, string mac_address, bool network_connection, bool work_offline, string message = "")
        {
            Tests_type_table = tests_type_table;
            Software_version_table = software_version_table;
            Mac_address = mac_address;
            Network_connection = network_connection;
            Work_offline = work_offline;
            Message = message;
        }
    }

    /// <summary>
    /// Has no constructor, so Server_com_ports starts null and must be set through its property
    /// before publishing.
    /// </summary>
    public class ServerSettingEvent : BaseEventArgs
    {
        public List<string> Server_com_ports { get; set; }
    }

    /// <summary>
    /// Check_Fail and Have_update are separate flags. Version and Error_message are stored as
    /// given, whichever flag is set.
    /// </summary>
    public class SoftwareUpdatesEvent : BaseEventArgs
    {
        public bool Check_Fail { get; set; }
        public bool Have_update { get; set; }
        public string Error_message { get; set; }
        public string Version { get; set; }
        public SoftwareUpdatesEvent(bool check_fail, bool have_update, string error_message, string version)
        {
            Check_Fail = check_fail;
            Have_update = have_update;
            Error_message = error_message;
            Version = version;
        }
    }

    /// <summary>
    /// Both flags default to false, so a construction with only a message reports neither a failed
    /// check nor an update.
    /// </summary>
    public class MainboardReplecementEvent : BaseEventArgs
    {
        public string Message { get; set; }
        public bool Check_fail { get; set; }
        public bool Have_update { get; set; }
        public MainboardReplecementEvent(string message, bool check_fail = false, bool have_update = false)
        {
            Message = message;
            Check_fail = check_fail;
            Have_update = have_update;
        }
    }

    public class BurningResponseEvent : BaseEventArgs
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public BurningResponseEvent(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }

    /// <summary>
    /// Progress is a double stored without any range check, alongside a ProccesState and a message.
    /// </summary>
    public class UpdateProgressBarEvent : BaseEventArgs
    {
        public ProccesState State { get; set; }
        public double Progress { get; set; }
        public string Message { get; set; }
        public UpdateProgressBarEvent(ProccesState state, double progress, string message)
        {
            State = state;
            Progress = progress;
            Message = message;
        }
    }

    public class SendFeedbackResponseEvent : BaseEventArgs
    {
        public bool Success { get; set; }
        public SendFeedbackResponseEvent(bool success)
        {
            Success = success;
        }
    }

    /// <summary>
    /// Header, message and image path are stored as given; the constructor accepts null or empty
    /// text for each.
    /// </summary>
    public class UserMessageEvent : BaseEventArgs
    {
        public string Header { get; set; }
        public string Message { get; set; }
        public string Image_path { get; set; }
        public UserMessageEvent(string header, string message, string image_path)
        {
            Header = header;
            Message = message;
            Image_path = image_path;
        }
    }

    /// <summary>
    /// clear defaults to false and action to an empty string, so the common four-argument call sets
    /// neither.
    /// </summary>
    public class UserNotificationEvent : BaseEventArgs
    {
        public string Notification { get; set; }
        public string Robot_message { get; set; }
        public string System_failure { get; set; }
        public string Stop_reason { get; set; }
        public bool Clear { get; set; }
        public string Action { get; set; }
        public UserNotificationEvent(string notification, string robot_message, string system_failure, string stop_reason, bool clear = false, string action = "")
        {
            Notification = notification;
            Robot_message = robot_message;
            System_failure = system_failure;
            Stop_reason = stop_reason;
            Clear = clear;
            Action = action;
        }
    }

    /// <summary>
    /// Carries a single text, unlike DebugEvent, which also carries raw data, a time and graph
    /// parameters.
    /// </summary>
    public class DebugerEvent : BaseEventArgs
    {
        public string Message { get; set; }
        public DebugerEvent(string message)
        {
            Message = message;
        }
    }

    #endregion Station events
}
