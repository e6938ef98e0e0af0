/*
 * A WPF control edits a baseline made of a file path and a list of named parameters, each with a
 * tolerance. The constructor copies the given parameters into an observable collection that the
 * view binds to. Choosing a new file reads a JSON array, collects property names from its first
 * two objects, and rebuilds the list, keeping the tolerances of names that were already present.
 * Apply raises SaveForm and then closes the hosting window, while Close only closes it.
 * BaselineParameter calls NotifyPropertyChanged whenever its name or tolerance is set.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>
    /// Interaction logic for JMeterBaselineEditor.xaml
    /// </summary>
    public partial class JMeterBaselineEditor : UserControl, INotifyPropertyChanged
    {
        public static List<string> firstParameters = new List<string>
        {
            "minRequestsPerSecond",
            "maxRequestsPerSecond",
            "averageRequestsPerSecond",
            "minBytesReceivedPerSecond",
            "maxBytesReceivedPerSecond",
            "averageBytesReceivedPerSecond"
        };

        public static List<string> secondParameters = new List<string>
        {
            "minMemory",
            "maxMemory",
            "averageMemory",
            "minCPU",
            "manCPU",
            "averageCPU",
            "server"
        };

        /// <summary>
        /// Invoked by ApplyButton_Click with the button as sender before the window closes, so
        /// subscribers can still read GetParameters and BaselineFilePath.
        /// </summary>
        public EventHandler SaveForm;
        

        /// <summary>
        /// Notifys the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // The null-conditional invoke makes setting BaselineFilePath in the constructor
            // harmless before any binding has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private string _BaselineFilePath;

        public string BaselineFilePath
        {
            get
            {
                return _BaselineFilePath;
            }
            set
            {
                _BaselineFilePath = value;
                // Raised so a bound view shows the path picked in ChangeBaseline_Click.
                NotifyPropertyChanged("BaselineFilePath");
            }
        }
        /// <summary>
        /// A get-only property keeps the same collection instance, so ChangeBaseline_Click clears
        /// and refills it in place and bindings stay attached.
        /// </summary>
        public ObservableCollection<BaselineParameter> Parameters { get; } =
        new ObservableCollection<BaselineParameter>();
        public JMeterBaselineEditor(IEnumerable<BaselineParameter> baselineParameters, string baselineFilePath)
        {
            BaselineFilePath = baselineFilePath;
            foreach (var p in baselineParameters)
                Parameters.Add(p);
            // Parameters and the path are filled before InitializeComponent, so the bindings find
            // them on first load.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the live collection, not a copy.
        /// </summary>
        public IEnumerable<BaselineParameter> GetParameters()
        {
            return Parameters;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SaveForm?.Invoke(sender, e);
            Window.GetWindow(this).Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void ChangeBaseline_Click(object sender, RoutedEventArgs e)
        {
            List<string> jMeterParameters = new List<string>();

            var dialog = new OpenFileDialog
            {
                Title = "Choose File",
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = ("JSON file|*.json"),
                Multiselect = false,
                SupportMultiDottedExtensions = true
            };
            DialogResult dialogResult = dialog.ShowDialog();

            // On cancel, the parameters and the path stay unchanged.
            if (dialogResult == DialogResult.OK)
            {
                try
                {
                    // The root must be a JSON array; a read or parse error goes to the catch
                    // below.
                    JArray bJSON = JArray.Parse(File.ReadAllText(dialog.FileName));

                    // With fewer than two elements no names are collected, yet the code after the
                    // try still runs, so Parameters ends up empty with the new path.
                    if (bJSON.Count >= 2)
                    {
                        // If the element is not a JSON object, the cast throws and the catch
                        // handles it.
                        JObject firstGroup = (JObject)bJSON[0];
                        foreach (var jParam in firstGroup.Properties())
                        {
                            string paramName = jParam.Name;
                            // Names keep their first-seen order, and "server" is skipped; e.g.
                            // {"minCPU":1,"server":"a"} adds only "minCPU".
                            if (!jMeterParameters.Contains(paramName))
                            {
                                if (paramName != "server")
                                {
                                    jMeterParameters.Add(paramName);
                                }
                            }
                        }

                        // A name already taken from the first object is not added a second time.
                        JObject secondGroup = (JObject)bJSON[1];
                        foreach (var jParam in secondGroup.Properties())
                        {
                            string paramName = jParam.Name;
                            if (!jMeterParameters.Contains(paramName))
                            {
                                if (paramName != "server")
                                {
                                    jMeterParameters.Add(paramName);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in reading, parsing or casting shows this message and returns
                    // before Parameters or the path change.
                    MessageBox.Show("The selected file could not be read as a baseline: " + ex.Message, "Choose File", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The snapshot is taken before clearing, so old tolerances can still be looked up.
                List<BaselineParameter> oldParameters = Parameters.ToList();
                Parameters.Clear();
                this.BaselineFilePath = dialog.FileName;
                foreach (string param in jMeterParameters)
                {
                    // The tolerance carries over by name: an old "minCPU" at 5.0 stays 5.0, a new
                    // name gets 0. With duplicate old names, the first one wins.
                    double tolerance = oldParameters.Any(x => x.Name == param) ? oldParameters.First(x => x.Name == param).Tolerance : 0.00;
                    BaselineParameter BP = new BaselineParameter(param, tolerance);
                    Parameters.Add(BP);
                }
            }
        }
    }

    public class BaselineParameter : Components.Helpers.NotifyPropertyChangedHelper
    {
        private string _Name = string.Empty;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private double _Tolerance = 0.00;

        public double Tolerance
        {
            get { return _Tolerance; }
            set
            {
                _Tolerance = value;
                NotifyPropertyChanged("MinTolerance");
            }
        }

        /// <summary>
        /// Tolerance starts at zero, the same value a new name receives in ChangeBaseline_Click.
        /// </summary>
        public BaselineParameter(string parameterName)
        {
            this.Name = parameterName;
            this.Tolerance = 0.00;
        }

        /// <summary>
        /// Used by ChangeBaseline_Click to rebuild entries that carry over a tolerance.
        /// </summary>
        public BaselineParameter(string parameterName, double tolerance)
        {
            this.Name = parameterName;
            this.Tolerance = tolerance;
        }

    }
}
