namespace Ixmebex.Generic.BinaryStreamHelpers
{
    /// <summary>
    /// The enum types of the DeNovo record's 4-byte fields. The library names none of their
    /// values, so none are declared here.
    /// </summary>
    public enum eProductMapType
    {
    }

    public enum eDeNovoProductType
    {
    }

    public enum eKeyType
    {
    }

    public enum eExpiryType
    {
    }
}
