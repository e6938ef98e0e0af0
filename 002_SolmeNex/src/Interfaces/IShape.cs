/*
 * Describes a shape by title, Expression and UID, and hands out two string-to-string dictionaries:
 * its data store and its Ws properties.
 */
using System.Collections.Generic;

namespace SolmeNex.Interfaces
{
    public interface IShape
    {
        string title { get; set; }
        string Expression { get; set; }
        string UID { get; set; }

        Dictionary<string, string> GetDataStore();
        Dictionary<string, string> GetWsProperties();
    }
}
