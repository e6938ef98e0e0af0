// Stand-in for Eagle.Core.Communication.InternetRequestError of the maker's core library.
namespace Eagle.Core.Communication
{
    public enum InternetRequestError
    {
        None,
        Success = None,
        ServerError
    }
}
