/*
 * Copy mode of a cache request; WSCache sends the member's name as its CopyMode parameter.
 */
namespace SolmeNex.DataExchange
{
    public enum CacheCopyMode
    {
        /// <summary>
        /// The server gets this exact text, so renaming it changes every cache request.
        /// </summary>
        COPYALLRECURSIVE
    }
}
