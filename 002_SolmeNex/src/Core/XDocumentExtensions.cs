using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SolmeNex.Core
{
    public static class XDocumentExtensions
    {
        static readonly XName Include = XName.Get("include", "http://www.w3.org/2001/XInclude");

        /// <summary>
        /// Replaces each xi:include element by the root of the file its href names (by bare file
        /// name, from files), then the includes these bring, for at most depth rounds. An include
        /// of an unknown file stays.
        /// </summary>
        public static void ReplaceXIncludes(this XDocument doc, int depth, Dictionary<string, string> files)
        {
            for (int round = 0; round < depth; round++)
            {
                var includes = doc.Descendants(Include).Where(e => files.ContainsKey(Path.GetFileName((string)e.Attribute("href") ?? ""))).ToList();
                if (includes.Count == 0) return;
                foreach (XElement e in includes)
                    e.ReplaceWith(XDocument.Parse(files[Path.GetFileName((string)e.Attribute("href"))]).Root);
            }
        }
    }
}
