/*
 * Holds the request text (RTR) and the response text for the sample-response view, and raises a
 * change notification each time either is set. The view models forward their own RTR and Response
 * to this object and re-raise its events.
 */
using System;
using System.Windows;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Forms;
using SolmeNex.DataExchange;
using System.Windows.Controls;
using RegressionTool.Commands;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using RegressionTool.Editors.DISTestCase;
using SolmeNex.Core;
namespace RegressionTool.Components.Forms.SampleResponceForm
{
    public class SampleResponseTemplate : RegressionTool.Components.Helpers.NotifyPropertyChangedHelper
    {
        private string _RTR;
        public string RTR
        {
            get { return _RTR; }
            set
            {
                _RTR = value;
                NotifyPropertyChanged("RTR");
            }
        }
        private string _Response;
        public string Response
        {
            get { return _Response; }
            set
            {
                _Response = value;
                NotifyPropertyChanged("Response");
            }
        }
        /// <summary>
        /// Runs the parameterless constructor first, then sets RTR through the property so the
        /// usual notification is raised.
        /// </summary>
        public SampleResponseTemplate(String RTR) : this()
        {
            this.RTR = RTR;
        }
        public SampleResponseTemplate()
        {
        }
    }
}
