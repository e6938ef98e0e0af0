// Stand-in for the outside CodeBoxControl library: what a syntax helper answers when asked for or to
// validate a script (the project's helpers answer none, so it carries nothing).
namespace CodeBoxControl.CodeAssistant
{
    public class DataResult
    {
    }
}
