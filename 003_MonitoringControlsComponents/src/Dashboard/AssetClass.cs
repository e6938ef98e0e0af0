using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MonitoringControls.Components.Dashboard
{
    /// <summary>
    /// Represents an asset class for data file statistics.
    /// </summary>
    public class AssetClass : INotifyPropertyChanged
    {
        private string myClass;
        private double total;

        /// <summary>
        /// Holds the flag name for the entry; unlike Class and Total, setting it raises no change
        /// notification.
        /// </summary>
        public string ClassDescr
        {
            get; set;
        }
        /// <summary>
        /// Gets or sets name of the asset class.
        /// </summary>
        public string Class
        {
            get { return myClass; }
            set
            {
                myClass = value;

                // Raised on every set, even when the value is unchanged.
                RaisePropertyChangeEvent("Class");
            }
        }
        /// <summary>
        /// Get or sets the value that class shows.
        /// </summary>
        public double Total
        {
            get { return total; }
            set
            {
                total = value;

                RaisePropertyChangeEvent("Total");
            }
        }

        /// <summary>
        /// Converts statistics to a list of asset classes that can be understood by the chart control.
        /// </summary>
        /// <param name="fn">The number of the failed data file flags.</param>
        /// <param name="sn">The number of the successful data file flags.</param>
        /// <param name="pn">The number of the data files in progress (ACK flag).</param>
        /// <param name="ndn">The number of rows that have NO_DATA flag.</param>
        /// <param name="nrn">The number of data that have the NACK flag.</param>
        /// <returns>Asset classes.</returns>
        public static List<AssetClass> ConstructTestData(int fn, int sn, int pn, int ndn, int nrn)
        {
            // Entries always come out as Successful, Failed, In Progress, No Data, NACK, not in
            // parameter order: (2, 5, 1, 0, 3) gives totals 5, 2, 1, 0, 3.
            List<AssetClass> ac = new List<AssetClass>();

            ac.Add(new AssetClass() { Class = "Successful", Total = sn, ClassDescr = "SUCCESS" });
            ac.Add(new AssetClass() { Class = "Failed", Total = fn, ClassDescr = "FAILED" });
            ac.Add(new AssetClass() { Class = "In Progress", Total = pn, ClassDescr = "ACK" });
            ac.Add(new AssetClass() { Class = "No Data", Total = ndn, ClassDescr = "NO_DATA" });
            ac.Add(new AssetClass() { Class = "NACK", Total = nrn, ClassDescr = "NACK" });

            return ac;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChangeEvent(string propertyName)
        {
            // Null when no handler is subscribed, so this check keeps a set from throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
