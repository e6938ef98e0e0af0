/*
 * Builds in code a small form of a label, a text box and an OK button. Pressing OK raises OnFinish
 * only when the trimmed name is not blank and someone has subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CanvasLib.CanvasObject
{
    /// <summary>
    /// Asks for the name of a new overlay of an XSLT task; OnFinish gets the name entered.
    /// </summary>
    public class NewOverlayWindow : UserControl
    {
        public event EventHandler<string> OnFinish;

        readonly TextBox name = new TextBox() { Margin = new Thickness(5) };

        public NewOverlayWindow()
        {
            // IsDefault makes Enter in the window press this button, so typing a name and pressing
            // Enter finishes the form.
            Button ok = new Button() { Content = "OK", Width = 70, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            ok.Click += (s, e) =>
            {
                // A name of only spaces trims to an empty string, so nothing is raised and the
                // form stays open for another try.
                string n = name.Text.Trim();
                if (n.Length > 0 && OnFinish != null) OnFinish(this, n);
            };
            StackPanel p = new StackPanel();
            p.Children.Add(new TextBlock() { Text = "Overlay name:", Margin = new Thickness(5, 5, 5, 0) });
            p.Children.Add(name);
            p.Children.Add(ok);
            Content = p;
        }
    }
}
