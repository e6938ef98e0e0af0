/*
 * Picks the status icon shown for a process in the tree view. It accepts an EJMProcessGridItem or
 * a plain status string and maps the upper-cased status to one of five bundled icons. For grid
 * items, a wait-for-fix state then replaces the icon outright. Otherwise, a wait-for-data icon may
 * replace it, and a non-failed item with failed children gets the alert icon combined with it
 * through Utils.MergeTwoImages. Each call builds new BitmapImage objects from pack URIs, while
 * ProvideValue hands XAML one shared converter.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using SolmeNex.Core;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Get processes status image for tree view.
    /// </summary>
    public class StatusToSourceConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created on the first ProvideValue call and returned for every XAML use after that.
        /// </summary>
        private static StatusToSourceConverter _instance;

        //Images are stored in project
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            EJMProcessGridItem input = value as EJMProcessGridItem;
            BitmapImage img = null;

            string status = null;
            if (input == null)
            {
                    status = value as string;
            }
            else
            {
                status = input.Status;
            }

            // A null value, a value that is neither a grid item nor a string, or an empty status
            // gives a null image.
            if (string.IsNullOrEmpty(status)) return img;

            switch (status.ToUpper())
            {
                case "ACK":
                    img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_progress.png", UriKind.RelativeOrAbsolute));
                    break;
                case "SUCCESS":
                    img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_fine.png", UriKind.RelativeOrAbsolute));
                    break;
                case "WARNING":
                    img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_warn_2.png", UriKind.RelativeOrAbsolute));
                    break;
                case "FAILED":
                    img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_bad.png", UriKind.RelativeOrAbsolute));
                    break;
                // Any status text other than the four known values uses the au_nack icon.
                default:
                    img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_nack.png", UriKind.RelativeOrAbsolute));
                    break;
            }
            
            if (input != null)
            {
                //Normal process wait for fix
                if (input.IsWaitForFix)
                {
                    // Wait-for-fix wins over the status, over waiting for data and over failed
                    // children, and no alert overlay is added in this branch.
                    img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/wait_state.png", UriKind.RelativeOrAbsolute));
                    
                }
                else
                {
                    //User action wait for process 
                    if (input.IsWaitData)
                    {
                        // Waiting for data replaces the status icon, but the failed-children
                        // overlay below can still be combined with it.
                        img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_waitdata2.png", UriKind.RelativeOrAbsolute));
                    }

                    //If the status doesn't failed but contains at least one failed child process  
                    //Concate two icon to indicate the process
                    if (img != null)
                        if (status.ToUpper() != "FAILED" && ((EJMProcessGridItem)value).ContainsFailedChilds())
                        {
                            // The alert image is combined with whichever icon was chosen above;
                            // for a FAILED status this step is skipped and the plain failure icon
                            // stays.
                            img = Utils.MergeTwoImages(img,
                                new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/au_alert.png", UriKind.RelativeOrAbsolute)), 0, 0, 0, 0);
                        }
                }
            }

            return img;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StatusToSourceConverter());
        }
    }
}
