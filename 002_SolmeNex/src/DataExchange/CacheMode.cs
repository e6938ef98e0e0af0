namespace SolmeNex.DataExchange
{
    /// <summary>What a cache request fetches: the files named, or whole folders.</summary>
    public enum CacheMode
    {
        CACHE_FILES,
        CACHE_FOLDERS
    }
}
