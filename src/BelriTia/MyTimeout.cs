/*
 * Measures time since the last Start against a millisecond limit; a limit of zero or less never
 * expires.
 */
namespace BelriTia
{
    using System;

    public class MyTimeout
    {
        private int m_timeout;
        private DateTime m_dt = DateTime.Now;

        public MyTimeout(int ms)
        {
            Start(ms);
        }

        public void Start(int ms)
        {
            m_timeout = ms;
            m_dt = DateTime.Now;
        }

        public bool Expired()
        {
            TimeSpan ts = DateTime.Now - m_dt;

            return (m_timeout > 0) && (ts.TotalMilliseconds > m_timeout);
        }
    }
}
