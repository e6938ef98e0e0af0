using System.Collections.Generic;

namespace RegressionTool.Components.Workbench
{
    /// <summary>
    /// A format panel of the dataset editor: it shows and edits the format properties of one kind
    /// of data file, kept as name/value pairs.
    /// </summary>
    public interface IDS_Common
    {
        void ResetForm();
        Dictionary<string, string> getData();
        void setData(Dictionary<string, string> data);
        /// <summary>Shows raw text of a sample file in the panel.</summary>
        void setRawText(string text);
        /// <summary>False when the panel has no preview; otherwise the preview as XML.</summary>
        bool GetDataForPreview(out string xml_data);
    }
}
