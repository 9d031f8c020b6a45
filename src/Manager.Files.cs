/*
 * Static helpers on the Manager class for the machine's local folder tree, the running log file,
 * feedback mail, reflection lookups of robot API enums, connection probes and FTP downloads. They
 * share fields brought in from GlobalVariables: Application_local_folder_path sets where logs,
 * temp files and downloads go, Log_file_messages queues log lines, Robot_api and Robot_info decide
 * which API's enums are read, and Stm_files_exist and Local_db_tamplates_exist are cleared when
 * local files fail their checks. Send_Feedback builds its attachments with Extract_files_to_zip
 * and the telemetry enum helpers, hands them to Send_mail and then deletes the temporary files.
 * Enum lookups build a nested type name such as "Server.RcAPI+ApiMessageId" and resolve it with
 * Type.GetType. Outcomes go back to the caller through Publish events, through Catch_exception or
 * through returned flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using static Server.GlobalVariables;
using Server.Events;
using System.Data;
using System.Net.Sockets;
using Server.API;
using Rk_api = Server.RkAPI;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using System.Net.Mail;
using System.Net;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Builds a fixed folder tree under three application roots. Directory.CreateDirectory also
        /// creates any missing parent folders and does nothing when the folder exists, so each
        /// Exists check only skips a call and the order of the checks does not matter.
        /// </summary>
        public static void Validate_local_Folders()
        {
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Robot Settings/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Robot Settings/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Company Settings/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Company Settings/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Software Versions/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Software Versions/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Test Images/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Test Images/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Buttons Icon/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Buttons Icon/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Debug Files/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Debug Files/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Local DB/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Local DB/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Temp/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Temp/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/Logs/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/Logs/");
            if (!Directory.Exists("C:/RenbeLio/Robotools/Project/Files/User Settings/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotools/Project/Files/User Settings/");



            if (!Directory.Exists("C:/RenbeLio/Robotests/Project/Files/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotests/Project/Files/");
            if (!Directory.Exists("C:/RenbeLio/Robotests/Project/Files/Local DB/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotests/Project/Files/Local DB/");
            if (!Directory.Exists("C:/RenbeLio/Robotests/Project/Files/Logs/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotests/Project/Files/Logs/");
            if (!Directory.Exists("C:/RenbeLio/Robotests/Project/Files/Temp/"))
                Directory.CreateDirectory("C:/RenbeLio/Robotests/Project/Files/Temp/");

            if (!Directory.Exists("C:/RenbeLio/RndTools/Project/Files/"))
                Directory.CreateDirectory("C:/RenbeLio/RndTools/Project/Files/");
            if (!Directory.Exists("C:/RenbeLio/RndTools/Project/Files/Temp/"))
                Directory.CreateDirectory("C:/RenbeLio/RndTools/Project/Files/Temp/");
            if (!Directory.Exists("C:/RenbeLio/RndTools/Project/Files/Logs/"))
                Directory.CreateDirectory("C:/RenbeLio/RndTools/Project/Files/Logs/");
        }

        /// <summary>
        /// Only ever clears Stm_files_exist and Local_db_tamplates_exist and never sets them true,
        /// so a passing check leaves each flag with the value it already had.
        /// </summary>
        public static void Check_for_local_files()
        {
            if (!Directory.Exists("C:/RenbeLio/STM Software Programmer/"))
                Stm_files_exist = false;
            else
                if (Directory.GetFiles("C:/RenbeLio/STM Software Programmer/", "*", SearchOption.AllDirectories).Sum(t => new FileInfo(t).Length) != 7352572)
            {
                // The STM folder counts as valid only when its files, subfolders included, add up
                // to exactly 7352572 bytes. Any other total clears the flag and removes the whole
                // folder, with read-only attributes reset first so the delete does not fail.
                Stm_files_exist = false;
                ForceDeleteDirectory("C:/RenbeLio/STM Software Programmer/");

            }
            // Local DB counts as missing when the folder is absent or its files add up to fewer
            // than 3 bytes, so an empty folder (total 0) fails. Application_local_folder_path must
            // end with a slash for this path to resolve.
            if (!Directory.Exists(Application_local_folder_path + "Local DB/"))
                Local_db_tamplates_exist = false;
            else
                if (Directory.GetFiles(Application_local_folder_path + "Local DB/", "*", SearchOption.AllDirectories).Sum(t => new FileInfo(t).Length) < 3)
                Local_db_tamplates_exist = false;

        }


        /// <summary>
        /// Empties directory_path depth-first and leaves that folder itself in place. File
        /// attributes are not reset here, unlike in ForceDeleteDirectory.
        /// </summary>
        public static void Delete_all_files(string directory_path)
        {
            DirectoryInfo dir_info = new DirectoryInfo(directory_path);

            foreach (FileInfo fi in dir_info.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir_info.GetDirectories())
            {
                // The subfolder has to be emptied first, because the parameterless
                // DirectoryInfo.Delete only removes an empty directory and throws otherwise.
                Delete_all_files(di.FullName);
                di.Delete();
            }
        }

        public static void ForceDeleteDirectory(string path)
        {
            // The initializer writes the root's attributes straight away, so the path must already
            // exist. Every entry below it is then set to Normal, which clears ReadOnly, and only
            // then can the recursive Delete(true) remove them.
            var directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };

            foreach (var info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                info.Attributes = FileAttributes.Normal;
            }

            directory.Delete(true);
        }
        public static void Extract_zip_file(string zip_path, string extract_path)
        {
            // The two-argument overload throws instead of overwriting when a file it would extract
            // already exists in extract_path.
            ZipFile.ExtractToDirectory(zip_path, extract_path);
        }

        /// <summary>
        /// Sends one synchronous echo with the default timeout and returns true only for an
        /// IPStatus.Success reply. A PingException is logged and gives false, while other
        /// exceptions, such as one for a null address, reach the caller. The finally block disposes
        /// the Ping on every path.
        /// </summary>
        public static bool Send_ping(string adress)
        {
            bool is_connected = false;
            Ping ping = null;


            try
            {
                ping = new Ping();
                PingReply reply = ping.Send(adress);
                is_connected = (reply.Status == IPStatus.Success);
            }
            catch (PingException e)
            {
                Catch_exception(e);
            }
            finally
            {
                if (ping != null)
                {
                    ping.Dispose();
                }
            }

            return is_connected;
        }

        public static void Move_File(string source_file_path, string destination_file_path, bool delete_source_file)
        {
            // Copying with overwrite set replaces any existing destination. If the copy throws,
            // the exception leaves before the delete, so the source is never removed without a
            // finished copy.
            System.IO.File.Copy(source_file_path, destination_file_path, true);
            // Delete the file
            if (delete_source_file)
                System.IO.File.Delete(source_file_path);

        }

        /// <summary>
        /// Any exception is swallowed, so logging never breaks the caller. A line that failed to
        /// write stays queued in Log_file_messages and is written on a later call.
        /// </summary>
        public static void Add_line_to_log_file(string header, string data)
        {
            try
            {
                // Falls back to the Robotools files folder when logging starts before the folder
                // path has been set.
                if (Application_local_folder_path == null)
                    Application_local_folder_path = "C:/RenbeLio/Robotools/Project/Files/";

                // Stamps the time plus the day of the month, for example "14.03.27.1234 - 09:
                // Robot: connected." followed by a newline.
                Log_file_messages.Add(DateTime.Now.ToString("HH.mm.ss.ffff - dd") + ": " + header + ": " + data + "." + Environment.NewLine);
                // The loop has no increment. Each pass writes the element at index 0 and removes
                // it, so the queue drains in order, and an append that throws leaves that element
                // and every later one for the next call. All lines go to
                // Logs/<Start_application_date_time>.txt.
                for (int i = 0; i < Log_file_messages.Count();)
                {
                    System.IO.File.AppendAllText(Application_local_folder_path + "Logs/" + Start_application_date_time + ".txt", Log_file_messages[i]);
                    Log_file_messages.Remove(Log_file_messages[i]);
                }
            }
            catch (Exception)
            {

            }
        }

        public static void Open_debug_file()
        {
        }

        /// <summary>
        /// Reports its result only through SendFeedbackResponseEvent. It is false when there is no
        /// network or any step throws, and true once the mail has been handed off and the temporary
        /// files removed.
        /// </summary>
        public static void Send_Feedback(string subject, string message, bool attach_logs)
        {
            try
            {
                if (!Network_connection)
                {
                    Publish(new SendFeedbackResponseEvent(false));
                    return;
                }
                List<string> attached_files = new List<string>();

                if (attach_logs)
                {
                    // zip log file + system file
                    List<string> logs_files = new List<string>();

                    var dir = new DirectoryInfo(@"C:/RenbeLio/Robotools/Project/Files/Logs/");
                    // Takes the ten log files most recently written in the Robotools Logs folder,
                    // or fewer when fewer exist.
                    logs_files.AddRange(dir.GetFiles().OrderByDescending(fi => fi.LastWriteTime).Take(10).Select(n => n.FullName));
                    // Leaves the zip at Temp/zip temp.zip and its staging folder at Temp/zip temp.
                    // Both paths are attached and deleted below.
                    Extract_files_to_zip(logs_files);
                    // The file is appended to, so it starts with this timestamp only because the
                    // cleanup below deleted the previous copy.
                    File.AppendAllText(Application_local_folder_path + "Temp/system_view.txt", DateTime.Now.ToString() + Environment.NewLine);
                    // Passing true reads the telemetry names from the current Robot_api even when
                    // no robot is connected, so the last connected robot's values are reported.
                    List<string> telemetrey_data_string = Get_enum_as_list(nameof(Rk_api.TelemetryIndex), true);
                    foreach (string telemetry_name in telemetrey_data_string)
                    {
                        // Picks the stored response of the Telemetry message and then the
                        // parameter at the value of each telemetry name. Get_index_of_enum_value
                        // gives -1 for a name it cannot find, and the indexer then throws into the
                        // catch below, which publishes false.
                        string telemetry_value = Response_info[Get_index_of_enum_value(nameof(Rk_api.ApiMessageId), Rk_api.ApiMessageId.Telemetry.ToString())].api_parameters[Get_index_of_enum_value(nameof(Rk_api.TelemetryIndex), telemetry_name)].parameter.ToString();
                        File.AppendAllText(Application_local_folder_path + "Temp/system_view.txt", telemetry_name + ": " + telemetry_value + Environment.NewLine);
                    }
                    attached_files.AddRange(new string[]{@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp.zip",
                         Application_local_folder_path + "Temp/system_view.txt" });
                }

                List<string> mail_address = new List<string>();
                // Debug mode sends the mail to a different recipient than normal mode.
                if (Get_debug_mode())
                {
                    mail_address.Add("debug.user@company.example");
                }
                else
                    mail_address.Add("support@company.example");

                // Passes no CC list and a font size of "15" instead of Send_mail's default of
                // "30".
                Send_mail(mail_address, subject, message, null, attached_files, "Ariel", "15");

                // The temporary files exist only when logs were attached. If Send_mail throws,
                // this cleanup is skipped, and the next Extract_files_to_zip clears the stale
                // staging folder and zip anyway.
                if (attach_logs)
                {
                    Directory.Delete(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp", true);
                    System.IO.File.Delete(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp.zip");
                    System.IO.File.Delete(@"C:/RenbeLio/Robotools/Project/Files/Temp/system_view.txt");
                }

                Publish(new SendFeedbackResponseEvent(true));
            }
            catch (Exception e)
            {
                Catch_exception(e);
                Publish(new SendFeedbackResponseEvent(false));
            }

        }

        public static bool Validate_Email_address(string email)
        {
            // Delegates the check completely to MailAPI.Is_valid_email.
            return MailAPI.Is_valid_email(email);
        }

        public static void Send_mail(List<string> mail_address, string subject, string message = "", List<string> cc_address = null,
            List<string> attached_files = null, string font = "Ariel", string font_size = "30")
        {
            // Builds a new MailAPI for every send, using the SMTP host on port 587, and forwards
            // every argument unchanged. A null cc_address or attached_files is passed on as it is.
            MailAPI mail_api = new MailAPI("<SMTP_USERNAME>", "<SMTP_PASSWORD>", "smtp.gmail.com", 587);
            mail_api.Send_Mail(mail_address, subject, message, cc_address, attached_files, font, font_size);           
        }

        /// <summary>
        /// Builds a zip out of the given files: it recreates an empty staging folder, copies each
        /// file into it flat by file name, replaces any earlier zip and compresses the folder.
        /// Every failure is swallowed, so the caller cannot tell whether a new zip was made.
        /// </summary>
        public static void Extract_files_to_zip(List<string> files_to_attach)
        {
            try
            {
                if (Directory.Exists(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp"))
                {
                    Directory.Delete(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp", true);
                }
                Directory.CreateDirectory(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp");
                foreach (string s in files_to_attach)
                {
                    // The copy does not overwrite, so a second input with the same file name
                    // throws. The catch then ends the method before the zip is built.
                    File.Copy(s, @"C:/RenbeLio/Robotools/Project/Files/Temp//zip temp/" + Path.GetFileName(s));
                }
                // ZipFile.CreateFromDirectory throws when the target file already exists, so the
                // previous zip is removed first.
                if (File.Exists(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp.zip"))
                {
                    File.Delete(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp.zip");
                }
                ZipFile.CreateFromDirectory(@"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp",
               @"C:/RenbeLio/Robotools/Project/Files/Temp/zip temp.zip");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Deletes files, but not subfolders, whose CreationTime is before now minus days_before.
        /// For example, with days_before 7 at noon on the 20th, files created before noon on the
        /// 13th are removed. The first failure is logged and stops the remaining deletes.
        /// </summary>
        public static void Delete_old_log_file(string directory_path, int days_before)
        {
            try
            {
                var dir = new DirectoryInfo(directory_path);
                var files = new List<string>();
                // The file list is fully built before any delete runs, so the deletes do not
                // change the set being enumerated.
                files.AddRange(dir.GetFiles().Where(n => n.CreationTime < DateTime.Now.AddDays(-days_before)).Select(n => n.FullName));

                foreach (string f in files)
                {
                    System.IO.File.Delete(f);
                }
            }
            catch (Exception e)
            {
                Catch_exception(e);
            }
        }

        /// <summary>
        /// Rewrites, in place, every non-null cell from column index 8 onward as capitalised words
        /// joined by single spaces, and returns the same table object. Columns 0 to 7 are not
        /// touched. Example: "MAIN_board-v2.0" becomes "main board v2 0" after lowering and
        /// replacing, and then "Main Board V2 0". Only the first letter of each word is raised, and
        /// the lowering has already been applied to the rest.
        /// </summary>
        public static DataTable Order_datatable(ref DataTable data_table)
        {
            for (int i = 0; i < data_table.Rows.Count; i++)
            {
                for (int j = 8; j < data_table.Rows[i].ItemArray.Count(); j++)
                {
                    if (data_table.Rows[i][j] != DBNull.Value)
                    {
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().ToLower();
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace("_", " ");
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace("-", " ");
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace(".", " ");
                        // Splitting on single spaces gives empty entries wherever spaces repeat,
                        // for example where "_-" stood side by side. The check below skips them,
                        // so such runs collapse to one space.
                        List<string> information_splited = data_table.Rows[i][j].ToString().Split(' ').ToList();
                        data_table.Rows[i][j] = "";
                        for (int k = 0; k < information_splited.Count(); k++)
                        {
                            if (information_splited[k] != "")
                                data_table.Rows[i][j] = data_table.Rows[i][j].ToString() + char.ToUpper(information_splited[k][0]) + information_splited[k].Substring(1) + " ";
                        }
                        // This drops the trailing space added after the last word; a value with no
                        // words stays an empty string.
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().TrimEnd(' ');
                    }
                }
            }
            return data_table;
        }

        public static List<string> Get_all_robot_configurations(RobotType robot_type)
        {
            // Compares each row's Robot_type with robot_type.GetHashCode(), which for an int-based
            // enum is its numeric value. Matches are returned in table order as strings, and
            // duplicates are kept.
            return (from configuration in Software_version_table.FindAll(configurations =>
                     configurations.Robot_type == robot_type.GetHashCode())
                    select configuration.Configuration).ToList<int>().ConvertAll(x => x.ToString());
        }

        /// <summary>
        /// Only robot devices are handled. RS maps to RsAPI, while RC, RX and RK all share RcAPI
        /// here. Any other device or robot type gives an empty list.
        /// </summary>
        public static List<string> Get_all_api_messages(DeviceType deviceType, RobotType robot_type)
        {
            Type device_api;
            switch (deviceType)
            {
                case DeviceType.Robot:
                    switch (robot_type)
                    {
                        case RobotType.RS_robot:
                            device_api = typeof(RsAPI);
                            break;
                        case RobotType.RC_robot:
                        case RobotType.RX_robot:
                        case RobotType.RK_robot:
                            device_api = typeof(RcAPI);
                            break;
                        default:
                            return new List<string>();
                    }
                    break;
                default:
                    return new List<string>();
            }
            // The nested enum is found by name as "<API class full name>+ApiMessageId"; no API
            // object is built, because a new one would take the robot link over.
            Type enum_object = Type.GetType(device_api.ToString() + "+ApiMessageId");
            List<string> messages_list = new List<string>();
            // Enum.GetValues lists the members sorted by their numeric value, not in the order
            // they are declared.
            foreach (var enumValue in Enum.GetValues(enum_object))
            {
                messages_list.Add(enumValue.ToString());
            }
            return messages_list;
        }

        /// <summary>
        /// Accepts only "Miscellaneous", which it reads as the nested MiscellaneousType enum of
        /// RsAPI or RcAPI. Any other name, device or robot type gives an empty list.
        /// </summary>
        public static List<string> Get_api_message_details(DeviceType deviceType, RobotType robot_type, string enum_name)
        {
            Type device_api;
            switch (deviceType)
            {
                case DeviceType.Robot:
                    switch (robot_type)
                    {
                        case RobotType.RS_robot:
                            device_api = typeof(RsAPI);
                            break;
                        case RobotType.RC_robot:
                        case RobotType.RX_robot:
                        case RobotType.RK_robot:
                            device_api = typeof(RcAPI);
                            break;
                        default:
                            return new List<string>();
                    }
                    if (enum_name == "Miscellaneous")
                        enum_name = "MiscellaneousType";
                    else
                        return new List<string>();
                    break;
                default:
                    return new List<string>();
            }
            Type enum_object = Type.GetType(device_api.ToString() + "+" + enum_name);
            List<string> details_list = new List<string>();
            foreach (var enumValue in Enum.GetValues(enum_object))
            {
                details_list.Add(enumValue.ToString());
            }
            return details_list;
        }

        /// <summary>
        /// Despite its name, it returns the member's numeric value rather than its position. For
        /// example, a member declared third with value 10 gives 10. The nested type is resolved on
        /// the runtime type of Robot_api, so the answer follows whichever robot API is currently
        /// held. A missing type or member, or a non-int enum, gives -1, and only the failure cases
        /// are logged.
        /// </summary>
        public static int Get_index_of_enum_value(string type, string value)
        {
            try
            {
                Type enum_object = Type.GetType(Robot_api.GetType().ToString() + "+" + type);// robot_ api is rc or rs
                foreach (var enumValue in Enum.GetValues(enum_object))
                {
                    if (enumValue.ToString() == value)
                        return (int)enumValue;
                }
            }
            catch (Exception)
            {
                Catch_exception(new Exception("invalid enum index"));
            }
            return -1;
        }

        /// <summary>
        /// Returns an empty list while no robot is connected unless get_last_connected_robot is
        /// true. Unlike the device-based overload it does not check the resolved type, so enum_type
        /// must name an existing nested enum of Robot_api's type.
        /// </summary>
        public static List<string> Get_enum_as_list(string enum_type, bool get_last_connected_robot = false)
        {
            if (!Robot_info.Is_connected && !get_last_connected_robot)
                return new List<string>();
            Type enum_object = Type.GetType(Robot_api.GetType().ToString() + "+" + enum_type);
            List<string> command_list = new List<string>() { };
            foreach (var enumValue in Enum.GetValues(enum_object))
            {
                command_list.Add(enumValue.ToString());
            }
            return command_list;
        }

        /// <summary>
        /// Tries the suffixes "Index", "Type" and "Parameters" in that order and returns the first
        /// that yields any names. For example, "Telemetry" is first looked up as "TelemetryIndex".
        /// An empty list means none of the three exist or all of them are empty.
        /// </summary>
        public static List<string> Get_sub_enum_as_list(DeviceType deviceType, RobotType robot_type, string enum_name)
        {
                List<string> list_of_enum = Get_enum_as_list(deviceType, robot_type, enum_name + "Index");
                if (list_of_enum.Count() > 0)
                {
                    return list_of_enum;
                }

                list_of_enum = Get_enum_as_list(deviceType, robot_type, enum_name + "Type");
                if (list_of_enum.Count() > 0)
                {
                    return list_of_enum;
                }

                list_of_enum = Get_enum_as_list(deviceType, robot_type, enum_name + "Parameters");
                if (list_of_enum.Count() > 0)
                    return list_of_enum;

                return new List<string>();
        }

        public static List<string> Get_enum_as_list(DeviceType deviceType, RobotType robot_type, string enum_name)
        {
            // The type name comes from the device and robot type rather than from Robot_api, so it
            // works without a connection. An unknown name or a missing type gives an empty list
            // instead of throwing.
            string api_name = Get_api_name_of_device(deviceType, robot_type);
            if (api_name == String.Empty)
                return new List<string>();
            Type enum_object = Type.GetType(api_name + "+" + enum_name);// robot_ api is rc or rs
            if (enum_object == null)
                return new List<string>();
            List<string> command_list = new List<string>() { };
            foreach (var enumValue in Enum.GetValues(enum_object))
            {
                command_list.Add(enumValue.ToString());
            }
            return command_list;
        }

        /// <summary>
        /// Maps each member's numeric value to its name, since GetHashCode of an int-based enum
        /// returns that value. Two members with the same value would make Add throw, so the enum's
        /// values must be distinct.
        /// </summary>
        public static Dictionary<int, string> Get_enum_as_dictionary(DeviceType deviceType, RobotType robot_type, string enum_name)
        {
            Dictionary<int, string> commands_dictionary = new Dictionary<int, string>();
            string api_name = Get_api_name_of_device(deviceType, robot_type);
            if (api_name == String.Empty)
                return commands_dictionary;
            Type enum_object = Type.GetType(api_name + "+" + enum_name);// robot_ api is rc or rs
            if (enum_object == null)
                return commands_dictionary;
            foreach (var enumValue in Enum.GetValues(enum_object))
            {
                commands_dictionary.Add(enumValue.GetHashCode(), enumValue.ToString());
            }
            return commands_dictionary;
        }

        /// <summary>
        /// Gives the largest numeric value of a nested enum of Robot_api's type. Cast&lt;int&gt;
        /// needs an int-based enum, and Max throws for an enum with no members.
        /// </summary>
        public static int Get_max_value_of_enum(string type)
        {

            Type enum_object = Type.GetType(Robot_api.GetType().ToString() + "+" + type);
            return Enum.GetValues(enum_object).Cast<int>().Max();
        }

        /// <summary>
        /// Unlike the RsAPI/RcAPI switches above, RX and RK get their own API types here. An
        /// unlisted robot type, Gsm or any other device returns "", which callers compare with
        /// String.Empty.
        /// </summary>
        public static string Get_api_name_of_device(DeviceType deviceType, RobotType robot_type)
        {
            switch (deviceType)
            {

                case DeviceType.Robot:
                    switch (robot_type)
                    {
                        case RobotType.RS_robot:
                            return "Server.RsAPI";
                        case RobotType.RC_robot:
                            return "Server.RcAPI";
                        case RobotType.RX_robot:
                            return "Server.RxAPI";
                        case RobotType.RK_robot:
                            return "Server.RkAPI";
                    }
                    break;
                case DeviceType.Mulitimeter:
                    return "Server.MultimeterAPI";
                case DeviceType.ATE:
                    return "Server.AteAPI";
                case DeviceType.DockingStation:
                    return "Server.DockingStationAPI";
                case DeviceType.Gsm:
                    break;
            }
            return "";
        }

        private static async Task File_download_http(string remote_server_http_path, string local_path)
        {
            // Hands the download to HttpAPI.File_download together with the server login. The task
            // finishes when that call does.
            await HttpAPI.File_download(remote_server_http_path, local_path, "<SERVER_USERNAME>", "<SERVER_PASSWORD>");
        }
        private static async Task<int> File_size_http(string remote_server_http_path)
        {
            // Passes the size reported by HttpAPI.File_size straight through.
            return await HttpAPI.File_size(remote_server_http_path);
        }

        /// <summary>
        /// Sets the shared software_version_local_full_path to Software Versions/ plus the file
        /// name taken from Robot_info.Software_update_version_path. A local file already at that
        /// path is kept as it is, with no size check and no download.
        /// </summary>
        private static void Download_software_verion()
        {
            string file_name = Path.GetFileName(Robot_info.Software_update_version_path);
            software_version_local_full_path = Application_local_folder_path + "Software Versions/" + file_name;
            int retry = 0;
            int ftp_file_size = 0;
            int local_file_size = 0;
            if (!File.Exists(software_version_local_full_path))
            {
                FtpAPI connection_test = new FtpAPI("<SOFTWARE_FTP_USERNAME>", "<SOFTWARE_FTP_PASSWORD>");
                ftp_file_size = connection_test.File_size(Robot_info.Software_update_version_path);
                // A server size of 0 only changes the progress message. The download attempts
                // below still run.
                if (ftp_file_size == 0)
                    Publish(new UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 0, "Can't Find the file in the server"
                      + ", Please check your FTP connection and the robot serial number"));
                else
                    Publish(new UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 0, "Download Burning File"));
                // Makes at most 3 attempts: retry reaches 3 after the third pass and the loop
                // stops, unless the local size already matched the server size earlier.
                do
                {
                    connection_test.File_download(Robot_info.Software_update_version_path, software_version_local_full_path, true, ftp_file_size);
                    local_file_size = (int)new FileInfo(software_version_local_full_path).Length;
                    retry++;
                } while (local_file_size != ftp_file_size && retry != 3);
                // A file still of another size than the server's is not kept, so it is
                // downloaded again.
                if (local_file_size != ftp_file_size)
                    File.Delete(software_version_local_full_path);
            }
        }


        private static bool Check_sql_connection(string db_path, string user_name, string pass, string port)
        {

            try
            {
                // The port is appended straight onto db_path, so any separator must already be
                // part of one of the two strings.
                SqlAPI sql_api = new SqlAPI
                {
                    Database_path = db_path + port,
                    Database_username = user_name,
                    Database_password = pass,
                    Database_initial_catalog = SQL_SERVER_ROBOTOOLS
                };
                // The FTP timeout value is reused as the SQL connect timeout, passed as a string.
                // The connection is closed right away, since only reachability is being tested,
                // and any exception gives false.
                bool IsConnected = sql_api.Connect(Check_ftp_connection_timeout.ToString());
                sql_api.Disconnect();
                return IsConnected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Check_local_sql_connection(string db_path, string user_name, string pass)
        {
            try
            {
                var database = new AccessOleDbAPI();
                database.Database_path = db_path;
                database.Database_username = user_name;
                database.Database_password = pass;
                database.Database_initial_catalog = SQL_SERVER_ROBOTOOLS;
                // Same probe as Check_sql_connection, but through the OLE DB API and with a fixed
                // timeout argument of "3".
                bool IsConnected = database.Connect("3");
                database.Disconnect();
                return IsConnected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Check_ftp_connection(string ftp_path, string user_name, string pass)
        {
            try
            {
                // Asks for a passive, binary directory listing within
                // Check_ftp_connection_timeout. Getting any response counts as connected, and it
                // is closed at once to release the connection. Failures surface as exceptions,
                // which both catch blocks turn into false.
                FtpWebRequest webRequest = (FtpWebRequest)WebRequest.Create(ftp_path);
                webRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                webRequest.Credentials = new NetworkCredential(user_name, pass);
                webRequest.UsePassive = true;
                webRequest.UseBinary = true;
                webRequest.Timeout = Check_ftp_connection_timeout;
                FtpWebResponse aux_webResponse = (FtpWebResponse)webRequest.GetResponse();
                if (aux_webResponse != null)
                {
                    aux_webResponse.Close();
                    return true;
                }
                else
                    return false;
            }
            catch (SocketException)
            {
                //no connection
                return false;
            }
            catch (Exception)
            {
                //no connection
                return false;
            }
        }

        private static bool Check_http_connection(string http_path, string user_name, string pass)
        {
            try
            {
                // A HEAD request asks for headers only, so reachability is tested without
                // downloading a body. No timeout is set here, so the request's default applies.
                HttpWebRequest request = WebRequest.Create(http_path) as HttpWebRequest;
                request.Credentials = new NetworkCredential(user_name, pass);
                request.Method = "HEAD";
                HttpWebResponse aux_webResponse = request.GetResponse() as HttpWebResponse;
                // StatusCode is read before Close (a closed response no longer gives it); only 200
                // counts as connected, and error codes throw and return false.
                HttpStatusCode status_code = aux_webResponse.StatusCode;
                aux_webResponse.Close();
                return status_code == HttpStatusCode.OK;
            }
            catch (SocketException)
            {
                //no connection
                return false;
            }
            catch (Exception)
            {
                //no connection
                return false;
            }
        }

        private static void Download_file_from_ftp(string ftp_file_path, string destination_path)
        {
            int retry = 0;
            int ftp_file_size = 0;
            int local_file_size = 0;
            string temp_local_path = destination_path + "/" + Path.GetFileName(ftp_file_path);

            if (!Directory.Exists(destination_path))
                Directory.CreateDirectory(destination_path);
            FtpAPI connection_test = new FtpAPI("<SERVER_USERNAME>", "<SERVER_PASSWORD>");
            ftp_file_size = connection_test.File_size(ftp_file_path);
            // The loop continues while the sizes differ and retry is at most 3, so up to 4
            // downloads run. Unlike Download_software_verion, a file whose size still differs is
            // left in place, and exceptions reach the caller.
            do
            {
                connection_test.File_download(ftp_file_path, temp_local_path, true, ftp_file_size);
                local_file_size = (int)new FileInfo(destination_path + "/" + Path.GetFileName(ftp_file_path)).Length;
                retry++;
            } while (local_file_size != ftp_file_size && retry <= 3);
        }

        public static List<string> Get_Baud_rate_List()
        {
            // Returns a new list on every call, with the rates as ascending strings.
            return new List<string>() { "9600", "19200", "38400", "57600", "115200" };
        }
    }
}
