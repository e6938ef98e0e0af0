using System.Collections.Generic;
using System.Xml.Serialization;

namespace RegressionTool.Components.Model.Responses
{
    /// <summary>
    /// The region's reply to a DB connection validation: a list of messages, each with a traffic-light category.
    /// </summary>
    public class DBConnectionsMessageModel
    {
        public enum Categories { Green, Yellow, Red }

        public class View
        {
            public Messages Messages { get; set; }
        }

        public class StarObject
        {
            public Messages Messages { get; set; }
        }

        public class Messages
        {
            [XmlElement("Message")]
            public List<Message> Message { get; set; } = new List<Message>();
        }

        public class Message
        {
            public string Category { get; set; }
            public string Msg { get; set; }
        }
    }
}
