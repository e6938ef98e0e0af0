using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Xsl;

using MonitoringControls.Data;
using MonitoringControls.Components.EJMComponents;
using SolmeNex.Profile;

namespace MonitoringControls.Components.TSRViewer
{
    /// <summary>
    /// Класс, реализующий просмотрщик ТСР.
    /// </summary>
    public partial class TSRViewerControl : UserControl
    {
        /// <summary>
        /// Passing true enables XSLT debugging for the compiled transform.
        /// </summary>
        private System.Xml.Xsl.XslCompiledTransform m_transformer = new System.Xml.Xsl.XslCompiledTransform(true);
        private String sample = "";
        #region Construction and initialization

        /// <summary>
        /// Класс, реализующий просмотрщик ТСР.
        /// </summary>
        public TSRViewerControl()
        {
            InitializeComponent();
            this.previewText.Text = "TSR";
            // Flow transformer 
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("MonitoringControls.Properties.Resources", typeof(MonitoringControls.Properties.Resources).Assembly);
            String xsltTransformer = rm.GetString("TSR_transformer");

            // The stylesheet is compiled once here and reused by every later Transform call.
            m_transformer.Load(new System.Xml.XmlTextReader(new System.IO.StringReader(xsltTransformer)));

            sample = rm.GetString("TSR_debugsample");
        }

        #endregion

        #region Methods

        #region Methods.Internal

        /// <summary>
        /// Трансформация xml-лога с помощью xslt-преобразования.
        /// </summary>
        /// <param name="xmlInput">Входящий XML-лог.</param>
        /// <returns>Строка, содержащая вывод преобразования.</returns>
        private string Transform(string xmlInput)
        {
            // The result is read while the writer is still open; Transform flushes the writer
            // before it returns, so no output is left in its buffer.
            string stringOut = string.Empty;
            using (StringReader stringReader = new StringReader(xmlInput))
            {
                using (XmlReader xmlReaderInput = XmlReader.Create(stringReader))
                {
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        using (XmlWriter xmlWriterOutput = XmlWriter.Create(stringWriter, this.m_transformer.OutputSettings))
                        {
                            this.m_transformer.Transform(xmlReaderInput, xmlWriterOutput);
                            stringOut = stringWriter.ToString();
                        }
                    }
                }
            }
            return stringOut;
        }

        #endregion

        #region Methods.Public

        /// <summary>
        /// Функция, показывающая ТСР выполнения подпроцесса.
        /// </summary>
        /// <param name="res">Результат содержания ТСР</param>
        /// <param name="selectedItem">Инстанс шага в дереве оркестраций</param>
        public void ShowDetails(DataRow[] res, EJMProcessGridItem selectedItem)
        {
            bool isCollSelected = false;
            // Only the first row is ever used: both branches end with break.
            foreach (DataRow curRow in res)
            {
                // The flag becomes true when a row has a WrfStatus column whose value differs from
                // "ACK"; a missing column leaves it false, so the "not ready" text is shown.
                if (curRow.Table.Columns.Contains("WrfStatus"))
                    if (curRow.Field<string>("WrfStatus") != "ACK")
                        isCollSelected = true;

                if (!isCollSelected)
                {
                    // Result of this step isn't ready yet.
                    this.previewText.Text = "Result of this step isn't ready yet.";
                    break; 
                }
                string sampleText = "";
                // The resource sample is shown and transformed, not the rows passed in.
                string text = sample;
                // A failed transform falls back to the raw sample text without timing lines.
                try
                {
                   sampleText = "Start Time = " + selectedItem.StartDt + "\nEnd Time = " + selectedItem.EndDt + "\n" + this.Transform(text);
                }
                catch
                {
                    sampleText = text;
                }
                this.previewText.Text = sampleText;
                break;
            }
            
        }

        #endregion

        #endregion
    }
}
