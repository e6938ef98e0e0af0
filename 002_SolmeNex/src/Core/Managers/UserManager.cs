using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SolmeNex.Core.Managers
{
    /// <summary>
    /// Entitlements of the signed-in user, read from an XML whose child elements are the
    /// entitlements: &lt;IWS_ALLOW_RUN group="Run"&gt;NO&lt;/IWS_ALLOW_RUN&gt;. An XML without
    /// entitlements means the server has no user manager.
    /// </summary>
    public class UserManager
    {
        public class Entitlement
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public string GroupHeader { get; set; }
        }

        readonly List<Entitlement> entitlements;

        public UserManager(string xml)
        {
            entitlements = XElement.Parse(xml).Elements().Select(e => new Entitlement
            {
                Name = e.Name.LocalName,
                Value = e.Value.Trim().ToUpper(),
                GroupHeader = (string)e.Attribute("group") ?? ""
            }).ToList();
        }

        public bool UserManagerSupported => entitlements.Count > 0;

        /// <summary>"YES" or "NO"; an entitlement the XML does not name is granted.</summary>
        public string this[string name] => entitlements.FirstOrDefault(e => e.Name == name)?.Value ?? "YES";

        public List<Entitlement> GetMTEntitlments()
        {
            return entitlements.Where(e => e.Name.StartsWith("IWS_")).ToList();
        }
    }
}
