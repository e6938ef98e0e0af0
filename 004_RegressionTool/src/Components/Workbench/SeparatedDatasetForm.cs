/*
 * Builds the separator and skip-row settings of a form on top of DatasetFormBase and round-trips
 * them through a string dictionary. The constructor adds the controls to Settings. getData extends
 * the base dictionary with six keys, and setData reads the same keys back after the base has been
 * restored, so the two methods must stay in step.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace RegressionTool.Components.Workbench
{
    /// <summary>
    /// The settings shared by the delimited and tag/value formats: the separators (kept escaped,
    /// such as \n) and the numbers of header and footer rows to skip.
    /// </summary>
    public abstract class SeparatedDatasetForm : DatasetFormBase
    {
        /// <summary>
        /// These are the choices in the record separator box; the box is editable, so other text
        /// can be typed as well.
        /// </summary>
        protected static readonly string[] Separators = { "\\n", "\\r\\n", "\\t", ",", ";", "|", "=" };

        public TextBox cSeparator { get; }
        public ComboBox rSeparator { get; }
        public CheckBox headerCheck { get; }
        public CheckBox footerCheck { get; }
        /// <summary>
        /// These are fields because the constructor fills them through out parameters, and a
        /// property cannot be passed as out.
        /// </summary>
        public IntegerUpDown headerNum;
        public IntegerUpDown footerNum;

        protected SeparatedDatasetForm()
        {
            cSeparator = AddLabeled(Settings, "Column separator:", new TextBox { Text = "," });
            rSeparator = AddLabeled(Settings, "Record separator:", new ComboBox { ItemsSource = Separators, IsEditable = true, Text = "\\n" });
            headerCheck = AddCheckedNumber(Settings, "Header rows to skip:", out headerNum);
            footerCheck = AddCheckedNumber(Settings, "Footer rows to skip:", out footerNum);
        }

        /// <summary>
        /// The count applies only when its box is ticked. Ticked with 3 gives 3; unticked gives 0
        /// whatever the box holds; an empty number gives 0.
        /// </summary>
        protected int HeaderRows { get { return headerCheck.IsChecked == true ? headerNum.Value ?? 0 : 0; } }

        public override Dictionary<string, string> getData()
        {
            var data = base.getData();
            data["cSeparator"] = cSeparator.Text;
            data["rSeparator"] = rSeparator.Text;
            // Booleans are stored lower-case, "true" or "false", and setData compares against that
            // exact text.
            data["headerCheck"] = (headerCheck.IsChecked == true).ToString().ToLower();
            data["headerNum"] = (headerNum.Value ?? 0).ToString();
            data["footerCheck"] = (footerCheck.IsChecked == true).ToString().ToLower();
            data["footerNum"] = (footerNum.Value ?? 0).ToString();
            return data;
        }

        public override void setData(Dictionary<string, string> data)
        {
            base.setData(data);
            string value;
            if (data.TryGetValue("cSeparator", out value)) cSeparator.Text = value;
            if (data.TryGetValue("rSeparator", out value)) rSeparator.Text = value;
            // A missing key or any text other than "true" unticks the box, whereas the separators
            // keep their current text when their key is absent.
            headerCheck.IsChecked = data.TryGetValue("headerCheck", out value) && value == "true";
            footerCheck.IsChecked = data.TryGetValue("footerCheck", out value) && value == "true";
            // A missing or non-numeric count resets to 0; "abc", for example, gives 0.
            headerNum.Value = data.TryGetValue("headerNum", out value) && int.TryParse(value, out int header) ? header : 0;
            footerNum.Value = data.TryGetValue("footerNum", out value) && int.TryParse(value, out int footer) ? footer : 0;
        }
    }
}
