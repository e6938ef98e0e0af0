using System;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms.DataFiles
{
    /// <summary>
    /// Shows a generated file's text, which may still be edited. Generate hands the text to
    /// GenerateClickedEvent; Close raises CloseClickedEvent. Both are raised after the dialog has closed.
    /// </summary>
    public class PreviewView
    {
        public event Action<string> GenerateClickedEvent;
        public event Action CloseClickedEvent;

        public string TextToPreview { get; set; } = string.Empty;

        public void ShowDialog()
        {
            var textBox = new TextBox
            {
                Text = TextToPreview,
                AcceptsReturn = true,
                AcceptsTab = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            bool generate = AskForDialog.ShowWithButtons("Preview", textBox, "Generate", "Close", SizeToContent.Manual, () => true);
            TextToPreview = textBox.Text;
            if (generate)
                GenerateClickedEvent?.Invoke(TextToPreview);
            else
                CloseClickedEvent?.Invoke();
        }
    }
}
