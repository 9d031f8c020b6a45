// Stand-in for the firmware programmers (SW_Version_Programmer and STM_Software_Programmer)
// that Manager calls to burn a firmware file into a robot over its serial port. Both read an
// Intel HEX file and write it page by page to the boot loader of the robot stand-in
// (stubs/robot/robot.py, which describes the boot loader's bytes), then start the new image.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using static Server.Parameters;

namespace Programmers
{
    /// <summary>
    /// Programs an Intel HEX file into the boot loader on a serial port, counting the pages sent.
    /// </summary>
    internal class Boot_loader_programmer
    {
        private const int PAGE_SIZE = 128;
        private const int ANSWER_TIMEOUT = 1000;
        private const byte SYNC = 0x7F, ACK = 0x79, WRITE = 0x31, GO = 0x21;

        public uint Total_pages;
        public uint Sent_pages;
        public string Text = string.Empty;

        /// <summary>
        /// Burns the file given in the parameter array; returns PASS or FAIL with Text saying why.
        /// </summary>
        public int Program(string[] update_version_data)
        {
            SortedDictionary<uint, byte> image;
            try
            {
                image = Read_hex_file(update_version_data[BURN_PARAMS.LOCATION]);
            }
            catch (Exception ex)
            {
                Text = ex.Message;
                return (int)RESULT.FAIL;
            }
            var pages = image.GroupBy(item => item.Key / PAGE_SIZE).ToList();
            Total_pages = (uint)pages.Count;
            if (!int.TryParse(update_version_data[BURN_PARAMS.BAUDRATE], out int baud_rate)) baud_rate = 115200;
            try
            {
                using (var port = new SerialPort(update_version_data[BURN_PARAMS.SER], baud_rate))
                {
                    port.ReadTimeout = ANSWER_TIMEOUT;
                    port.Open();
                    // The robot may still be sending frames when the boot loader starts, so the
                    // first answer is dropped and the second SYNC must be acknowledged.
                    port.Write(new[] { SYNC }, 0, 1);
                    Thread.Sleep(100);
                    port.DiscardInBuffer();
                    if (!Command(port, new[] { SYNC }))
                    {
                        Text = "No answer from the boot loader";
                        return (int)RESULT.FAIL;
                    }
                    foreach (var page in pages)
                    {
                        uint address = page.Key * PAGE_SIZE;
                        var data = new byte[PAGE_SIZE];
                        for (int i = 0; i < PAGE_SIZE; i++) data[i] = image.TryGetValue(address + (uint)i, out byte value) ? value : (byte)0xFF;
                        var command = new List<byte> { WRITE, (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address, PAGE_SIZE };
                        command.AddRange(data);
                        command.Add((byte)command.Skip(1).Sum(b => b));
                        if (!Command(port, command.ToArray()))
                        {
                            Text = "Page " + (Sent_pages + 1) + " of " + Total_pages + " was refused by the boot loader";
                            return (int)RESULT.FAIL;
                        }
                        Sent_pages++;
                    }
                    if (!Command(port, new[] { GO }))
                    {
                        Text = "The boot loader refused the image";
                        return (int)RESULT.FAIL;
                    }
                }
            }
            catch (Exception ex)
            {
                Text = ex.Message;
                return (int)RESULT.FAIL;
            }
            Text = string.Empty;
            return (int)RESULT.PASS;
        }

        private static bool Command(SerialPort port, byte[] command)
        {
            port.Write(command, 0, command.Length);
            try
            {
                return port.ReadByte() == ACK;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Data (00), end of file (01) and extended linear address (04) records; every record's
        /// bytes must sum to 0.
        /// </summary>
        private static SortedDictionary<uint, byte> Read_hex_file(string path)
        {
            var image = new SortedDictionary<uint, byte>();
            uint upper_address = 0;
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line == string.Empty) continue;
                byte[] record;
                try
                {
                    if (line[0] != ':') throw new FormatException();
                    record = Convert.FromHexString(line.Substring(1));
                }
                catch (FormatException)
                {
                    throw new InvalidDataException("Bad record in line " + (n + 1) + " of the hex file");
                }
                if (record.Length < 5 || record.Length != record[0] + 5 || record.Sum(b => b) % 256 != 0)
                    throw new InvalidDataException("Checksum error in line " + (n + 1) + " of the hex file");
                uint address = upper_address + (uint)((record[1] << 8) | record[2]);
                switch (record[3])
                {
                    case 0:
                        for (int i = 0; i < record[0]; i++) image[address + (uint)i] = record[4 + i];
                        break;
                    case 1:
                        return image;
                    case 4:
                        upper_address = (uint)((record[4] << 24) | (record[5] << 16));
                        break;
                }
            }
            return image;
        }
    }
}

namespace SW_Version_Programmer
{
    /// <summary>
    /// Burns on its own thread; m_result stays PENDING until it ends.
    /// </summary>
    public class FormMain
    {
        public int m_result = (int)RESULT.NO_RESULT;
        public string user_info_str = string.Empty;
        private readonly string[] update_version_data;
        private readonly Programmers.Boot_loader_programmer programmer = new Programmers.Boot_loader_programmer();

        public FormMain(string[] update_version_data)
        {
            this.update_version_data = update_version_data;
        }

        public void Start_programming()
        {
            m_result = (int)RESULT.PENDING;
            user_info_str = "Burning";
            new Thread(() =>
            {
                int result = programmer.Program(update_version_data);
                user_info_str = programmer.Text;
                m_result = result;
            }) { IsBackground = true }.Start();
        }

        public uint Get_received_pages_number() => programmer.Sent_pages;
        public uint Get_total_pages_number() => programmer.Total_pages;
    }
}

namespace STM_Software_Programmer
{
    /// <summary>
    /// Start takes the parameters; Software_version_program_start burns and returns when done.
    /// </summary>
    public class FormMain
    {
        public int m_result = (int)RESULT.NO_RESULT;
        private string[] update_version_data;

        public FormMain(object owner) { }

        public void Start(bool show, string[] update_version_data)
        {
            this.update_version_data = update_version_data;
        }

        public void Software_version_program_start()
        {
            m_result = new Programmers.Boot_loader_programmer().Program(update_version_data);
        }
    }
}
