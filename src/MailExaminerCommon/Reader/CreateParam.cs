namespace TORTEZA.Reader
{
    /// <summary>
    /// Parameters to create a reader from a saved state file.
    /// </summary>
    public class CreateParam
    {
        public string m_strDeSerialiseFilePath;
        public string m_strDestinationPath;
        public string UserName;
    }
}
