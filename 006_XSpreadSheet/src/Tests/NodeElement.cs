/*
 * Describes one schema node: its name, path, kind, occurrence limits (Min, Max, Used), children
 * and various strings. It has two persistence paths. ISerializable keeps only Min, Max, Used and
 * Type. ToJSON and FromJSON also carry scope, elementSchema, dataType, path, cloneNumber and
 * isRoot. createGroupNode wraps a node in a synthetic group node, and getPath can remove such
 * synthetic segments from the path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using XSpreadSheet.Grid;

namespace XSpreadSheet.Tests
{
    [Serializable]
    public class NodeElement : ISerializable
    {
        public String Name { set; get; }
        public String TagId { set; get; }
        public String Path { set; get; }

        public NodeType Type { set; get; }

        public XElement xmlElement { get; set; }
        public List<String> List { set; get; }
        public NodeElement[] children { set; get; }

        public Int32 Max { get; set; }
        public Int32 Min { get; set; }
        public Int32 Used { get; set; }
        public String Scope { get; set; }
        public String ElementSchema { get; set; }
        public String Value { get; set; }
        public String Alias { get; set; }
        public String DataType { get; set; }
        public String Expression { get; set; }
        public Boolean IsRoot { get; set; }

        public int cloneNumber { get; set; }

        public Object Raw { get; set; }

        public String Description { get; set; }

        /// <summary>
        /// Name of the schema type the node was built from.
        /// </summary>
        public String label { get; set; }

        public Object Attributes { set; get; }

        /// <summary>
        /// ToJSON writes the kind by name and FromJSON parses it by name. The binary path saves the
        /// enum value itself. Element and element differ only by case.
        /// </summary>
        public enum NodeType
        {
            xUndef,
            xContainer,  // element of any name and type that is listed in XML Schema
            xGroup,      // group of items in choice 
            xChoice,     // choice 
            xChItem,     // item in choice
            xText,       // editable text
            xLookup,     // enum of values from xsd, values đ”ŃŃ‚ŃƒĐżĐ˝Ń‹
            xCombo,      // enum of values from xsd, one value đ”ŃŃ‚ŃŒ
            xHref,       // Link to other section or file
            xDatepick,  // data
            xAttr,    // attribute in element
            xNodeList,  // model describe sequence of multiple elements
            xSpecial,    // special model for some elements, can change max used, by checked element under it
            // Kinds the panel grids of the diagram editor give their rows; saved as numbers, so new kinds go at the end.
            ATTRIBUTE, CBOPEN, CBSIMPLE, CHECKBOX, NUMBER, RADIOBUTTON, DefaultValue, Element, element, NativeCode,
            SCHEMA_FRAGMENT, UNKNOWN, XSD_ELEMENT, attributeNode, invalidItemNode, templateParameterNode, xAttribute
        }

        /// <summary>
        /// Values of DataCell.xsdUsed: 0 not used, 1 used (open), 2 used through a used parent.
        /// </summary>
        public static class NodeUsed
        {
            public const int NO = 0;
            public const int PARENT = 2;
        }

        /// <summary>
        /// Every other property keeps its default; Type is xUndef because that is the zero member.
        /// </summary>
        public NodeElement()
        {
            IsRoot = false;
        }

        /// <summary>
        /// Only the four values written by GetObjectData come back. Name, Path, children and the
        /// rest stay null or zero, and unknown entry names are ignored.
        /// </summary>
        public NodeElement(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "Min":
                        this.Min = (int)info.GetValue("Min", typeof(int));
                        break;
                    case "Max":
                        this.Max = (int)info.GetValue("Max", typeof(int));
                        break;
                    case "Used":
                        this.Used = (int)info.GetValue("Used", typeof(int));
                        break;
                    case "Type":
                        this.Type =
                            (NodeType)info.GetValue("Type", typeof(NodeType));
                        break;

                }
            }
        }
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Min", this.Min);
            info.AddValue("Max", this.Max);
            info.AddValue("Used", this.Used);
            info.AddValue("Type", this.Type);
        }

        /// <summary>
        /// Returns a property fragment, not a whole JSON document. For example, Min 0, Max 1, Used
        /// 0, Type xText gives "xsd_settings":{"min":0,"max":1,"used":0,"type":"xText"}, and the
        /// caller has to place it inside an enclosing object. Strings are inserted as they are,
        /// without escaping. Optional strings appear only when non-empty, cloneNumber only when
        /// non-zero, and isRoot only when true.
        /// </summary>
        public String ToJSON()
        {
            StringBuilder json = new StringBuilder();
            json.AppendFormat("\"xsd_settings\":{0}", "{");
            json.AppendFormat("\"min\":{0}", Min);
            json.AppendFormat(",\"max\":{0}", Max);
            json.AppendFormat(",\"used\":{0}", Used);
            json.AppendFormat(",\"type\":\"{0}\"", Type);
            if (!String.IsNullOrEmpty(Scope))
                json.AppendFormat(",\"scope\":\"{0}\"", Scope);
            if (!String.IsNullOrEmpty(ElementSchema))
                json.AppendFormat(",\"elementSchema\":\"{0}\"", ElementSchema);
            if (!String.IsNullOrEmpty(DataType))
                json.AppendFormat(",\"dataType\":\"{0}\"", DataType);
            if (!String.IsNullOrEmpty(Path))
                json.AppendFormat(",\"path\":\"{0}\"", Path);
            if (cloneNumber != 0)
                json.AppendFormat(",\"cloneNumber\":{0}", cloneNumber);
            if (IsRoot) json.Append(",\"isRoot\":true");
            json.Append("}");
            return json.ToString();
        }

        /// <summary>
        /// Expects the inner object, the value of xsd_settings, not the fragment's outer wrapper.
        /// Each property is found by exact name. A missing property, or one of the wrong token
        /// type, leaves the default, so a round trip through ToJSON restores the same fields.
        /// </summary>
        public static NodeElement FromJSON(JObject json_obj)
        {
            NodeElement node = new NodeElement();

            IEnumerable<JProperty> props = json_obj.Children<JProperty>();

            // xsd settings
            JProperty prop = props.FirstOrDefault(x => x.Name == "min");
            // Only integer tokens are taken: "1" as a string or 1.0 as a float is skipped and Min
            // stays 0.
            if (prop != null && prop.Value.Type == JTokenType.Integer)
                node.Min = (Int32)prop.Value;


            prop = props.FirstOrDefault(x => x.Name == "max");
            if (prop != null && prop.Value.Type == JTokenType.Integer)
                node.Max = (Int32)prop.Value;

            prop = props.FirstOrDefault(x => x.Name == "used");
            if (prop != null && prop.Value.Type == JTokenType.Integer)
                node.Used = (Int32)prop.Value;

            prop = props.FirstOrDefault(x => x.Name == "cloneNumber");
            if (prop != null && prop.Value.Type == JTokenType.Integer)
                node.cloneNumber = (Int32)prop.Value;

            // A name that fails both parses sets xUndef. Enum.TryParse also accepts numeric text,
            // so a value such as 6 maps to the member with that number.
            prop = props.FirstOrDefault(x => x.Name == "type");
            if (prop != null)
            {
                NodeType type;
                // The exact name first, as Element and element are two kinds; otherwise
                // case-insensitive, so "XTEXT" and "xText" both map to xText.
                bool success = Enum.TryParse((prop.Value).ToString(), false, out type) || Enum.TryParse((prop.Value).ToString(), true, out type);
                if (success)
                    node.Type = type;
                else
                    node.Type = NodeElement.NodeType.xUndef;
            }

            prop = props.FirstOrDefault(x => x.Name == "scope");
            // Non-string tokens are stored as their ToString text.
            if (prop != null)
                node.Scope = (prop.Value).ToString();

            prop = props.FirstOrDefault(x => x.Name == "elementSchema");
            if (prop != null)
                node.ElementSchema = (prop.Value).ToString();

            prop = props.FirstOrDefault(x => x.Name == "dataType");
            if (prop != null)
                node.DataType = (prop.Value).ToString();

            prop = props.FirstOrDefault(x => x.Name == "path");
            if (prop != null)
                node.Path = (prop.Value).ToString();

            prop = props.FirstOrDefault(x => x.Name == "isRoot");
            if (prop != null && prop.Value.Type == JTokenType.Boolean)
                node.IsRoot = (Boolean)prop.Value;

            return node;
        }

        /// <summary>
        /// The new node takes the choice's path, occurrence limits, scope and schema, and it
        /// references the same Attributes object. Its Name is one of the markers getPath removes
        /// from path segments.
        /// </summary>
        public static NodeElement createGroupNode(NodeElement choice)
        {
            NodeElement group = new NodeElement();
            group.Name = "XRWGroup";
            group.Path = choice.Path;
            group.Type = NodeElement.NodeType.xGroup;
            group.children = new NodeElement[] { choice };
            group.Max = choice.Max;
            group.Min = choice.Min;
            group.Used = choice.Used;
            group.Scope = choice.Scope;
            group.ElementSchema = choice.ElementSchema;
            group.Value = null;
            group.Attributes = choice.Attributes;
            return group;
        }

        /// <summary>
        /// With isReal the stored Path is returned as it is; otherwise Path must be non-null. It
        /// splits on '/' and drops every segment containing XRWChItem, XRWChoice or XRWGroup.
        /// Example: "root/XRWChoice1/XRWChItem2/name" gives "root/name". Empty segments are kept,
        /// so "/a/XRWGroup/b" gives "/a/b".
        /// </summary>
        public string getPath(bool isReal = false)
        {
            if (isReal) return this.Path;
            string[] full_path_list = this.Path.Split('/');
            List<string> list = new List<string>(full_path_list.Length);
            list.AddRange(full_path_list);
            // Walks from the end so RemoveAt does not shift the indices still to be visited.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                if (list[i].IndexOf("XRWChItem") >= 0 || list[i].IndexOf("XRWChoice") >= 0 ||
                    list[i].IndexOf("XRWGroup") >= 0)
                    list.RemoveAt(i);
            }
            return String.Join("/", list);
        }

    }

}
