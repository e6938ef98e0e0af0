/*
 * A markup extension that returns the member names of the given enum type as a string array.
 * Enum.GetNames throws if Type is not an enum.
 */
using System;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public sealed class EnumerateExtension : MarkupExtension
    {
        public Type Type { get; set; }
        public EnumerateExtension(Type type)
        {
            Type = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Enum.GetNames(Type);
        }
    }
}
