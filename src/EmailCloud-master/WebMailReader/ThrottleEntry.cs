using System;

namespace TORTEZA.WebMailReader
{
    /// <summary>
    /// Download rate, in bytes a second, to keep between StartTime and EndTime.
    /// </summary>
    class ThrottleEntry
    {
        public DateTime StartTime;
        public DateTime EndTime;
        /// <summary>
        /// As an int, the rate is at most int.MaxValue bytes a second.
        /// </summary>
        public int ThrottleValue;
    }
}
