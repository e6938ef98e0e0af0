// Stand-in for Eagle.Core.Communication.EagleRoots of the maker's core library: the named roots of
// the server's file tree.
namespace Eagle.Core.Communication
{
    public static class EagleRoots
    {
        /// <summary>The root of the server's runtime files (the tpe folder).</summary>
        public const string rtRoot = "rt";
    }
}
