/*
 * An abstract factory: a subclass must supply InitialiseSession and five CreateInstance overloads,
 * told apart by parameter types and returning an ICloudReader, an IReader2 or a plain IReader;
 * each overload also takes a key string.
 */
namespace TORTEZA.Reader.Reader2.ICloudReader
{
    /// <summary>
    /// Creates cloud readers for the host program.
    /// </summary>
    public abstract class ICloudReaderFactory
    {
        public abstract ICloudReader CreateInstance(CreateCloudParams p_objCreateInstanceParams, string p_strkey);
        public abstract IReader2 CreateInstance(CreateParam p_objCreateInstanceParams, string p_strkey);
        public abstract object InitialiseSession();
        public abstract IReader CreateInstance(DeSerialiseParams p_objDeSerialiseParams, string p_strKey);
        public abstract IReader CreateInstance(string p_strSourcePath, string p_strDestFolderPath, string p_strKey);
        public abstract IReader CreateInstance(string p_strSourcePath, string p_strDestFolderPath, string p_strFileType, string p_strKey);
    }
}
