/*
 * Extends ScanParams with cloud download options: a string date window, header-only, server-delete
 * and download-all switches, and throttling as kbps, a percentage or a time-slot list.
 */
using System;

namespace TORTEZA.Reader.Reader2
{
    /// <summary>
    /// Parameters of a cloud scan.
    /// </summary>
    [Serializable]
    public class DownloadParams : ScanParams
    {
        public bool DownloadOnlyHeaders;
        public string FromFilterDate;
        public string ToFilterDate;
        public bool IsDeleteTheServerMails;
        public bool IsDownloadAll_MAIL;
        public bool IsUseTimeSloatThrottleList;
        public ThrottleOptions[] ThrottleValueList;
        public long Throttlingkbps;
        public float ThrottlingPercentage;
    }
}
