// Stand-in for Eagle.Core.Utils.EnumValueAttribute of the maker's core library: the stored key of an
// enum member.
using System;

namespace Eagle.Core.Utils
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumValueAttribute : Attribute
    {
        public string Value { get; }

        public EnumValueAttribute(string value)
        {
            Value = value;
        }
    }
}
