namespace BelriTia
{
    /// <summary>
    /// The last error that the library recorded: its code (negative) and its message.
    /// </summary>
    public static class ERR
    {
        public static int m_errorCode;
        public static string m_errorMsg;

        /// <summary>
        /// Records code and msg as the last error and returns code.
        /// </summary>
        public static int RErr(int code, string msg)
        {
            m_errorCode = code;
            m_errorMsg = msg;
            return code;
        }
    }
}
