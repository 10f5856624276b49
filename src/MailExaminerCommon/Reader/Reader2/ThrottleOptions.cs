using System;

namespace TORTEZA.Reader.Reader2
{
    /// <summary>
    /// Download rate to keep between StartTime and EndTime.
    /// </summary>
    [Serializable]
    public class ThrottleOptions
    {
        /// <summary>
        /// In kilobits a second: 64 gives 64 / 8 * 1024 = 8192 bytes a second.
        /// </summary>
        public long Throttlingkbps;
        public float ThrottlingPercentage;
        public DateTime StartTime;
        public DateTime EndTime;
    }
}
