using System;

namespace SolmeNex.Core
{
    /// <summary>
    /// A bind variable of a DB request: name, type ("S" string, "I" integer) and value. A flag
    /// goes to an integer bind as 1 or 0.
    /// </summary>
    public class SQLBindInputParameter
    {
        public static class ParameterType
        {
            public const string String = "S";
            public const string Int = "I";
        }

        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        public SQLBindInputParameter(string name, string type, object value)
        {
            Name = name;
            Type = type;
            Value = value is bool b ? (b ? "1" : "0") : Convert.ToString(value);
        }
    }
}
