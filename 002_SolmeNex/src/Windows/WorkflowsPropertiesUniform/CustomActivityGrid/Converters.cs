/*
 * WPF value converters for an activity grid. Status strings become icons and hint text, a grid
 * item becomes a context menu, and dictionary-backed cells are read and written by column key.
 * Each converter is also a MarkupExtension whose ProvideValue hands back one static instance, so
 * markup can use it inline without declaring a resource. The column converters read a
 * Dictionary<string, string> from values[0]. On ConvertBack they return a new dictionary holding
 * only the edited column, or an empty one if the conversion throws. Most Convert methods catch
 * every exception and return a fallback such as an empty string, false or Visibility.Hidden.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using SolmeNex.Interfaces;
using SolmeNex.Profile;
using System.Linq;
using SolmeNex.Core;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    public class StatusToSourceConverter : MarkupExtension, IValueConverter
    {
        private static StatusToSourceConverter _instance;
        /// <summary>
        /// The status is upper-cased before matching, so "success" and "SUCCESS" both give
        /// au_fine.png from the MonitoringControls assembly. Null, empty or unrecognised statuses
        /// return null, so no image is shown. A non-string value throws InvalidCastException,
        /// because nothing here catches it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage img = null;
            string status = (string)value;
            if (string.IsNullOrEmpty(status))
            {
                return img;
            }
            switch (status.ToUpper())
            {
                case "ACK":
                    img = new BitmapImage(
                        new Uri("/MonitoringControls;component/Icons/au_progress.png",
                            UriKind.Relative));
                    break;
                case "SUCCESS":
                    img = new BitmapImage(
                        new Uri("/MonitoringControls;component/Icons/au_fine.png",
                            UriKind.Relative));
                    break;
                case "FAILED":
                    img = new BitmapImage(
                        new Uri("/MonitoringControls;component/Icons/au_bad.png",
                            UriKind.Relative));
                    break;
                default:
                    break;
            }

            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Status icons only flow one way; any attempt to convert back throws.
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Lazily creates one static instance and returns it on every markup use. Each
            // converter below follows the same pattern.
            return _instance ?? (_instance = new StatusToSourceConverter());
        }
    }

    public class StatusToHintConverter : MarkupExtension, IValueConverter
    {
        private static StatusToHintConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string status = (string)value;
            // A null status returns null and an empty one returns an empty string, both before the
            // switch. Unknown statuses come back upper-cased, e.g. "pending" becomes "PENDING".
            // ACK, SUCCESS and FAILED are replaced by readable hints.
            string result = status?.ToUpper();
            if (string.IsNullOrEmpty(status))
            {
                return result;
            }
            switch (status.ToUpper())
            {
                case "ACK":
                    result = "In progress";
                    break;
                case "SUCCESS":
                    result = "Completed";
                    break;
                case "FAILED":
                    result = "Failed";
                    break;
                default:
                    break;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StatusToHintConverter());
        }
    }

    public class NodeCtxMenuConverter : MarkupExtension, IValueConverter
    {
        private static NodeCtxMenuConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A fresh menu is built for each bound node. The Stop and Restart entries are always
            // added, disabled. The expand and collapse entries appear only when the node has
            // children, and they call the node's TreeView, so TreeView must be set on any item
            // that has children.
            ActivityGridItem node = (ActivityGridItem)value;
            ContextMenu ctxMenu = new ContextMenu();

            MenuItem menuItem = new MenuItem
            {
                Header = "Stop Process",
                IsEnabled = false
            };
            ctxMenu.Items.Add(menuItem);

            menuItem = new MenuItem
            {
                Header = "Restart Process",
                IsEnabled = false
            };
            ctxMenu.Items.Add(menuItem);
            if (node.ChildItems.Count > 0)
            {
                ctxMenu.Items.Add(new Separator());

                menuItem = new MenuItem
                {
                    Header = "Expand All Children"
                };
                // The lambda captures node, so the entry acts on the row the menu was built for
                // whenever it is clicked later.
                menuItem.Click += (sender, e) => node.TreeView.ExpandAll(node);
                ctxMenu.Items.Add(menuItem);

                menuItem = new MenuItem
                {
                    Header = "Collapse All Children"
                };
                menuItem.Click += (sender, e) => node.TreeView.CollapseAll(node);
                ctxMenu.Items.Add(menuItem);
            }

            if (ctxMenu.Items.Count == 0)
            {
                return null;
            }

            return ctxMenu;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new NodeCtxMenuConverter());
        }
    }

    public class ColumnsValuesConverter : MarkupExtension, IMultiValueConverter
    {
        private static ColumnsValuesConverter _instance;
        /// <summary>
        /// Returns the entry of the values[0] dictionary keyed by the column name passed as the
        /// parameter. A missing parameter, a non-dictionary value or an absent key all yield an
        /// empty string. Any exception yields the literal "[error is caught]".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string columnHeader = "";
                columnHeader = parameter as string;
                if (string.IsNullOrEmpty(columnHeader))
                {
                    return "";
                }

                Dictionary<string, string> xPar = values[0] as Dictionary<string, string>;
                if (xPar != null && xPar.ContainsKey(columnHeader))
                {
                    return xPar[columnHeader];
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                return "[error is caught]";
            }
        }

        /// <summary>
        /// Returns a dictionary holding only this column's edited value, not the full set.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            Dictionary<string, string> xPar = new Dictionary<string, string>();
            string columnHeader = "";
            columnHeader = parameter as string;
            try
            {
                string stringValue = value.ToString();
                // DateTime values are stored as 24-hour "HH:mm", e.g. 14:05. Every other value
                // keeps its ToString form. A null value or null parameter throws inside the try,
                // and the result is an empty dictionary.
                if (value is DateTime)
                {
                    stringValue = ((DateTime)value).ToString("HH:mm");
                }

                xPar.Add(columnHeader, stringValue);
            }
            catch (Exception ex)
            {
                xPar = new Dictionary<string, string>();
            }
            return new object[] { xPar };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ColumnsValuesConverter());
        }
    }

    public class ColumnsAllValuesConverter : MarkupExtension, IMultiValueConverter
    {
        private static ColumnsAllValuesConverter _instance;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The column key starts as the enum member's name. It is replaced by the FieldName
                // from GetEnumProperties when one is defined, so the enum member and the stored
                // key can differ. A parameter that is not an Enum throws, and the result is
                // "[error is caught]".
                string columnHeader = ((Enum)parameter).ToString();

                var wfProp = WorkflowPropsEnum.WorkflowProp.GetEnumProperties((Enum)parameter);
                if (wfProp != null && !string.IsNullOrEmpty(wfProp.FieldName))
                {
                    columnHeader = wfProp.FieldName;
                }

                if (string.IsNullOrEmpty(columnHeader))
                {
                    return "";
                }

                Dictionary<string, string> xPar = values[0] as Dictionary<string, string>;
                if (xPar != null && xPar.ContainsKey(columnHeader))
                {
                    object value = xPar[columnHeader];

                    // Values are typed only when the target is not a string and property metadata
                    // exists. Otherwise the raw stored string is returned.
                    if (targetType != typeof(string) && wfProp != null)
                    {
                        switch (wfProp.Type)
                        {
                            case WorkflowPropsEnum.PropertyTypes.xTime:
                                // Parses a stored time such as "09:30" into a DateTime on the
                                // current date. A malformed or null string throws, and the catch
                                // returns "[error is caught]".
                                value = DateTime.ParseExact(value as string, "HH:mm", CultureInfo.InvariantCulture);
                                break;
                            case WorkflowPropsEnum.PropertyTypes.xNumber:
                                int numberResult;
                                // "42" becomes the int 42. Anything unparsable, including null,
                                // becomes an empty string.
                                if (int.TryParse(value as string, out numberResult))
                                {
                                    value = numberResult;
                                }
                                else
                                {
                                    value = "";
                                }
                                break;
                            case WorkflowPropsEnum.PropertyTypes.xCheckbox:
                                // Only the exact string "1" counts as checked; "true", "0" or null
                                // give false.
                                value = (value as string) == "1";
                                break;
                            default:
                                break;
                        }
                    }
                    return value;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                return "[error is caught]";
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            Dictionary<string, string> xPar = new Dictionary<string, string>();
            // These Enum casts sit outside the try, so the parameter must be an Enum for
            // ConvertBack to return.
            string columnHeader = ((Enum)parameter).ToString();

            var wfProp = WorkflowPropsEnum.WorkflowProp.GetEnumProperties((Enum)parameter);
            if (wfProp != null && !string.IsNullOrEmpty(wfProp.FieldName))
            {
                columnHeader = wfProp.FieldName;
            }

            try
            {
                string stringValue = value.ToString();
                // Reverses Convert's typing. A DateTime is written back as "HH:mm" and a bool as
                // "1" or "0". Numbers and values that are already strings keep their ToString
                // form. A non-DateTime object for an xTime property, or a non-bool for xCheckbox,
                // throws and leaves an empty dictionary.
                if (!(value is string) && wfProp != null)
                {
                    switch (wfProp.Type)
                    {
                        case WorkflowPropsEnum.PropertyTypes.xTime:
                            stringValue = ((DateTime)value).ToString("HH:mm");
                            break;
                        case WorkflowPropsEnum.PropertyTypes.xNumber:
                            stringValue = stringValue.ToString();
                            break;
                        case WorkflowPropsEnum.PropertyTypes.xCheckbox:
                            stringValue = ((bool)value) ? "1" : "0";
                            break;
                        default:
                            break;
                    }
                }

                xPar.Add(columnHeader, stringValue);
            }
            catch (Exception ex)
            {
                xPar = new Dictionary<string, string>();
            }
            return new object[] { xPar };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ColumnsAllValuesConverter());
        }
    }

    public class ColumnsCheckBoxesValuesConverter : MarkupExtension, IMultiValueConverter
    {
        private static ColumnsCheckBoxesValuesConverter _instance;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string columnHeader = parameter as string;
                if (string.IsNullOrEmpty(columnHeader))
                {
                    return false;
                }

                Dictionary<string, string> xPar = values[0] as Dictionary<string, string>;
                if (xPar != null && xPar.ContainsKey(columnHeader))
                {
                    // Only "1" or "true", compared case-sensitively, count as checked, so "True"
                    // reads as unchecked. A missing parameter, key or dictionary, and any
                    // exception, all give false.
                    if (xPar[columnHeader] == "1" || xPar[columnHeader] == "true")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            Dictionary<string, string> xPar = new Dictionary<string, string>();
            try
            {
                // The cast to bool? lets a null value fall through to "0". A non-bool value
                // throws, and the catch returns an empty dictionary.
                if ((bool?)value == true)
                {
                    xPar.Add(parameter.ToString(), "1");
                }
                else
                {
                    xPar.Add(parameter.ToString(), "0");
                }
            }
            catch (Exception ex)
            {
                xPar = new Dictionary<string, string>();
            }
            return new object[] { xPar };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ColumnsCheckBoxesValuesConverter());
        }
    }

    public class ColumnsComboboxValuesConverter : MarkupExtension, IMultiValueConverter
    {
        private static ColumnsComboboxValuesConverter _instance;
        /// <summary>
        /// Same lookup as ColumnsValuesConverter, but errors yield an empty string instead of the
        /// error marker.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string columnHeader = parameter as string;
                if (string.IsNullOrEmpty(columnHeader))
                {
                    return "";
                }

                Dictionary<string, string> xPar = values[0] as Dictionary<string, string>;
                if (xPar != null && xPar.ContainsKey(columnHeader))
                {
                    return xPar[columnHeader];
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            Dictionary<string, string> xPar = new Dictionary<string, string>();
            try
            {
                // Stores the selected value's text under the parameter's text. A null value or
                // null parameter throws and leaves an empty dictionary.
                xPar.Add(parameter.ToString(), value.ToString());
            }
            catch (Exception ex)
            {
                xPar = new Dictionary<string, string>();
            }
            return new object[] { xPar };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ColumnsComboboxValuesConverter());
        }
    }

    public class ValuesVisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        private static ValuesVisibilityConverter _instance;

        /// <summary>
        /// Decides whether the editor for a column is shown for the row in values[0]. An empty
        /// column name gives Hidden.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string usageArtifactProp = WorkflowPropsEnum.SERVICENOW_ALERTS_PARS;

            try
            {
                string columnHeader = parameter as string;
                if (string.IsNullOrEmpty(columnHeader))
                {
                    return Visibility.Hidden;
                }

                // The column named by SERVICENOW_ALERTS_PARS is Collapsed when IWSConfig disables
                // alerts. Unlike Hidden, Collapsed also frees the column's layout space.
                if (columnHeader == usageArtifactProp && !IWSConfig.ServiceNowAlertsEnabled)
                {
                    return Visibility.Collapsed;
                }

                IShape shp = values[0] as IShape;

                // For that alerts column the row may be an ActivityGridItemWrkf. If its
                // checkScheduled returns false the column is Hidden; otherwise its Shape is used
                // for the lookup below. Other columns expect values[0] to be an IShape itself.
                if (columnHeader == usageArtifactProp)
                {
                    ActivityGridItemWrkf item = values[0] as ActivityGridItemWrkf;
                    if (item != null && !item.checkScheduled())
                    {
                        return Visibility.Hidden;
                    }
                    else
                    if (item != null)
                    {
                        shp = item.Shape;
                    }
                }

                // Visible only when the workflow shape lists this column among the properties
                // available for its shape type. A non-workflow shape, a null list or any exception
                // gives Hidden.
                if (shp is IShapeWorkflow)
                {
                    var list = (shp as IShapeWorkflow).GetAvailableWorkflowPropertiesByShapeType();
                    if (list != null && list.IndexOf(columnHeader) > -1)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                else
                {
                    return Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Returns no values, so nothing is written back to the bound sources.
            return new object[] { };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ValuesVisibilityConverter());
        }
    }

    public class Values2VisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        private static Values2VisibilityConverter _instance;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The column name is the plain enum member name, without the FieldName mapping
                // that ColumnsAllValuesConverter applies.
                string columnHeader = ((Enum)parameter).ToString();

                string artifactName = values[0] as string;

                Visibility visibleForArtifact = Visibility.Visible;
                // An optional values[1] is returned when the property is available. For example,
                // Collapsed passed there keeps the column collapsed even for artifacts that
                // support it. A values[1] that is not a Visibility throws and gives Hidden.
                if (values.Length > 1)
                {
                    visibleForArtifact = (Visibility)values[1];
                }

                // A property not listed for the artifact named in values[0] gives Hidden. A null
                // list also ends in the catch and gives Hidden.
                var availableArtifactProps = ProfileDataModel.Instance.GetAvailableArtifactProperties(artifactName);
                if (availableArtifactProps.Contains(columnHeader))
                {
                    return visibleForArtifact;
                }
                else
                {
                    return Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return new object[] { };
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new Values2VisibilityConverter());
        }
    }
}
