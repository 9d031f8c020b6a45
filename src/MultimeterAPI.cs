/*
 * Reads a multimeter's display stream from a serial port on a background thread and turns it into
 * numbers. Incoming_communication_handler syncs on a byte whose high nibble is 14, collects the
 * next 14 bytes and passes them to Analyze_Incoming_communication_packet. That method rebuilds
 * four digits, the sign, decimal points, unit and unit prefix. Every reading goes to Result, but
 * only the first per unit after Measurement_clear is kept in the static Measurement arrays. The
 * public getters read those static arrays, so all instances share the readings.
 */
using Server.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Server
{
    public class MultimeterAPI : DeviceTypeAPI
    {
        /// <summary>
        /// Units_Size is 8, so the arrays below have nine slots, None at 0 through Units_Size at 8.
        /// </summary>
        enum Units_Id { None = 0, Ampere, mAmpere, uAmpere, Celsius, Hz, Ohm, Volt, Units_Size }

        private static double Measurement_number = 0;
        private static string Measurement_units = string.Empty;
        private static string Measurement_units_resolution = string.Empty;
        /// <summary>
        /// Indexed by Units_Id. Measurement_valid marks which slots hold a reading kept since the
        /// last Measurement_clear.
        /// </summary>
        private static double[] Measurement = new double[(int)Units_Id.Units_Size + 1];
        private static bool[] Measurement_valid = new bool[(int)Units_Id.Units_Size + 1];

        private static GlobalVariables.ConnectionType Multimeter_connection_type;
        public CommunicationType Multimeter_communication_device;
        public static AutoResetEvent Incoming_byte_auto_reset_event;
        private static System.Threading.Thread incoming_communication_buffer_handler_thread;
        
        /// <summary>
        /// Latest decoded value whatever its unit, overwritten by every packet.
        /// </summary>
        public static double Result;

        public MultimeterAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type)
        {
            Incoming_byte_auto_reset_event = new AutoResetEvent(true);
            Multimeter_communication_device = ComPort.Instance(ref Incoming_byte_auto_reset_event);
            Multimeter_communication_device.Dtr_enable(true);
            // Only one reader thread is kept; the previous instance's thread leaves its loop once
            // this one replaces it.
            incoming_communication_buffer_handler_thread = new System.Threading.Thread(Incoming_communication_handler)
            { IsBackground = true, Name = "Multimeter Api Incomming thread" };
            incoming_communication_buffer_handler_thread.Start();

        }

        public void Set_Connection_Type(GlobalVariables.ConnectionType connection_type)
        {
            Multimeter_connection_type = connection_type;
           // Stores the type and fetches the port again through ComPort.Instance, passing the same
           // event.
           Multimeter_communication_device = ComPort.Instance(ref Incoming_byte_auto_reset_event);
               
        }


        public override void Incoming_communication_handler()
        {
            byte state = 0;
            short length = 0;
            bool packet_valid = false;
            List<byte> _Incoming_communication_buffer = new List<byte> { };

            // The inner loop drains every available byte before this condition is checked again.
            while (incoming_communication_buffer_handler_thread == System.Threading.Thread.CurrentThread)
            {
                while (Multimeter_communication_device.Bytes_to_read() > 0)
                {
                    byte new_byte = Multimeter_communication_device.Read_byte();

                    switch (state)
                    {
                        case 0:
                            // Bytes are skipped until one in 0xE0 to 0xEF arrives. That byte is
                            // not stored, so buffer index 0 is the byte after it.
                            if ((new_byte >> 4) == 14) state = 1;
                            break;
                        case 1:
                            _Incoming_communication_buffer.Add(new_byte);
                            length++;
                            // Fourteen bytes after the sync byte make a packet. A sync-like byte
                            // inside them is kept as data, not taken as a new start.
                            if (length >= 14)
                            {
                                packet_valid = true; state = 0;
                            }
                            break;
                    }

                    if (packet_valid)
                    {
                        packet_valid = false;
                        // More than 28 waiting bytes, over two packets' worth, are thrown away so
                        // the next packet parsed is recent.
                        if (Multimeter_communication_device.Bytes_to_read() > 28) Multimeter_communication_device.Discard_in_buffer();
                        Analyze_Incoming_communication_packet(_Incoming_communication_buffer);
                        // Buffer and counter reset together so the next packet starts at index 0.
                        _Incoming_communication_buffer.Clear();
                        length = 0;
                    }
                }
            }
        }

        public override void Outgoing_communication_handler()
        {
        }
        
        /// <summary>
        /// Reads indices up to 12, so at least 13 bytes are needed; the handler always passes 14.
        /// </summary>
        public static void Analyze_Incoming_communication_packet(List<byte> incomming_communication_buffer)
        {
            List<byte> digits = new List<byte> { };
            List<bool> decimal_points = new List<bool> { };

            // Each digit spans two bytes: the low three bits of the first give bits 4 to 6, and
            // the low nibble of the second gives bits 0 to 3. Bit 3 of the first byte is the sign
            // for digit 1 and a decimal point flag for digits 2 to 4.
            int sign = ((incomming_communication_buffer[1] >> 3) & 1);
            int digit_1_not_decoded = (incomming_communication_buffer[2] & 0x0F) | ((incomming_communication_buffer[1] & 0x07) << 4);

            int decimal_point_1 = ((incomming_communication_buffer[3] >> 3) & 1);
            int digit_2_not_decoded = (incomming_communication_buffer[4] & 0x0F) | ((incomming_communication_buffer[3] & 0x07) << 4);

            int decimal_point_2 = ((incomming_communication_buffer[5] >> 3) & 1);
            int digit_3_not_decoded = (incomming_communication_buffer[6] & 0x0F) | ((incomming_communication_buffer[5] & 0x07) << 4);

            int decimal_point_3 = ((incomming_communication_buffer[7] >> 3) & 1);
            int digit_4_not_decoded = (incomming_communication_buffer[8] & 0x0F) | ((incomming_communication_buffer[7] & 0x07) << 4);

            // The first byte's nibble is the high nibble of each code, as for the digits, so a
            // code lies in 0 to 255.
            int Measurement_units_resolution_not_decoded = (incomming_communication_buffer[10] & 0x0F) | ((incomming_communication_buffer[9] & 0x0F) << 4);
            int Measurement_units_not_decoded = (incomming_communication_buffer[12] & 0x0F) | ((incomming_communication_buffer[11] & 0x0F) << 4);

            // Most significant digit first, matching the weights 1000, 100, 10 and 1 in
            // Display_get_number.
            digits.AddRange(new byte[] { Digit_get((byte)digit_1_not_decoded), Digit_get((byte)digit_2_not_decoded), Digit_get((byte)digit_3_not_decoded), Digit_get((byte)digit_4_not_decoded) });
            // The point flag from digit 2's byte comes first, so it becomes decimal_points[0].
            decimal_points.AddRange(new bool[] { Convert.ToBoolean(decimal_point_1), Convert.ToBoolean(decimal_point_2), Convert.ToBoolean(decimal_point_3) });

            Measurement_number = Display_get_number(digits, Convert.ToBoolean(sign), decimal_points);
            Measurement_units = Units_get((byte)Measurement_units_not_decoded);
            Measurement_units_resolution = Units_resolution_get((byte)Measurement_units_resolution_not_decoded);

            int unit_id = 0;
            Result = Measurement_number;
            // Prefix and unit are joined before matching, e.g. "m" and "A" give "mA". An unmatched
            // pair such as "kOhms" falls to None.
            switch (Measurement_units_resolution + Measurement_units)
            {
                case "A": unit_id = (int)Units_Id.Ampere; break;
                case "mA": unit_id = (int)Units_Id.mAmpere; break;
                case "uA": unit_id = (int)Units_Id.uAmpere; break;
                case "Ohms": unit_id = (int)Units_Id.Ohm; break;
                case "C": unit_id = (int)Units_Id.Celsius; break;
                case "V": unit_id = (int)Units_Id.Volt; break;
                case "Hz": unit_id = (int)Units_Id.Hz; break;
                default: unit_id = (int)Units_Id.None; break;
            }

            // Only the first reading per unit after Measurement_clear is kept. Later ones still
            // update Result but leave Measurement unchanged.
            if (Measurement_valid[unit_id] == false)
            {
                Measurement[unit_id] = Measurement_number;
                Measurement_valid[unit_id] = true;
            }

        }
        private static double Display_get_number(List<byte> digits, bool sign, List<bool> decimal_points)
        {
            // For example, digits 1, 2, 3, 4 give 1234. With decimal_points[0] set it becomes
            // 1.234, with [1] 12.34, and with [2] 123.4; a set sign makes it negative.
            int sign_multiplier = sign == true ? -1 : 1;
            double decimal_point_1 = decimal_points[2] == true ? 10 : 1;
            double decimal_point_2 = decimal_points[1] == true ? 100 : 1;
            double decimal_point_3 = decimal_points[0] == true ? 1000 : 1;

            return ((digits[0] * 1000) + (digits[1] * 100) + (digits[2] * 10) + digits[3]) / decimal_point_1 / decimal_point_2 / decimal_point_3 * sign_multiplier;
        }

        private static byte Digit_get(byte bit_code)
        {
            switch (bit_code)
            {
                case 0x05: return 1;
                case 0x5B: return 2;
                case 0x1F: return 3;
                case 0x27: return 4;
                case 0x3E: return 5;
                case 0x7E: return 6;
                case 0x15: return 7;
                case 0x7F: return 8;
                case 0x3F: return 9;
                case 0x7D: return 0;
            }
            // A blank or unknown segment pattern counts as 0, e.g. a blank leading digit.
            return 0;
        }

        private static string Units_get(byte bit_code)
        {
            // Each code is a single bit. Zero or a code with several bits set gives an empty
            // string, which leaves only the prefix for matching.
            switch (bit_code)
            {
                case 0x02: return "Hz";
                case 0x04: return "V";
                case 0x08: return "A";
                case 0x10: return "H";
                case 0x20: return "REL";
                case 0x40: return "Ohms";
                case 0x80: return "F";
            }
            return "";
        }

        private static string Units_resolution_get(byte bit_code)
        {
            // Same one-bit scheme as Units_get. Zero gives an empty prefix, so a plain "A" or "V"
            // reading matches.
            switch (bit_code)
            {
                case 0x01: return "X";
                case 0x02: return "M";
                case 0x04: return "%";
                case 0x08: return "m";
                case 0x10: return "d";
                case 0x20: return "k";
                case 0x40: return "n";
                case 0x80: return "u";
            }
            return "";
        }

        /// <summary>
        /// The reading kept for the requested unit, or null when there is none.
        /// </summary>
        private double? Measurement_get(Units_Id units_id)
        {
            if (Measurement_valid[(int)units_id] == true)
            {
                return Measurement[(int)units_id];
            }

            return null;
        }

        public double? Measurement_get_ampere()
        {
            // Filled only by readings whose prefix and unit join to exactly "A"; mA and uA have
            // their own slots.
            return Measurement_get(Units_Id.Ampere);
        }

        private static bool Measurement_valid_get(Units_Id units_id)
        {
            return Measurement_valid[(int)units_id];
        }

        public bool Measurement_valid_ampere()
        {
            return Measurement_valid_get(Units_Id.Ampere);
        }

        public bool Measurement_valid_voltage()
        {
            return Measurement_valid_get(Units_Id.Volt);
        }

        public double? Measurement_get_voltage()
        {
            // Filled only by an unprefixed "V" reading.
            return Measurement_get(Units_Id.Volt);
        }

        private bool Measurement_invalid_setup(Units_Id units_id)
        {
            // True when any slot other than units_id, including None, holds a kept reading, e.g. a
            // volt reading while amperes are wanted.
            for (int i = Measurement_valid.Count() - 1; i >= 0; i--)
            {
                if (i == (int)units_id) continue;
                if (Measurement_valid[i] == true) return true;
            }
            return false;
        }

        public bool Measurement_invalid_setup_ampere()
        {
            return Measurement_invalid_setup(Units_Id.Ampere);
        }

        public void Measurement_clear()
        {
            // Clearing the flags is enough: the next reading per unit overwrites the old value,
            // since the analysis then sees the slot as empty.
            for (int i = Measurement_valid.Count() - 1; i >= 0; i--) Measurement_valid[i] = false;
        }
    }
}
