// Stand-in for Eagle.Core.Umgr.UMConsts of the maker's core library: names of the user manager's files.
namespace Eagle.Core.Umgr
{
    public static class UMConsts
    {
        public const string xml_file_messagecentergroups = "messagecentergroups.xml";
    }
}
