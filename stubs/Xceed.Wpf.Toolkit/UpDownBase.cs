// Stand-in for the outside Xceed.Wpf.Toolkit library: a text box with up and down buttons that edits a
// nullable value kept between Minimum and Maximum. The template holds PART_TextBox,
// PART_IncreaseButton and PART_DecreaseButton.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : Control where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged(e.OldValue, e.NewValue), (d, v) => ((UpDownBase<T>)d).Clamp((T?)v)));

        private TextBox _textBox;

        public T? Value { get => (T?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        /// <summary>
        /// Minimum and Maximum are plain properties in this stub, while in Xceed's UpDownBase they
        /// are dependency properties, so bindings to them have no effect here.
        /// </summary>
        public T? Minimum { get; set; }
        public T? Maximum { get; set; }
        public string FormatString { get; set; }
        public TextAlignment TextAlignment { get; set; }

        /// <summary>The value as shown; setting it parses the text (empty text clears the value).</summary>
        public string Text
        {
            get => Value.HasValue ? Value.Value.ToString(EffectiveFormat, null) : "";
            set => Value = string.IsNullOrWhiteSpace(value) ? (T?)null : Parse(value.Trim());
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        protected UpDownBase()
        {
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(Part(typeof(RepeatButton), "PART_IncreaseButton", "+"));
            buttons.AppendChild(Part(typeof(RepeatButton), "PART_DecreaseButton", "-"));
            dock.AppendChild(buttons);
            dock.AppendChild(Part(typeof(TextBox), "PART_TextBox", null));
            // The template is built in code here. In Xceed the control takes its default template
            // from the theme instead.
            Template = new ControlTemplate(typeof(UpDownBase<T>)) { VisualTree = dock };
        }

        private static FrameworkElementFactory Part(Type type, string name, string content)
        {
            var part = new FrameworkElementFactory(type, name);
            if (content != null)
            {
                part.SetValue(ContentControl.ContentProperty, content);
                part.SetValue(FontSizeProperty, 8.0);
                part.SetValue(PaddingProperty, new Thickness(2, 0, 2, 0));
            }
            return part;
        }

        protected virtual string EffectiveFormat => FormatString;

        protected abstract T Parse(string text);

        /// <summary>The value moved by the given number of steps.</summary>
        protected abstract T Step(T value, int steps);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (_textBox != null)
            {
                _textBox.TextAlignment = TextAlignment;
                _textBox.Text = Text;
                _textBox.LostFocus += (s, e) => Commit();
                _textBox.PreviewKeyDown += (s, e) =>
                {
                    if (e.Key == Key.Enter) Commit();
                    else if (e.Key == Key.Up) Spin(1);
                    else if (e.Key == Key.Down) Spin(-1);
                };
            }
            if (GetTemplateChild("PART_IncreaseButton") is ButtonBase up) up.Click += (s, e) => Spin(1);
            if (GetTemplateChild("PART_DecreaseButton") is ButtonBase down) down.Click += (s, e) => Spin(-1);
        }

        private void Commit()
        {
            try { Text = _textBox.Text; }
            catch (FormatException) { }
            catch (OverflowException) { }
            _textBox.Text = Text;
        }

        private void Spin(int steps)
        {
            if (_textBox != null) Commit();
            Value = Step(Value ?? Minimum ?? default(T), steps);
        }

        private object Clamp(T? value)
        {
            if (!value.HasValue) return null;
            if (Minimum.HasValue && value.Value.CompareTo(Minimum.Value) < 0) return Minimum;
            if (Maximum.HasValue && value.Value.CompareTo(Maximum.Value) > 0) return Maximum;
            return value;
        }

        private void OnValueChanged(object oldValue, object newValue)
        {
            if (_textBox != null) _textBox.Text = Text;
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
        }
    }
}
