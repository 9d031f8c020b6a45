namespace Server
{
    /// <summary>
    /// The firmware programmers' parameters and results.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Slots of the programmers' parameter array (eight strings).
        /// </summary>
        public static class BURN_PARAMS
        {
            public const int VERIFY = 0;
            public const int LOCATION = 1;
            public const int SER = 2;
            public const int ASK_COM = 3;
            public const int HW_CONFIG = 4;
            public const int BAUDRATE = 5;
            public const int AA_ID = 6;
            public const int AA_TYPE = 7;
        }

        public enum RESULT
        {
            NO_RESULT = 0,
            PENDING,
            PASS,
            FAIL
        }
    }
}
