/*
 * Three WPF validation rules, each of which fails a bound value with a message: NameValidator
 * fails text that is null or empty, BoolValidator fails a flag that is null or false, and
 * DateValidator fails text that is not an exact yyyyMMdd date.
 */
using System;
using System.Windows;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Windows.WorkflowsPropertiesUniform;
using System.Windows.Controls;

namespace MonitoringControls.Components
{
    public class NameValidator : ValidationRule
    {
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            // The value's ToString() form is tested, so any non-null object whose text is
            // non-empty passes.
            if (value == null || value.ToString().Length == 0)
                return new ValidationResult(false, "Value cannot be empty.");
            return ValidationResult.ValidResult;
        }
    }

    public class BoolValidator : ValidationRule
    {
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            // The value must be a boxed bool for the cast, and an unchecked false fails with the
            // same message as a missing value.
            if (value == null || (bool)value == false)
                return new ValidationResult(false, "Value cannot be empty.");
            return ValidationResult.ValidResult;
        }

        
    }

    
    public class DateValidator : ValidationRule
    {
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null || value.ToString().Length == 0)
                return new ValidationResult(false, "Value cannot be empty.");


            DateTime dt;
            // An eight-digit year-month-day string passes, while separators, missing digits or a
            // day past the end of its month fail.
            if (!DateTime.TryParseExact(value.ToString(), "yyyyMMdd",
               new System.Globalization.CultureInfo("en-US"),
               System.Globalization.DateTimeStyles.None, out dt))
                return new ValidationResult(false, "Incorrect date format. Use \"yyyyMMdd\" instead.");


            return ValidationResult.ValidResult;
        }


    }
}
