/*
 * Turns a sequence of panel rows into a JSON array and back, writing and reading only members
 * marked with DataMember. On reading, each object's "Type" string picks the concrete row class
 * from RowTypes. Both directions share one Serializer, whose resolver applies the member filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace SolmeNex.Controls
{
    /// <summary>
    /// Panel rows to JSON and back: the data members of each row; the row's Type names its kind.
    /// </summary>
    public static class PanelSerializer
    {
        /// <summary>
        /// Keys are the Type strings as stored in the JSON, matched exactly, case included.
        /// </summary>
        static readonly Dictionary<string, Type> RowTypes = new Dictionary<string, Type>
        {
            { "Text", typeof(PanelTextItem) },
            { "Lookup", typeof(PanelLookupItem) },
            { "CheckBox", typeof(PanelCheckBoxItem) },
            { "List", typeof(PanelListItem) },
            { "Calendar", typeof(PanelDateTimeItem) },
        };

        class DataMembersOnly : DefaultContractResolver
        {
            /// <summary>
            /// Keeps only properties that carry DataMemberAttribute, inherited ones included, so
            /// other public properties are neither written nor read.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization)
                    .Where(p => p.AttributeProvider.GetAttributes(typeof(DataMemberAttribute), true).Count > 0).ToList();
            }
        }

        static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new DataMembersOnly() });

        public static string SerializePanel(IEnumerable<PanelRowBase> rows)
        {
            return JArray.FromObject(rows, Serializer).ToString();
        }

        /// <summary>A row of an unknown Type comes back as a plain PanelRowBase.</summary>
        public static ObservableCollection<PanelRowBase> DeserializePanel(string json)
        {
            var rows = new ObservableCollection<PanelRowBase>();
            foreach (JObject row in JArray.Parse(json))
            {
                Type type;
                // A missing or null Type becomes "", which matches no key, so the row is read as a
                // plain PanelRowBase.
                rows.Add((PanelRowBase)row.ToObject(RowTypes.TryGetValue((string)row["Type"] ?? "", out type) ? type : typeof(PanelRowBase), Serializer));
            }
            return rows;
        }
    }
}
