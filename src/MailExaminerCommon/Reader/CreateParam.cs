namespace TORTEZA.Reader
{
    /// <summary>
    /// Parameters to create a reader from a saved state file.
    /// </summary>
    public class CreateParam
    {
        /// <summary>
        /// A file written by ICloudReader.Serialize, which the reader is rebuilt from.
        /// </summary>
        public string m_strDeSerialiseFilePath;
        public string m_strDestinationPath;
        public string UserName;
        /// <summary>
        /// The account's password: the saved state does not hold it.
        /// </summary>
        public string Password;
    }
}
