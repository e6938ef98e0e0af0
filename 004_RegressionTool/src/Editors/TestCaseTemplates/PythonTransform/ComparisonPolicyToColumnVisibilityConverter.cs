/*
 * Turns a ComparisonPolicyEnum binding value into a column Visibility, using the converter
 * parameter to pick the column group. XAML gets one shared instance through ProvideValue, so the
 * converter holds no state per binding.
 */
using RegressionTool.Components.Controls.Forms;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Editors.TestCaseTemplates.PythonTransform
{
	public class ComparisonPolicyToColumnVisibilityConverter : MarkupExtension, IValueConverter
	{
		#region Private fields
		/// <summary>
		/// Created on first ProvideValue call and reused for every later markup use.
		/// </summary>
		private static ComparisonPolicyToColumnVisibilityConverter _instance;
		#endregion

		#region MarkupExtension override
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (_instance == null)
				_instance = new ComparisonPolicyToColumnVisibilityConverter();

			return _instance;
		}
		#endregion

		#region IValueConverter
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ComparisonPolicyEnum)
			{
				var enumValue = (ComparisonPolicyEnum)value;
				var columnName = parameter?.ToString();
				// A parameter beginning with "Checksum" is visible only under COMPARE_CHECKSUMS.
				// Any other parameter, or none, is visible only under COMPARE_SIMULATION_RESULTS.
				if (columnName != null && columnName.StartsWith("Checksum"))
				{
					return enumValue == ComparisonPolicyEnum.COMPARE_CHECKSUMS ?
						Visibility.Visible : Visibility.Collapsed;
				}
				return enumValue == ComparisonPolicyEnum.COMPARE_SIMULATION_RESULTS ?
					Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				// Null or non-enum input throws rather than falling back to a visibility.
				throw new Exception(
					"Input value for 'ComparisonPolicyToColumnVisibilityConverter' must be 'ComparisonPolicyEnum' enum");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
