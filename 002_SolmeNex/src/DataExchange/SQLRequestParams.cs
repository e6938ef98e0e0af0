/*
 * Sends an SQL statement as an XML request body. BuildRequest sets the URL with module number 3200
 * and ZenraRel.requestIdV2, wraps the statement and the chosen result format in XML, writes it
 * UTF-8 encoded to postStream and then calls the base class.
 */
using System;
using System.IO;
using System.Text;

using Eagle.Core;
using Eagle.Core.Security;
using Eagle.Core.Communication;
using SolmeNex.Core;

namespace SolmeNex.DataExchange
{
    public class SQLRequestParams : RequestParamsKeyValue
    {
        #region SQLRequest

        public bool UseCompression { get; set; }
        public String SQL { get; set; }
        public SQLResultFormatType currentSQLResultFormatType { get; set; }

        public SQLRequestParams(String sql, SQLResultFormatType sQLResultFormatType)
        {
            this.SQL = sql;

            currentSQLResultFormatType = sQLResultFormatType;
        }

        protected override void BuildRequest(EagleSession requestSession)
        {
            //Run a Xml DB API request
            this.url = String.Format("{0}/tpe/ext/request/tperequest.dll?ProcessRequest&3200&{1}&",
                requestSession.URLBase(), ZenraRel.requestIdV2);

            // url and postStream are both set before base.BuildRequest is called, so they are in
            // place when it runs.
            byte[] b = Encoding.UTF8.GetBytes(BuildXmlRequest(SQL, currentSQLResultFormatType));

            postStream = new MemoryStream();
            postStream.Write(b, 0, b.Length);

            base.BuildRequest(requestSession);
        }

        /// <summary>
        /// The SQL is XML-escaped before it is inserted, so '&lt;' or '&amp;' in it stays as text.
        /// </summary>
        private String BuildXmlRequest(String sql, SQLResultFormatType resultFormat)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<XMLDBAPIRequest>");
            sb.Append("<Compress>1</Compress>");
            sb.Append("<DBRequest format=\"XML\">");
            sb.Append(" <EagleDBMLRequest version=\"2\">");
            // The enum member name is written as text; for example ATTR gives
            // <RESULTFORMAT>ATTR</RESULTFORMAT>.
            sb.AppendFormat("<RESULTFORMAT>{0}</RESULTFORMAT>", resultFormat.ToString());
            sb.Append(" <REQUEST>");
            sb.Append(" <SQL_STATEMENT>" + System.Security.SecurityElement.Escape(sql) + "</SQL_STATEMENT>");
            sb.Append(" </REQUEST>");
            sb.Append(" </EagleDBMLRequest>");
            sb.Append("</DBRequest>");
            sb.Append("</XMLDBAPIRequest>");

            return sb.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Member names go into the request as they stand, so renaming one changes the text the server
    /// receives.
    /// </summary>
    public enum SQLResultFormatType
    {
        TAGVALUE,
        ATTR
    }
}
