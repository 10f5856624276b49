namespace TORTEZA.Reader
{
    /// <summary>
    /// Parameters to create a reader by deserialising it.
    /// </summary>
    public class DeSerialiseParams
    {
    }
}
