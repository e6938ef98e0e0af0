// Stand-in for Eagle.Core.Communication.TPERequestEncodeMethod of the maker's core library.
namespace Eagle.Core.Communication
{
    public enum TPERequestEncodeMethod
    {
        URL,
        PostBody
    }
}
