/*
 * Wraps one value of T in a registered dependency property, so code can attach a WPF binding to it
 * and read the bound result through Value.
 */
using System.Windows;
using System.Windows.Data;

namespace SolmeNex.Controls
{
    sealed class DependencyVariable<T> : DependencyObject
    {
        /// <summary>
        /// Static fields are per closed generic type, so each T registers "Value" under its own
        /// owner type.
        /// </summary>
        static readonly DependencyProperty valueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(DependencyVariable<T>));

        public static DependencyProperty ValueProperty
        {
            get
            {
                return valueProperty;
            }
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public void SetBinding(Binding binding)
        {
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        public void SetBinding(object dataContext, string propertyPath)
        {
            // An explicit Source resolves the path against the given object instead of a
            // DataContext.
            SetBinding(new Binding(propertyPath) { Source = dataContext });
        }
    }
}
