namespace TORTEZA.Reader.Reader2
{
    /// <summary>
    /// Parameters to create a cloud reader for an account.
    /// </summary>
    public class CreateCloudParams
    {
        public string HostName;
        public int PortNumber;
        public string UserName;
        public string Password;
        public string m_strDestinationPath;
    }
}
