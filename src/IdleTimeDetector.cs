using System;
using System.Runtime.InteropServices;

namespace ElroNex
{
    /// <summary>
    /// Reads how long the session has had no keyboard or mouse input.
    /// </summary>
    static class IdleTimeDetector
    {
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Time since the last input anywhere in the session; zero when it cannot be read. Never
        /// throws.
        /// </summary>
        public static TimeSpan GetIdleTimeInfo()
        {
            try
            {
                LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
                lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
                if (GetLastInputInfo(ref lastInputInfo))
                {
                    // Both counts are 32-bit milliseconds; unsigned subtraction stays right when
                    // the tick count wraps.
                    uint idleMilliseconds = (uint)Environment.TickCount - lastInputInfo.dwTime;
                    return TimeSpan.FromMilliseconds(idleMilliseconds);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("GetIdleTimeInfo - " + ex.Message);
            }
            return TimeSpan.Zero;
        }
    }
}
