// Stand-in for the firmware programmers (SW_Version_Programmer and STM_Software_Programmer)
// that Manager calls to burn a firmware file into a robot over its serial port.
using System;

namespace SW_Version_Programmer
{
    public class FormMain
    {
        public int m_result;
        public string user_info_str = string.Empty;

        public FormMain(string[] update_version_data) => throw new NotImplementedException();
        public void Start_programming() => throw new NotImplementedException();
        public uint Get_received_pages_number() => throw new NotImplementedException();
        public uint Get_total_pages_number() => throw new NotImplementedException();
    }
}

namespace STM_Software_Programmer
{
    public class FormMain
    {
        public int m_result;

        public FormMain(object owner) => throw new NotImplementedException();
        public void Start(bool show, string[] update_version_data) => throw new NotImplementedException();
        public void Software_version_program_start() => throw new NotImplementedException();
    }
}
