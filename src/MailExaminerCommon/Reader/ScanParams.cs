using System;

namespace TORTEZA.Reader
{
    /// <summary>
    /// Parameters of a scan.
    /// </summary>
    [Serializable]
    public class ScanParams
    {
        public ScanType m_objScanType;
    }
}
