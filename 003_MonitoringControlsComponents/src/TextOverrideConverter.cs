/*
 * Multi-value converter that picks the text to show for a row item from its default text and a
 * preview TextBox. As a side effect it rewrites the item's mode, value and brushes. It also serves
 * as its own markup extension.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Data;

namespace MonitoringControls.Components {
  public class TextOverrideConverter : MarkupExtension, IMultiValueConverter {
    private TextOverrideConverter _instance;

    /// <summary>
    /// Expects the item, the default text and the preview TextBox in that order. A null item yields
    /// "", and a missing TextBox returns item.Value unchanged.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
      string rv = "";
      RowItemBase item = values[0] as RowItemBase;
      if (item == null) return rv;
      // mode and rv hold the item's state from before this call, and the closing check uses them
      // rather than the updated fields.
      ItemTextMode mode = item.TextMode;
      rv = item.Value;
      string defaultText = values[1] as string;
      TextBox preview = values[2] as TextBox;
      if (preview == null) return rv;

      //Overrideされる場合
      if (!string.IsNullOrEmpty(defaultText) && (defaultText.Equals(preview.Text) || string.IsNullOrEmpty(preview.Text))) {
        item.BrushSet = (Brush)new BrushConverter().ConvertFromString("#FFEFEFEF");
        item.BrushBorder = (Brush)new BrushConverter().ConvertFromString("#FFEFEFEF");
        item.TextMode = ItemTextMode.Override;
      } else if (!string.IsNullOrEmpty(defaultText) && !defaultText.Equals(preview.Text)) { //カスタムされた場合
        item.Value = preview.Text;
        item.BrushSet = Brushes.White;
        item.BrushBorder = (Brush)new BrushConverter().ConvertFromString("#FFDADCDD");
        item.TextMode = ItemTextMode.Custom;
      } else {
        if (!string.IsNullOrEmpty(preview.Text)) {
          item.BrushBorder = (Brush)new BrushConverter().ConvertFromString("#FFDADCDD");
          item.BrushSet = Brushes.White;
          item.TextMode = item.TextMode;
          item.Value = preview.Text;
          return preview.Text;
        } else { //Defaultの場合
          item.BrushBorder = (Brush)new BrushConverter().ConvertFromString("#FFDADCDD");
          item.BrushSet = Brushes.White;
          item.TextMode = ItemTextMode.Default;
          item.Value = rv;
          return rv;
        }
      }

      //defaultTextが空文字でない、かつモードがCustomの時は、幅を変更したにすぎないケースの可能性あり。
      if (!string.IsNullOrEmpty(defaultText) && mode != ItemTextMode.Custom) {
        return defaultText;
      }

      return rv;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
      return new string[] { "", "" };
    }

    public override object ProvideValue(IServiceProvider serviceProvider) {
      // Creates the converter on first call and returns that same object afterwards.
      return _instance ?? (_instance = new TextOverrideConverter());
    }

  }

}
