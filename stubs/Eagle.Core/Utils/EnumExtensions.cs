// Stand-in for the enum helpers of Eagle.Core.Utils of the maker's core library.
using System;
using System.Reflection;

namespace Eagle.Core.Utils
{
    public static class EnumExtensions
    {
        /// <summary>The EnumValue of the member, else its name.</summary>
        public static string GetEnumValue(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EnumValueAttribute>()?.Value ?? value.ToString();
        }
    }
}
