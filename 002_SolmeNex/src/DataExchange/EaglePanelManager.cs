/*
 * Maps panel paths between the form shown to users and their real relative form, escapes text for
 * XML, and turns a line-based panel dump into an XML fragment. The two path methods mirror each
 * other: one swaps a leading "tpe/dynamic/" prefix for "../", and the other swaps "../" back. Each
 * uses "/" if the path contains one and otherwise "\". ParsePanel hands off to
 * _old_GetDataForPreview, which builds a root element named from the caption and emits one
 * XRWElement per row block. It returns the markup only if it parses as XML, and no state is kept
 * between calls.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolmeNex.DataExchange
{
    /// <summary>
    /// Manages the transformation of Eagle panels into XML element markup.
    /// </summary>
    public static class EaglePanelManager
    {

        #region Paths
        public static string GetRealDatPath()
        {
            return "../dat/";
        }

        public static string GetRealLookupPath()
        {
            return "../lookup/";
        }

        /// <summary>
        /// Example: "/tpe/dynamic/a.pnl" becomes "/../a.pnl" and "tpe\dynamic\x" becomes "..\x".
        /// Null, empty or separator-free paths come back unchanged. A path holding both separators
        /// is matched with "/" only.
        /// </summary>
        public static string GetRealPathToPanel(string visiblePath)
        {
            string realPath = visiblePath;
            string delem = null;
            if (!string.IsNullOrEmpty(visiblePath) && visiblePath.IndexOf("/") > -1)
            {
                delem = "/";
            }
            else if (!string.IsNullOrEmpty(visiblePath) && visiblePath.IndexOf(@"\") > -1)
            {
                delem = @"\";
            }
            if (!string.IsNullOrEmpty(delem))
            {
                // The regex is anchored at the start, so only a leading prefix is replaced, and a
                // leading separator is kept in the result.
                if (visiblePath.IndexOf(delem) == 0)
                {
                    realPath = new Regex("^" + Regex.Escape(delem) + "tpe" + Regex.Escape(delem) + "dynamic" + Regex.Escape(delem)).Replace(visiblePath, delem + ".." + delem);
                }
                else
                {
                    realPath = new Regex("^tpe" + Regex.Escape(delem) + "dynamic" + Regex.Escape(delem)).Replace(visiblePath, ".." + delem);
                }
            }
            return realPath;
        }

        public static string GetVisiblePathToPanel(string realPath)
        {
            string visiblePath = realPath;
            string delem = null;
            if (!string.IsNullOrEmpty(realPath) && realPath.IndexOf("/") > -1)
            {
                delem = "/";
            }
            else if (!string.IsNullOrEmpty(realPath) && realPath.IndexOf(@"\") > -1)
            {
                delem = @"\";
            }
            // Only paths containing ".." and a separator are rewritten.
            if (!string.IsNullOrEmpty(delem) && realPath.IndexOf("..") > -1)
            {
                // Example: "../a.pnl" becomes "tpe/dynamic/a.pnl" and "/../a" becomes
                // "/tpe/dynamic/a". A ".." further inside, as in "a/../b", passes the check but
                // the anchored regex leaves the path unchanged.
                if (realPath.IndexOf(delem) == 0)
                {
                    visiblePath = new Regex("^" + Regex.Escape(delem) + @"\.\." + Regex.Escape(delem)).Replace(realPath, delem + "tpe" + delem + "dynamic" + delem);
                }
                else
                {
                    visiblePath = new Regex(@"^\.\." + Regex.Escape(delem)).Replace(realPath, "tpe" + delem + "dynamic" + delem);
                }
            }
            return visiblePath;
        }
        #endregion

        public static string XMLEncode(string v)
        {
            // The ampersand is replaced first, so the entities added afterwards are not escaped
            // again.
            return v.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// Turns a caption into an element name. For example, "My-Panel Name" becomes
        /// "My_PanelName". Null gives an empty string.
        /// </summary>
        private static string fixCaption(string s)
        {
            if (s == null)
            {
                return "";
            }
            return s.Replace("\r", "").Replace("-", "_").Replace(" ", "").Replace("'", "");
        }

#region DataProvider
        /// <summary>
        /// parse XML Elements from ADSAGENT panels
        /// </summary>
        public static bool ParsePanel(string data, out string xml_data)
        {
            return _old_GetDataForPreview(data, out xml_data);
        }

        /// <summary>
        /// parse XML Elements from ADSAGENT panels
        /// </summary>
        public static bool _old_GetDataForPreview(string data, out string xml_data)
        {
            xml_data = "";
            string a = data;
            string s1 = "";
            string s3 = "";
            // Text before the first "NAME:" is dropped; if the marker is absent, the whole input
            // is used.
            int idx_name = a.IndexOf("NAME:");
            if (idx_name >= 0)
            {
                a = a.Substring(idx_name);
            }

            // Cuts the text at the first "]]></RESULT>", if present.
            int idx_result = a.IndexOf("]]></RESULT>");
            if (idx_result >= 0)
            {
                a = a.Substring(0, idx_result);
            }

            string[] ar = a.Split(new char[] { '\n' });
            // The first line is split on colons, and only the text between the first and second
            // colon becomes the caption. With no colon the root tag is empty, the parse check
            // fails and false is returned.
            string[] l = ar[0].Split(new char[] { ':' });
            if (l.Length > 1)
            {
                s3 = fixCaption(l[1]);
            }
            s1 += ("<" + s3 + ">"); // root

            // Scanning starts at index 2, so the line right after the caption line is never
            // examined.
            int i = 2;
            while (i < ar.Length)
            {
                if (ar[i].IndexOf("NEWROW---") == 0)
                {
                    string list = null;
                    string status = null;
                    string doc = null;
                    string test = "";
                    i++;
                    // Reads rows until the next NEWROW or NEWGROUP marker, found anywhere in a
                    // line. That leaves i on the marker for the outer loop. Only lines with
                    // exactly three tab-separated fields count: the second field is the key and
                    // the third the value.
                    while (i < ar.Length)
                    {
                        if (ar[i].IndexOf("NEWROW---") >= 0 || ar[i].IndexOf("NEWGROUP===") >= 0)
                        {
                            break;
                        }
                        l = ar[i].Replace("\r", "").Split(new char[] { '\t' });
                        if (l.Length == 3)
                        {
                            if (l[1] == "valuetagid")
                            {
                                list = l[2];
                            }
                            else if (l[1] == "usertagname")
                            {
                                status = l[2];
                            }
                            else if (l[1] == "defaultvalue")
                            {
                                doc = l[2];
                            }
                            else if (l[1] == "required")
                            {
                                if (l[2] == "R")
                                {
                                    test += " XRWMin='1'";
                                }
                            }
                            else
                            {
                                test = test + " " + l[1] + "='" + l[2] + "'";
                            }
                        }
                        i++;
                    }
                    // A row without a valuetagid produces no output. The continue below needs no
                    // increment because i already points at a marker or the end.
                    if (list != null)
                    {
                        s1 = s1 + "<XRWElement XRWNodename='" + XMLEncode(list) + "'";
                        if (status != null)
                        {
                            // The user tag name is wrapped in annotation markup and written as two
                            // uppercase hex digits per ASCII byte. For example, "A" becomes "41",
                            // and characters outside ASCII become "3F". The result needs no
                            // attribute escaping.
                            status = "<xsd:annotation><xsd:appinfo/><xsd:appinfo>" + fixCaption(status) + "</xsd:appinfo><xsd:appinfo/></xsd:annotation>";
                            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(status);
                            System.Text.StringBuilder hex = new System.Text.StringBuilder(bytes.Length * 2);
                            for (int c = 0; c < bytes.Length; c++)
                            {
                                hex.Append(bytes[c].ToString("X2"));
                            }
                            s1 += " XRWDoc='";
                            s1 += hex.ToString();
                            s1 += "'";
                        }
                        // With no default value, the element is self-closing.
                        if (doc != null)
                        {
                            // The default value is inserted as encoded element text.
                            s1 = s1 + ">" + XMLEncode(doc) + "</XRWElement>";
                        }
                        else
                        {
                            s1 += "/>";
                        }
                    }
                    continue;
                }
                // A group marker is skipped along with its next two lines only when the following
                // line has more than two tab fields. Otherwise only the marker line is passed
                // over.
                if (ar[i].IndexOf("NEWGROUP===") == 0 && i + 1 < ar.Length)
                {
                    // Reads the line after the group marker. When at least three tab-separated
                    // fields are present, the marker and the next two lines are skipped together.
                    l = ar[i + 1].Replace("\r", "").Split(new char[] { '\t' });
                    if (l.Length > 2)
                    {
                        i += 3;
                        continue;
                    }
                }
                i++;
            }
            s1 += ("</" + s3 + ">"); // root
            // Parsing only validates the markup. On failure xml_data stays empty; on success the
            // built string itself is returned.
            try
            {
                var str = System.Xml.Linq.XDocument.Parse(s1);
            }
            catch
            {
                return false;
            }


            xml_data = s1;
            return true;
        }

#endregion DataProvider
    }


}
