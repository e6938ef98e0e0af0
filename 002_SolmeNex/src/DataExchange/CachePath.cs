namespace SolmeNex.DataExchange
{
    /// <summary>The server root that the paths of a cache request start from.</summary>
    public enum CachePath
    {
        EISPATH
    }
}
