/*
 * Converts worksheets to and from JSON text with Json.NET, plus a few helpers around that format.
 * Writing and full reading share one settings builder, whose binder limits "$type" names to a
 * fixed set of types. FastDeserialize instead walks the token stream by hand: ReadValue dispatches
 * on the current token, and ReadDictionary and ReadArray recurse through it, turning every JSON
 * object into a string-to-string dictionary. The remaining methods pack strings into zipped
 * base64, fall back to Utils when a JSON read yields nothing, and copy a keyed canvas record into
 * a WorksheetObject.
 */
namespace SolmeNex.Serialization {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SolmeNex.Core;
    using SolmeNex.Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System.Windows;
    
    public class WorksheetSerializer {
        /// <summary>
        /// Shared by ReadDictionary and ReadArray when the text ends before the closing token.
        /// </summary>
        private const string DictionaryEndMessage = "Unexpected end when reading IDictionary<string, object>";
        
        /// <summary>
        /// Checks each type named by a "$type" property before Json.NET creates it. base.BindToType
        /// resolves the name first, and a resolved type outside the allowed set aborts the read
        /// with JsonSerializationException.
        /// </summary>
        private sealed class WorksheetTypeBinder : DefaultSerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowedType(type)) {
                    throw new JsonSerializationException("Type is not allowed: " + typeName);
                }
                return type;
            }
            
            /// <summary>
            /// Recurses through array element types and generic arguments, so a type passes only
            /// when every part does. Example: List&lt;Dictionary&lt;string, int&gt;&gt; passes,
            /// since both definitions sit in System.Collections.Generic and string and int are
            /// allowed. int[][] passes through two array steps, while System.Tuple&lt;int&gt; fails
            /// at its definition.
            /// </summary>
            private static bool IsAllowedType(Type type) {
                if (type.IsArray) {
                    return IsAllowedType(type.GetElementType());
                }
                if (type.IsGenericType) {
                    Type definition = type.GetGenericTypeDefinition();
                    if (definition.Namespace != "System.Collections.Generic" && definition != typeof(Nullable<>) && !IsAppType(definition)) {
                        return false;
                    }
                    return type.GetGenericArguments().All(IsAllowedType);
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(object) || type == typeof(Rect) || type == typeof(Size) || type == typeof(Point) || type == typeof(System.Collections.Specialized.OrderedDictionary) || IsAppType(type);
            }
            
            // The namespaces of the program's own parts, whose types worksheets store (shapes, grid cells, column settings).
            private static readonly string[] AppNamespaces = { "SolmeNex", "CanvasLib", "XSpreadSheet", "XPanels", "MonitoringControls", "RegressionTool" };
            
            /// <summary>
            /// Matches a namespace exactly or as a dotted child, compared ordinally:
            /// "SolmeNex.Core" matches "SolmeNex", but "SolmeNexTools" does not, because the prefix
            /// test requires the trailing dot. A type with no namespace never matches.
            /// </summary>
            private static bool IsAppType(Type type) {
                return type.Namespace != null && AppNamespaces.Any(n => type.Namespace == n || type.Namespace.StartsWith(n + ".", StringComparison.Ordinal));
            }
        }
        
        /// <summary>
        /// Builds fresh settings on every call, so no serializer state is shared between reads and
        /// writes.
        /// </summary>
        private static JsonSerializerSettings getJSONSettings(bool serialize = true) {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Auto writes "$type" only where an object's runtime type differs from its declared
            // type, for instance an item declared as object. On reading, those names go through
            // WorksheetTypeBinder.
            settings.TypeNameHandling = TypeNameHandling.Auto;
            settings.Binder = new WorksheetTypeBinder();
            // Null members are left out of the output, and null values in the input leave the
            // target member at its default.
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.DefaultValueHandling = DefaultValueHandling.Include;
            // A reference back to an object already being written is skipped rather than raising
            // an error.
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            DefaultContractResolver resolver = new DefaultContractResolver();
            resolver.IgnoreSerializableAttribute = false;
            resolver.IgnoreSerializableInterface = false;
            // ReadAhead lets "$type" appear anywhere inside an object instead of only as its first
            // property, at the cost of buffering the object before it is read.
            settings.MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead;
            return settings;
        }
        
        /// <summary>
        /// The version getter has no setter but is still written, so every output carries
        /// "version": 0.8.
        /// </summary>
        public static string Serialize(WorksheetObject wsObject) {
            return JsonConvert.SerializeObject(wsObject, getJSONSettings(true));
        }
        
        /// <summary>
        /// Reads a worksheet without type binding: the loop stops only at property-name tokens, and
        /// ReadValue pulls each known value, leaving the reader on that value's last token. Null or
        /// empty input gives null. Any exception, from malformed JSON, a failed conversion or an
        /// unexpected value, is swallowed and also gives null.
        /// </summary>
        public static WorksheetObject FastDeserialize(string jsonString) {
            try {
                if (string.IsNullOrEmpty(jsonString)) {
                    return null;
                }
                JsonTextReader reader = new JsonTextReader(new StringReader(jsonString));
                WorksheetObject result = new WorksheetObject();
                string propertyName = string.Empty;
                while (reader.Read()) {
                    if (reader.TokenType != JsonToken.PropertyName) {
                        continue;
                    }
                    propertyName = reader.Value.ToString();
                    // An unmatched property is not skipped as a whole: the loop steps into its
                    // value token by token, so names nested inside it are matched against these
                    // cases too. A matched value is consumed whole by ReadValue, so its inner
                    // names never reach this switch.
                    switch (propertyName) {
                        case "UID":
                            result.UID = ReadValue(reader).ToString();
                            break;
                        case "WorkSheetPattern":
                            // Integer tokens arrive as Int64, are narrowed and then cast, so a
                            // stored 2 becomes (WorksheetPatterns)2. An enum written as a name
                            // string fails Convert.ToInt32, and the whole read returns null.
                            result.WorkSheetPattern = (WorksheetPatterns)Convert.ToInt32(ReadValue(reader));
                            break;
                        case "WorkSheetProperties":
                            result.WorkSheetProperties = ReadValue(reader) as Dictionary<string, string>;
                            break;
                        case "shapes":
                            // ReadArray returns a List<object> whose object items are string
                            // dictionaries, so any "$type" entries stay as ordinary keys rather
                            // than selecting types.
                            result.shapes = new SerializationObjectsList(ReadValue(reader) as List<object>);
                            break;
                        case "connections":
                            result.connections = new SerializationObjectsList(ReadValue(reader) as List<object>);
                            break;
                        case "mainDataStore":
                            result.mainDataStore = ReadValue(reader) as Dictionary<string, string>;
                            break;
                        case "isPinned":
                            // Convert.ToBoolean accepts a Boolean token or "true"/"false" text,
                            // and a JSON null becomes false.
                            result.isPinned = Convert.ToBoolean(ReadValue(reader));
                            break;
                        case "isDisabled":
                            result.isDisabled = Convert.ToBoolean(ReadValue(reader));
                            break;
                        case "PythonBased":
                            result.PythonBased = Convert.ToBoolean(ReadValue(reader));
                            break;
                        case "ShowActiveConnections":
                            // Here a JSON null sets the nullable property to false, whereas the
                            // full deserializer leaves it null.
                            result.ShowActiveConnections = Convert.ToBoolean(ReadValue(reader));
                            break;
                        case "ShowInactiveConnections":
                            result.ShowInactiveConnections = Convert.ToBoolean(ReadValue(reader));
                            break;
                        case "pinnedDestination": {
                            object destination = ReadValue(reader);
                            if (!string.IsNullOrEmpty(destination.ToString())) {
                                // Rect.Parse reads the invariant text form, e.g. "10,20,300,200"
                                // gives x 10, y 20, width 300, height 200. Empty text leaves the
                                // default Rect.
                                result.pinnedDestination = Rect.Parse(destination.ToString());
                            }
                            break;
                        }
                        case "pinnedSource": {
                            object source = ReadValue(reader);
                            if (!string.IsNullOrEmpty(source.ToString())) {
                                result.pinnedSource = Rect.Parse(source.ToString());
                            }
                            break;
                        }
                        case "mainContainerSize": {
                            object size = ReadValue(reader);
                            if (!string.IsNullOrEmpty(size.ToString())) {
                                // Same text handling as the rectangles: "800,600" parses to width
                                // 800, height 600.
                                result.mainContainerSize = Size.Parse(size.ToString());
                            }
                            break;
                        }
                        case "XMLText":
                            result.XMLText = ReadValue(reader).ToString();
                            break;
                        case "keyValuePairs":
                            result.keyValuePairs = ReadValue(reader) as Dictionary<string, string>;
                            break;
                        case "Warnings":
                            // OfType keeps only string items, so numbers or objects in the array
                            // are dropped.
                            result.Warnings = (ReadValue(reader) as List<object>).OfType<string>().ToList();
                            break;
                    }
                }
                return result;
            } catch {
            }
            return null;
        }
        
        /// <summary>
        /// Called with the reader on StartObject, and returns with it on the matching EndObject.
        /// Each value is stored through ToString(), with null stored as "", so a nested object or
        /// array survives only as that text and not as its contents. A repeated key keeps its last
        /// value. Example: {"a":1,"b":null} gives a → "1" and b → "".
        /// </summary>
        private static Dictionary<string, string> ReadDictionary(JsonReader reader) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            while (reader.Read()) {
                switch (reader.TokenType) {
                    case JsonToken.PropertyName:
                        string key = reader.Value.ToString();
                        // Moves onto the value token, so ReadValue starts on it and its
                        // property-name loop does nothing.
                        if (!reader.Read()) {
                            throw new JsonSerializationException(DictionaryEndMessage);
                        }
                        object value = ReadValue(reader);
                        result[key] = value == null ? "" : value.ToString();
                        break;
                    case JsonToken.EndObject:
                        return result;
                    case JsonToken.Comment:
                        break;
                }
            }
            throw new JsonSerializationException(DictionaryEndMessage);
        }
        
        /// <summary>
        /// Called on StartArray, and returns on the matching EndArray. Each element token,
        /// including a nested StartObject or StartArray, goes to ReadValue, which consumes the
        /// whole element. Example: [1,[2],{"k":"v"}] gives a list holding 1L, a List&lt;object&gt;
        /// with 2L, and a dictionary k → "v".
        /// </summary>
        private static object ReadArray(JsonReader reader) {
            IList<object> result = new List<object>();
            while (reader.Read()) {
                switch (reader.TokenType) {
                    case JsonToken.EndArray:
                        return result;
                    case JsonToken.Comment:
                        break;
                    default:
                        object value = ReadValue(reader);
                        result.Add(value);
                        break;
                }
            }
            throw new JsonSerializationException(DictionaryEndMessage);
        }
        
        /// <summary>
        /// Returns the value at the reader's position, first stepping off any property name.
        /// Objects and arrays recurse, and scalars come back as the reader's typed value (Int64,
        /// Double, String, Boolean or null). JsonTextReader parses dates by default, so a string
        /// that looks like an ISO date arrives as a DateTime rather than as its text.
        /// </summary>
        private static object ReadValue(JsonReader reader) {
            while (reader.TokenType == JsonToken.PropertyName) {
                if (!reader.Read()) {
                    throw new JsonSerializationException("Unexpected Token when converting IDictionary<string, object>");
                }
            }
            switch (reader.TokenType) {
                case JsonToken.StartObject:
                    return ReadDictionary(reader);
                case JsonToken.StartArray:
                    return ReadArray(reader);
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Null:
                case JsonToken.Undefined:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    return reader.Value;
                // An end token or any other structural token here means the value is missing, so
                // reading stops with an exception.
                default:
                    throw new JsonSerializationException(string.Format("Unexpected token when converting IDictionary<string, object>: {0}", reader.TokenType));
            }
        }
        
        /// <summary>
        /// Full Json.NET read through the restricted binder. Null input, malformed JSON or a
        /// rejected "$type" all throw, and the exception is swallowed into null.
        /// </summary>
        public static WorksheetObject Deserialize(string data) {
            try {
                return JsonConvert.DeserializeObject<WorksheetObject>(data, getJSONSettings(true));
            } catch {
            }
            return null;
        }
        
        public static string SerializeObject(object wsObject) {
            return JsonConvert.SerializeObject(wsObject, getJSONSettings(true));
        }
        
        /// <summary>
        /// Returns null for empty input. When the JSON read fails or yields null, as for the
        /// literal null, and tryHex is true, the first 30 characters are logged and the text is
        /// handed to Utils.Deserialize. With tryHex false, the null is returned as is.
        /// </summary>
        public static T DeserializeObject<T>(string data, bool tryHex = true) where T : class {
            T result = default(T);
            if (string.IsNullOrEmpty(data)) {
                return result;
            }
            try {
                result = JsonConvert.DeserializeObject<T>(data, getJSONSettings(true));
            } catch {
            }
            if (result == null && tryHex) {
                // Math.Min keeps Substring in range for short input: 12 characters print all 12.
                Console.WriteLine("Warning: hex string is detected " + data.Substring(0, Math.Min(30, data.Length)));
                result = Utils.Deserialize<T>(data);
            }
            return result;
        }
        
        /// <summary>
        /// Null or empty text is returned unchanged. Otherwise the bytes from Utils.Zip are
        /// base64-encoded, so the result is plain ASCII.
        /// </summary>
        public static string PackString(string data) {
            if (string.IsNullOrEmpty(data)) {
                return data;
            }
            return Convert.ToBase64String(Utils.Zip(data));
        }
        
        /// <summary>
        /// Any failure, whether invalid base64 or an exception from Unzip, returns the input
        /// unchanged, so text that cannot be decoded passes through as is.
        /// </summary>
        public static string UnpackString(string base64data) {
            if (string.IsNullOrEmpty(base64data)) {
                return base64data;
            }
            try {
                byte[] bytes = Convert.FromBase64String(base64data);
                return Utils.Unzip(bytes);
            } catch {
                return base64data;
            }
        }
        
        /// <summary>
        /// Copies a keyed canvas record into a WorksheetObject, using a default for each missing
        /// key. Values are cast directly, so a present key that holds another type throws
        /// InvalidCastException to the caller. mainDataStore and the connection-visibility flags
        /// stay null.
        /// </summary>
        public static WorksheetObject ConvertCanvasObject(SerializationDrawAreaInfo canvasObject) {
            WorksheetObject result = new WorksheetObject();
            result.UID = canvasObject.ContainsKey("UID") ? canvasObject["UID"] as string : null;
            result.WorkSheetProperties = canvasObject.ContainsKey("WorkSheetProperties") ? (Dictionary<string, string>)canvasObject["WorkSheetProperties"] : new Dictionary<string, string>();
            result.WorkSheetPattern = canvasObject.ContainsKey("WorkSheetPattern") ? (WorksheetPatterns)canvasObject["WorkSheetPattern"] : WorksheetPatterns.Canvas;
            // The size is set only when both dimensions exist. The Size constructor takes width
            // before height and throws for a negative dimension.
            if (canvasObject.ContainsKey("mainContainerSize_height") && canvasObject.ContainsKey("mainContainerSize_width")) {
                double height = (double)canvasObject["mainContainerSize_height"];
                double width = (double)canvasObject["mainContainerSize_width"];
                result.mainContainerSize = new Size(width, height);
            }
            result.shapes = canvasObject.ContainsKey("shapes") ? (SerializationObjectsList)canvasObject["shapes"] : new SerializationObjectsList();
            result.connections = canvasObject.ContainsKey("connections") ? (SerializationObjectsList)canvasObject["connections"] : new SerializationObjectsList();
            result.isPinned = canvasObject.ContainsKey("isPinned") ? (bool)canvasObject["isPinned"] : false;
            result.isDisabled = canvasObject.ContainsKey("isDisabled") ? (bool)canvasObject["isDisabled"] : false;
            result.PythonBased = canvasObject.ContainsKey("PythonBased") ? (bool)canvasObject["PythonBased"] : false;
            // Pinned rectangles are read only for pinned worksheets, from arrays of exactly four
            // doubles in x, y, width, height order. For example, {5, 5, 100, 50} gives a 100 by 50
            // rectangle at (5, 5), and arrays of any other length are ignored.
            if (result.isPinned) {
                double[] rect;
                if (canvasObject.ContainsKey("pinnedDestination")) {
                    rect = (double[])canvasObject["pinnedDestination"];
                    if (rect != null && rect.Length == 4) {
                        result.pinnedDestination = new Rect(rect[0], rect[1], rect[2], rect[3]);
                    }
                }
                if (canvasObject.ContainsKey("pinnedSource")) {
                    rect = (double[])canvasObject["pinnedSource"];
                    if (rect != null && rect.Length == 4) {
                        result.pinnedSource = new Rect(rect[0], rect[1], rect[2], rect[3]);
                    }
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// The data shape used by Serialize and both deserializers. Its property names are the JSON
    /// names, and FastDeserialize matches them as exact strings.
    /// </summary>
    public class WorksheetObject {
        /// <summary>
        /// Has no setter, so a read cannot overwrite it, and every loaded object reports 0.8
        /// whatever version was stored.
        /// </summary>
        private double _version = 0.8;
        
        public double version {
            get {
                return _version;
            }
        }
        
        public string UID { get; set; }
        
        public Dictionary<string, string> WorkSheetProperties { get; set; }
        
        public Dictionary<string, string> mainDataStore { get; set; }
        
        public WorksheetPatterns WorkSheetPattern { get; set; }
        
        public SerializationObjectsList shapes { get; set; }
        
        public SerializationObjectsList connections { get; set; }
        
        public bool isPinned { get; set; }
        
        public bool isDisabled { get; set; }
        
        public bool PythonBased { get; set; }
        
        public Rect pinnedDestination { get; set; }
        
        public Rect pinnedSource { get; set; }
        
        public Size mainContainerSize { get; set; }
        
        /// <summary>
        /// Nullable, so after a full Json.NET read an absent value can be told apart from false.
        /// </summary>
        public bool? ShowActiveConnections { get; set; }
        
        public bool? ShowInactiveConnections { get; set; }
        
        public List<string> Warnings { get; set; }
        
        public string XMLText { get; set; }
        
        public Dictionary<string, string> keyValuePairs { get; set; }
    }
}
