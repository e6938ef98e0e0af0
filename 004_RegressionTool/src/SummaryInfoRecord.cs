/*
 * Holds four string values for a summary view. Each setter stores its value and then calls
 * NotifyPropertyChanged with that property's name.
 */
using RegressionTool.Components.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RegressionTool
{
    public class SummaryInfoRecord : NotifyPropertyChangedHelper
    {
        private string testPlanName;
        private string runCorrelationID;
        /// <summary>
        /// The count is kept as text, so it is shown exactly as assigned and never parsed.
        /// </summary>
        private string testCasesCount;
        private string priorRunCorrelationID;

        public string TestPlanName
        {
            get { return testPlanName; }
            // The string literal must match the property name. The setter notifies even when the
            // new value equals the old one.
            set { testPlanName = value; NotifyPropertyChanged("TestPlanName"); }
        }

        public string RunCorrelationID
        {
            get { return runCorrelationID; }
            set { runCorrelationID = value; NotifyPropertyChanged("RunCorrelationID"); }
        }

        public string TestCasesCount
        {
            get { return testCasesCount; }
            set { testCasesCount = value; NotifyPropertyChanged("TestCasesCount"); }
        }

        public string PriorRunCorrelationID
        {
            get { return priorRunCorrelationID; }
            set { priorRunCorrelationID = value; NotifyPropertyChanged("PriorRunCorrelationID"); }
        }
    }
}
