namespace Ixmebex.Helpers
{
    /// <summary>
    /// Whether a levelled lock was being entered for reading or for writing.
    /// </summary>
    public enum RW
    {
        Read,
        Write
    }
}
