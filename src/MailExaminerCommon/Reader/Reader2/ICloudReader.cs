using System.Collections;

namespace TORTEZA.Reader.Reader2.ICloudReader
{
    /// <summary>
    /// A reader of a cloud mail account.
    /// </summary>
    public interface ICloudReader : IReader2
    {
        int GetLastErrorCode(out string ErrorMsg);
        ArrayList GetSkippedMailList();
        void DeleteServerMails();
        void LOGOUT();
    }
}
