/*
 * Passes a value set in XAML into validation rules. MaxRange is an attached property that copies
 * its value into the same-named property of each validation rule on the target's bindings.
 * StartStopValidator uses that value as the start time against which a stop time is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Reflection;

namespace RegressionTool.Components.Scheduler
{
  public class MaxRange : DependencyObject
  {
    public static readonly DependencyProperty MaxProperty = DependencyProperty.RegisterAttached("Max", typeof(object), typeof(MaxRange),
          new UIPropertyMetadata(null, OnAttachedPropertyChanged));

    static public object GetMax(DependencyObject obj)
    {
      return obj.GetValue(MaxProperty);
    }

    static public void SetMax(DependencyObject obj, object value)
    {
      obj.SetValue(MaxProperty, value);
    }

    /// <summary>
    /// A ValidationRule cannot be bound, so this handler collects the target's public static
    /// DependencyProperty fields, inherited ones included. For each bound property it sets, by
    /// reflection, any rule property named like the attached one ('Max'). The value must fit that
    /// property's type, e.g. a DateTime for StartStopValidator.
    /// </summary>
    static void OnAttachedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      var dependencyProperties = obj.GetType().GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public).ToList();
      var dependencyPropertiesList = new List<DependencyProperty>();

      foreach (var field in dependencyProperties)
      {
        if (field.FieldType == typeof(DependencyProperty))
        {
          dependencyPropertiesList.Add((DependencyProperty)field.GetValue(null));
        }
      }

      foreach (DependencyProperty p in dependencyPropertiesList)
      {
        if (BindingOperations.IsDataBound(obj, p))
        {
          Binding binding = BindingOperations.GetBinding(obj, p);
          if (binding != null)
          {
            foreach (ValidationRule rule in binding.ValidationRules)
            {
              foreach (var pi in rule.GetType().GetProperties())
              {
                if (pi.Name.Equals(e.Property.Name))
                {
                  pi.SetValue(rule, e.NewValue, null);
                }
              }
            }
          }
        }
      }
    }

  }

  public class StartStopValidator : ValidationRule
  {

    public DateTime Max { get; set; }

    public override System.Windows.Controls.ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
    {
      if (value != null && value is DateTime)
      {
        DateTime dt = (DateTime)value;
        // Only the time of day is compared. With Max 09:00, a value of 09:00 fails as equal, 08:30
        // fails as earlier, and 10:00 passes whatever the dates. Values that are not DateTime
        // pass.
        if (TimeSpan.Compare(Max.TimeOfDay, dt.TimeOfDay) == 0)
        {
          return new ValidationResult(false, "The start and stop time values cannot be the same!");
        }
        else if (TimeSpan.Compare(Max.TimeOfDay, dt.TimeOfDay) > 0)
        {
          return new ValidationResult(false, "Stop Time cannot be earlier than Start Time!");
        }
      }

      return new ValidationResult(true, "Everything is fine.");
    }
  }
}
