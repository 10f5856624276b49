namespace TORTEZA.Reader
{
    /// <summary>
    /// FullScan reads every item; Resume lists the folders only, whose items are then read on request.
    /// </summary>
    public enum ScanType
    {
        FullScan,
        Resume
    }
}
