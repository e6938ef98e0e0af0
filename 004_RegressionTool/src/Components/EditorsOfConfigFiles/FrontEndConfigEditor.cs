using System.IO;
using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.EditorsOfConfigFiles
{
    /// <summary>
    /// Edits the tool's local configuration file (config.conf in the tool data folder), which is
    /// JSON: a text that does not parse is not saved. A missing file opens as "{}".
    /// </summary>
    public static class FrontEndConfigEditor
    {
        public static void ShowDialog()
        {
            string path = Path.Combine(GlobalConfigs.ToolDataFolder, GlobalConfigs.CONFIG_FILE_NAME);
            ConfigFileEditorView.Show("Front-End Configuration", new[] { path },
                file => File.Exists(file) ? File.ReadAllText(file) : "{}",
                (file, text) =>
                {
                    JObject.Parse(text);
                    Directory.CreateDirectory(GlobalConfigs.ToolDataFolder);
                    File.WriteAllText(file, text);
                });
        }
    }
}
