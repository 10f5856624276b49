namespace TORTEZA.Reader
{
    /// <summary>
    /// Parameters to stop or reset a reader.
    /// </summary>
    public class ClsStopProcessParams
    {
    }
}
