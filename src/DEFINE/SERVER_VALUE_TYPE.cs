namespace DEFINE
{
    /// <summary>
    /// The kind of server value a Reset message resets; stored on the wire as a byte.
    /// </summary>
    public enum SERVER_VALUE_TYPE
    {
    }
}
