/*
 * A markup extension that supplies the description texts of DistributionType, for example as an
 * items source. It takes them from EnumDescriptionsConverter's dictionary, so each listed text
 * converts back there. Any other type throws.
 */
using RegressionTool.Components.NotificationProfilesForms.Models;
using System;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public sealed class EnumerateEnumDescriptionsExtension: MarkupExtension
    {
        public Type TargetType { get; set; }
        public EnumerateEnumDescriptionsExtension(Type type)
        {
            TargetType = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (TargetType == typeof(DistributionType))
            {
                // Returns the dictionary's value collection itself, in the dictionary's order.
                return EnumDescriptionsConverter.DistributionTypes.Values;
            }

            throw new NotSupportedException("EnumerateEnumDescriptionsExtension does not support convert back for " + TargetType.ToString() + " type.");
        }
    }
}
