using System;
using System.Reflection;

namespace SolmeNex.Interfaces
{
    public static class EnumExtensions
    {
        /// <summary>The attribute T on the enum member, or null when it has none.</summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }
    }
}
