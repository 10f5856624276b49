namespace TORTEZA.Reader.Reader2
{
    /// <summary>
    /// Parameters to download a folder of a cloud account on request.
    /// </summary>
    public class CloudGetParams : GetParams
    {
        public string FromFilterDate;
        public string ToFilterDate;
        public bool IsUseTimeSloatThrottleList;
        public ThrottleOptions[] ThrottleValueList;
        public bool DownloadOnlyHeaders;
        public bool IsDeleteTheServerMails;
    }
}
