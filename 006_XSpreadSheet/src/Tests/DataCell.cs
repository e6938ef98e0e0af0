/*
 * Carries the text of one sheet cell with its nesting depth, flags and the schema details of the
 * field behind it. Custom ISerializable code saves ten named values. It rebuilds xsd_element from
 * them on load, so a deserialized cell always has a schema node if the data came from
 * GetObjectData. Tag, IsKeyField, IsIntellisenseEnabled, DecorationScheme and the rest of
 * xsd_element are not saved and come back as their defaults.
 */
using CodeBoxControl;
using CodeBoxControl.Decorations;
using System;
using System.Runtime.Serialization;

namespace XSpreadSheet.Tests
{

    /// <summary>
    /// With both [Serializable] and ISerializable, a formatter calls GetObjectData to save and the
    /// (info, ctxt) constructor to load, instead of copying fields itself.
    /// </summary>
    [Serializable]
    public class DataCell : ISerializable
    {
        public String Text { get; set; }

        /// <summary>
        /// identification of levell of section content.
        /// </summary>
        public Int32 Deep { get; set; }

        /// <summary>
        /// This case is complex data and need have spew of launce, datepicker or lookup.
        /// </summary>
        public Boolean IsComplex { get; set; }
        public Boolean IsParameter { get; set; }

        public NodeElement xsd_element { get; set; }

        /// <summary>
        /// XSD type name of a field row (string, decimal, date); IsKeyField marks a mandatory (key) field.
        /// </summary>
        public object Tag { get; set; }
        public bool IsKeyField { get; set; }

        public int xsdMin { get; set; }
        public int xsdMax { get; set; }
        public int xsdUsed { get; set; }
        public NodeElement.NodeType xsdType { get; set; }
        /// <summary>
        /// Starts as an empty string, so it is only null if null is assigned.
        /// </summary>
        private string _xsdPath = "";
        public string xsdPath
        {
            get
            {
                return _xsdPath;
            }
            set
            {
                _xsdPath = value;
            }
        }
        public string _xsdElementSchema = "";
        public string xsdElementSchema
        {
            get
            {
                return _xsdElementSchema;
            }
            set
            {
                _xsdElementSchema = value;
            }
        }

        public Boolean? IsIntellisenseEnabled = null;
        public DecorationScheme DecorationScheme = null;

        /// <summary>
        /// xsd_element stays null here; only deserialization creates one.
        /// </summary>
        public DataCell()
        {
            Deep = 0;
            IsComplex = false;
            xsdType = NodeElement.NodeType.xUndef;
        }

        /// <summary>
        /// Walks the saved entries and switches on their names. Unknown names are ignored and
        /// missing ones leave defaults, so data without the xsd entries still loads. There are no
        /// cases for xsd_min, xsd_used, xsd_type or xsd_element_schema; those are read inside the
        /// xsd_path branch. GetValue throws SerializationException if any of them is absent.
        /// </summary>
        public DataCell(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "Text":
                        this.Text = (String)info.GetValue("Text", typeof(String));
                        break;
                    case "Deep":
                        this.Deep = (int)info.GetValue("Deep", typeof(int));
                        break;
                    case "IsComplex":
                        this.IsComplex = (Boolean)info.GetValue("IsComplex", typeof(Boolean));
                        break;
                    case "IsParameter":
                        this.IsParameter = (Boolean)info.GetValue("IsParameter", typeof(Boolean));
                        break;
                    case "xsd_path":
                        this.xsdPath = (String)info.GetValue("xsd_path", typeof(String));
                        this.xsdElementSchema = (String)info.GetValue("xsd_element_schema", typeof(String));
                        // Both this branch and xsd_max create the node when it is missing, so the
                        // result is the same whichever entry comes first.
                        if (xsd_element == null) xsd_element = new NodeElement();
                        this.xsdMin = (int)info.GetValue("xsd_min", typeof(int));
                        this.xsdUsed = (int)info.GetValue("xsd_used", typeof(int));
                        this.xsd_element.Min = this.xsdMin;
                        this.xsd_element.Used = this.xsdUsed;
                        xsd_element.Type = (NodeElement.NodeType)info.GetValue("xsd_type", typeof(NodeElement.NodeType));
                        this.xsd_element.ElementSchema = this.xsdElementSchema;
                        this.xsd_element.Path = this.xsdPath;
                        // xsdMin and xsdUsed are restored here and copied into xsd_element;
                        // xsdMax is restored in the "xsd_max" branch.
                        this.xsdType = (NodeElement.NodeType)info.GetValue("xsd_type", typeof(NodeElement.NodeType));

                        break;
                    // Example: a cell saved with xsdMin 1 and xsdMax 3 loads with xsd_element.Min
                    // 1 and Max 3, whatever order the entries arrive in.
                    case "xsd_max":
                        if (xsd_element == null) xsd_element = new NodeElement();
                        this.xsdMax = (int)info.GetValue("xsd_max", typeof(int));
                        this.xsd_element.Max = this.xsdMax;
                        break;
                }
            }
        }
        /// <summary>
        /// Writes every xsd value, even when xsd_element is null. After a round trip the cell
        /// therefore always gets a node built from these values.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Text", this.Text);
            info.AddValue("Deep", this.Deep);
            info.AddValue("IsComplex", this.IsComplex);
            info.AddValue("IsParameter", this.IsParameter);
            info.AddValue("xsd_min", this.xsdMin);
            info.AddValue("xsd_max", this.xsdMax);
            info.AddValue("xsd_used", this.xsdUsed);
            info.AddValue("xsd_type", this.xsdType);
            info.AddValue("xsd_path", this.xsdPath);
            info.AddValue("xsd_element_schema", this.xsdElementSchema);
        }
    }
}
