/*
 * Plain data record for one line of a map file: workflow names, event id, instance, file mask and
 * two flags, each kept in a private field behind a simple get/set property.
 */
using SolmeNex.Core;
using System.Windows;
using System.Xml.Serialization;
using static TaskDialogInterop.TaskDialog;

namespace SolmeNex.DataExchange
{
    public class MapDefinition
    {
        /// <summary>
        /// Every string starts as "" and both flags as false, so a definition parsed from a line
        /// that lacks some items keeps these defaults.
        /// </summary>
        private string _workflowName = "";
        private string _processWorkflowName = "";
        private string _eventId = "";
        private string _instance = "";
        /// <summary>
        /// Holds the mask that ArtifactManager.ValidateMask compares; when it contains '*', the
        /// text between the first and last star is the part compared.
        /// </summary>
        private string _filename = "";
        private string _sourceilename = "";
        /// <summary>
        /// Set from the "autocreateinstance" item; warnings about trigger entries name the map file
        /// in Object.
        /// </summary>
        private bool _trigger = false;
        /// <summary>
        /// Set from the "exactfilename" item.
        /// </summary>
        private bool _notAMask = false;

        public string WorkflowName
        {
            set { this._workflowName = value; }
            get { return this._workflowName; }
        }

        public string ProcessWorkflowName
        {
            set { this._processWorkflowName = value; }
            get { return this._processWorkflowName; }
        }

        public string EventId
        {
            set { this._eventId = value; }
            get { return this._eventId; }
        }

        public string Instance
        {
            set { this._instance = value; }
            get { return this._instance; }
        }

        public string FileName
        {
            set { this._filename = value; }
            get { return this._filename; }
        }

        public string SourceFileName
        {
            set { this._sourceilename = value; }
            get { return this._sourceilename; }
        }

        public bool Trigger
        {
            set { this._trigger = value; }
            get { return this._trigger; }
        }

        public bool NotAMask
        {
            set { this._notAMask = value; }
            get { return this._notAMask; }
        }

        public MapDefinition() { }

        /// <summary>
        /// Returns an empty string for every instance; no field is written out.
        /// </summary>
        public string Export()
        {
            return "";
        }

    }
}
