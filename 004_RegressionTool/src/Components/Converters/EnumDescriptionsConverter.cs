/*
 * Converts DistributionType values to their description texts and back. It uses a static
 * dictionary, built once, from each enum member to the text from GetDescription.
 * EnumerateEnumDescriptionsExtension lists the values of the same dictionary, so a text chosen
 * from that list converts back here. Every markup use shares one instance.
 */
using RegressionTool.Components.NotificationProfilesForms.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class EnumDescriptionsConverter : MarkupExtension, IValueConverter
    {
        private static Dictionary<DistributionType, string> _DistributionTypes;

        /// <summary>
        /// Built on first access from every defined member. If two members share a description,
        /// ConvertBack can return only one of them.
        /// </summary>
        public static Dictionary<DistributionType, string> DistributionTypes => _DistributionTypes ?? (_DistributionTypes = ((DistributionType[])Enum.GetValues(typeof(DistributionType))).ToDictionary(x => x, x => x.GetDescription()));


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            if (value is DistributionType)
            {
                var type = (DistributionType)value;
                // A number cast to the enum without a matching member, such as
                // (DistributionType)99, is not a key and falls back to ToString, giving "99".
                if (DistributionTypes.ContainsKey(type))
                {
                    return DistributionTypes[type];
                }
                else
                {
                    return type.ToString();
                }
            }
            else
                return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            // convert back only if the targetType is DistributionType
            if (targetType == typeof(DistributionType))
            {
                // Any input that is not a string becomes null here, which no dictionary value
                // matches. An unmatched text, or any target type other than DistributionType,
                // reaches the NotSupportedException below.
                string description = value as string;
                if (DistributionTypes.ContainsValue(description))
                {
                    return DistributionTypes.First(x => x.Value == description).Key;
                }
            }
            throw new NotSupportedException("EnumDescriptionConverter does not support convert back for " + targetType.ToString() + " type.");
        }

        private static EnumDescriptionsConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new EnumDescriptionsConverter());
        }
    }
}
