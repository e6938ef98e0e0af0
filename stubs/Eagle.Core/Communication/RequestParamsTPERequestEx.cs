// Stand-in for Eagle.Core.Communication.RequestParamsTPERequestEx of the maker's core library: a
// call of a function (module, function, command name) of the server's request processor.
namespace Eagle.Core.Communication
{
    public class RequestParamsTPERequestEx : RequestParamsKeyValue
    {
        public int ModuleID { get; set; }
        public int FuncID { get; set; }
        public string Command { get; set; }
        public bool UseMfcISAPI { get; set; }
        public bool WriteResponseToLog { get; set; }
        public TPERequestEncodeMethod EncodeMethod { get; set; } = TPERequestEncodeMethod.URL;

        public RequestParamsTPERequestEx() { }

        public RequestParamsTPERequestEx(int moduleID, int funcID, string command)
        {
            ModuleID = moduleID;
            FuncID = funcID;
            Command = command;
        }

        /// <summary>A parameter of the call; sent in the URL or, with EncodeMethod PostBody, as the body.</summary>
        public void AddTagValue(string tag, string value)
        {
            SetKeyValue(tag, value);
        }

        protected internal override void BuildRequest(EagleSession session)
        {
            url = session.URLBase() + "/tpe/ext/request/tperequest.dll?ProcessRequest&" + ModuleID + "&" + FuncID + "&"
                + (string.IsNullOrEmpty(Command) ? "" : "name=" + Command + "&");
            valuesInBody = EncodeMethod == TPERequestEncodeMethod.PostBody;
            base.BuildRequest(session);
        }
    }
}
