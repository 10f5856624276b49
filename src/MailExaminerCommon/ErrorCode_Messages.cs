namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// Result codes of a cloud download; Other is the default, before a download has ended.
    /// </summary>
    public enum ErrorCode_Messages
    {
        Other = 0,
        DownloadCompleted,
        LoginFailed,
        NetConnectionDisconnected,
        NetworkNorAvaliable,
        DownloadingStopExplicitly
    }
}
