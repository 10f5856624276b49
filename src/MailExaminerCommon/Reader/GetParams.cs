namespace TORTEZA.Reader
{
    /// <summary>
    /// Parameters of the Get methods of a reader.
    /// </summary>
    public class GetParams
    {
        public AttachFilterOptions AttachFilter;
    }
}
