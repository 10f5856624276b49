using TORTEZA.SysMessagingItems;

namespace TORTEZA.Reader.Reader2
{
    /// <summary>
    /// A reader that takes Get parameters, resumes and saves its state.
    /// </summary>
    public interface IReader2 : IReader
    {
        uint GetFolderItems(GetParams p_objGetParams, FolderID p_objFolderIds);
        Mail GetMail(GetParams p_objGetParams, MailID p_objMailId);
        uint GetMailList(GetParams p_objGetParams, MailID[] p_objMailId);
        bool Resume();
        bool Serialize(string p_strSerialiseFilePath);
    }
}
