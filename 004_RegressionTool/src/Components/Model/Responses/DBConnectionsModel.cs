using System.Collections.Generic;
using System.Xml.Serialization;

namespace RegressionTool.Components.Model.Responses
{
    /// <summary>
    /// The remote DB connections as kept in db_connections.cfg and sent to the region for validation.
    /// </summary>
    public class DBConnectionsModel
    {
        public class View
        {
            public DbConnections DbConnections { get; set; }
        }

        public class DbConnections
        {
            [XmlElement("DbConnection")]
            public List<DbConnection> DbConnection { get; set; }
        }

        public class DbConnection
        {
            public string Name { get; set; }
            public string DbServer { get; set; }
            public string DbConnectionString { get; set; }
            public string DbUser { get; set; }
            public string DbPassword { get; set; }
            public string UpdateSource { get; set; }
        }
    }
}
