using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Server.API
{
    /// <summary>
    /// A link to a device (serial port or HTTP client). Received bytes go into a 1024-byte cyclic
    /// buffer at Receive_buffer_cyclic_index, and Incoming_byte_auto_reset_event is set after them.
    /// </summary>
    public abstract class CommunicationType
    {
        public const int RECEIVE_BUFFER_SIZE = 1024;
        public byte[] Incomming_buffer = new byte[RECEIVE_BUFFER_SIZE];
        public int Receive_buffer_cyclic_index = 0;
        public AutoResetEvent Incoming_byte_auto_reset_event;
        public object Communication_port;
        /// <summary>
        /// Milliseconds Find_robot waits for the configuration reply.
        /// </summary>
        public int Robot_get_configuration_wait_time { get; set; } = 500;
        private int polled_read_index = 0;

        public abstract bool Open(int retries = 1, bool discard_buffers = true);
        public abstract bool Close(string caller);
        public abstract bool Is_open();
        public abstract void Write(byte[] data, int offset, int count);

        public virtual bool Update_port_parameters(string port, GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type) => false;
        public virtual bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool new_session) => false;
        public virtual List<string> Get_ports_name() => new List<string>();
        public virtual List<string> Get_available_port_names() => Get_ports_name();
        public virtual string Get_port_name() => string.Empty;
        public virtual void Add_new_locked_comport(string port) { }
        public virtual void Dtr_enable(bool enable) { }

        /// <summary>
        /// Instance binding: the caller's event becomes the link's event (a null one receives the link's).
        /// </summary>
        protected void Bind_incoming_event(ref AutoResetEvent incoming_event)
        {
            if (incoming_event == null)
                incoming_event = Incoming_byte_auto_reset_event;
            else
                Incoming_byte_auto_reset_event = incoming_event;
        }

        /// <summary>
        /// Stores received bytes in the cyclic buffer and signals the reader.
        /// </summary>
        protected void Add_received_bytes(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Incomming_buffer[Receive_buffer_cyclic_index] = data[i];
                Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % RECEIVE_BUFFER_SIZE;
            }
            Incoming_byte_auto_reset_event?.Set();
        }

        #region Polled reads

        /// <summary>
        /// Bytes in the cyclic buffer not yet taken by Read_byte.
        /// </summary>
        public int Bytes_to_read()
        {
            return (Receive_buffer_cyclic_index - polled_read_index + RECEIVE_BUFFER_SIZE) % RECEIVE_BUFFER_SIZE;
        }

        public byte Read_byte()
        {
            byte value = Incomming_buffer[polled_read_index];
            polled_read_index = (polled_read_index + 1) % RECEIVE_BUFFER_SIZE;
            return value;
        }

        public void Discard_in_buffer()
        {
            polled_read_index = Receive_buffer_cyclic_index;
        }

        #endregion Polled reads
    }

    /// <summary>
    /// The station's serial port, shared by every device class.
    /// </summary>
    public class ComPort : CommunicationType
    {
        private const int ROBOT_BAUD_RATE = 115200;
        private const int MULTIMETER_BAUD_RATE = 2400;
        /// <summary>
        /// Milliseconds a write may take; a port whose device went away would keep it for ever.
        /// </summary>
        private const int WRITE_TIMEOUT = 1000;
        private static readonly object lockObj = new object();
        private static ComPort instance;
        private SerialPort serial_port;
        private readonly List<string> locked_ports = new List<string>();
        private bool dtr_enable = false;

        private ComPort()
        {
            Replace_serial_port("COM1", ROBOT_BAUD_RATE);
        }

        /// <summary>
        /// A port whose device went away (unplugged, powered off) cannot be used or closed again,
        /// so it is left behind and a new, closed port with the same settings takes its place.
        /// </summary>
        private void Replace_serial_port(string port_name, int baud_rate)
        {
            serial_port = new SerialPort(port_name, baud_rate, Parity.None, 8, StopBits.One) { WriteTimeout = WRITE_TIMEOUT };
            serial_port.DataReceived += Serial_port_data_received;
            Communication_port = serial_port;
        }

        public static ComPort Instance(ref AutoResetEvent incoming_event)
        {
            lock (lockObj)
            {
                if (instance == null)
                    instance = new ComPort();
                instance.Bind_incoming_event(ref incoming_event);
                return instance;
            }
        }

        private void Serial_port_data_received(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = (SerialPort)sender;
            System.IO.Stream stream = null;
            try
            {
                stream = port.BaseStream;
                int count = port.BytesToRead;
                if (count <= 0)
                    return;
                byte[] data = new byte[count];
                count = port.Read(data, 0, count);
                Add_received_bytes(data, count);
            }
            catch (Exception ex)
            {
                // A read that fails while the port stays open on the same stream means its device
                // went away: the port then neither reads nor writes (on Linux its next write and
                // its close wait for ever), so it is left behind at once, as after a failed write.
                lock (lockObj)
                    if (port == serial_port && port.IsOpen && port.BaseStream == stream)
                        Replace_serial_port(port.PortName, port.BaudRate);
                Manager.Catch_exception(ex, "Serial_port_data_received");
            }
        }

        /// <summary>
        /// Opens the port, trying up to retries times; an open port stays as it is. An access
        /// refusal on the last try is thrown to the caller.
        /// </summary>
        public override bool Open(int retries = 1, bool discard_buffers = true)
        {
            lock (lockObj)
            {
                for (int i = 0; i < retries && !serial_port.IsOpen; i++)
                {
                    try
                    {
                        serial_port.Open();
                    }
                    catch (Exception ex)
                    {
                        if (i == retries - 1 && ex is UnauthorizedAccessException)
                            throw;
                        Thread.Sleep(20);
                    }
                }
                if (serial_port.IsOpen && dtr_enable)
                    Dtr_enable(true);
                // Only the link's buffer is discarded: flushing the port's input would keep it (on
                // Linux) from raising the receive event again until as many new bytes had come,
                // so the device's next replies would go unread.
                if (serial_port.IsOpen && discard_buffers)
                {
                    serial_port.DiscardOutBuffer();
                    Discard_in_buffer();
                }
                // The reader takes this link's buffer up before the device's first bytes arrive.
                Incoming_byte_auto_reset_event?.Set();
                return serial_port.IsOpen;
            }
        }

        public override bool Close(string caller)
        {
            lock (lockObj)
            {
                try
                {
                    if (serial_port.IsOpen)
                    {
                        Manager.Add_line_to_log_file("Close Comport", serial_port.PortName + " closed by " + caller);
                        serial_port.Close();
                    }
                }
                catch (Exception ex)
                {
                    Manager.Catch_exception(ex, "Close");
                }
                return !serial_port.IsOpen;
            }
        }

        public override bool Is_open() => serial_port.IsOpen;

        public override void Write(byte[] data, int offset, int count)
        {
            SerialPort port = serial_port;
            try
            {
                port.Write(data, offset, count);
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Write");
                // Only the port written to is left behind; one that took its place meanwhile stays.
                lock (lockObj)
                    if (port == serial_port)
                        Replace_serial_port(port.PortName, port.BaudRate);
            }
        }

        /// <summary>
        /// Sets the port name and the serial settings of the device; the port is reopened by the
        /// next Open.
        /// </summary>
        public override bool Update_port_parameters(string port, GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            lock (lockObj)
            {
                if (port == null || port == string.Empty)
                    return false;
                if (serial_port.IsOpen && serial_port.PortName != port)
                    serial_port.Close();
                if (!serial_port.IsOpen)
                    serial_port.PortName = port;
                serial_port.BaudRate = device_type == GlobalVariables.DeviceType.Mulitimeter ? MULTIMETER_BAUD_RATE : ROBOT_BAUD_RATE;
                return true;
            }
        }

        public override List<string> Get_ports_name() => SerialPort.GetPortNames().ToList();

        /// <summary>
        /// The system's ports without those found locked by another program.
        /// </summary>
        public override List<string> Get_available_port_names() => Get_ports_name().Where(p => !locked_ports.Contains(p)).ToList();

        public override string Get_port_name() => serial_port.PortName;

        public override void Add_new_locked_comport(string port)
        {
            if (!locked_ports.Contains(port))
                locked_ports.Add(port);
        }

        /// <summary>
        /// DTR is set once the port is open; a port without modem lines (a pseudo-terminal, some
        /// USB adapters) refuses it and is used without it.
        /// </summary>
        public override void Dtr_enable(bool enable)
        {
            dtr_enable = enable;
            if (!serial_port.IsOpen)
                return;
            try
            {
                serial_port.DtrEnable = enable;
            }
            catch (System.IO.IOException ex)
            {
                Manager.Add_line_to_log_file("Dtr Enable", serial_port.PortName + " - " + ex.Message);
            }
        }
    }
}
