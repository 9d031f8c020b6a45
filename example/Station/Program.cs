using System;
using System.Linq;
using System.Threading;
using Server;
using Server.Events;

namespace Station
{
    /// <summary>
    /// The client's part: prints every published event, starts the station, adds the robot on a
    /// serial port and searches it on the given port, then stays up until Enter.
    /// Arguments: [project type: Robotools | Robotest | Devtools] [serial port].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var project_type = args.Length > 0 ? Enum.Parse<GlobalVariables.ProjectType>(args[0], true) : GlobalVariables.ProjectType.Robotools;
            string port = args.Length > 1 ? args[1] : null;

            Publisher.Instance.Event_published += (sender, e) => Console.WriteLine(Describe(e));

            Manager.Client_up(project_type, "1.0");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port);
            Manager.Find_robot(true, port);

            Console.WriteLine("Station up (" + project_type + ", port " + (port ?? "none") + "); press Enter to stop.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
        }

        private static string Describe(BaseEventArgs e)
        {
            var values = e.GetType().GetProperties()
                .Where(p => p.Name != nameof(BaseEventArgs.Time_stamp))
                .Select(p => p.Name + "=" + Format(p.GetValue(e)));
            return DateTime.Now.ToString("HH:mm:ss.fff") + " " + e.GetType().Name + " " + string.Join(", ", values);
        }

        private static string Format(object value)
        {
            if (value is string || value == null)
                return "\"" + value + "\"";
            if (value is System.Collections.IEnumerable list)
                return "[" + list.Cast<object>().Count() + " items]";
            return value.ToString();
        }
    }
}
