/*
 * Lets a WPF WebBrowser show HTML given through an attached property, so an HTML string bound in
 * XAML is rendered directly. Setting the property runs OnHtmlChanged, which passes the new string
 * to NavigateToString.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.EJMComponents
{
  public static class BrowserBehavior
  {
    public static readonly DependencyProperty HtmlProperty =
        DependencyProperty.RegisterAttached(
            "Html",
            typeof(string),
            typeof(BrowserBehavior),
            new FrameworkPropertyMetadata(OnHtmlChanged));

    [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
    public static string GetHtml(WebBrowser d)
    {
      return (string)d.GetValue(HtmlProperty);
    }

    public static void SetHtml(WebBrowser d, string value)
    {
      d.SetValue(HtmlProperty, value);
    }

    static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      WebBrowser wb = d as WebBrowser;
      if (wb != null)
      {
        string html = e.NewValue as string;
        // A null or empty value becomes an empty document, so clearing the property blanks the
        // browser.
        wb.NavigateToString(string.IsNullOrEmpty(html) ? "<html></html>" : html);
      }
    }
  }
}
