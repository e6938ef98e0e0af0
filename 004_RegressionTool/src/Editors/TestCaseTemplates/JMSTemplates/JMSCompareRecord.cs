/*
 * Holds one JMS comparison rule: a compare kind plus either an expected status or a baseline file
 * with a matching definition, and raises a change notification each time a property is set. ToJSON
 * writes only the keys that belong to the current CompareType, and ReadFromJSON reads the same
 * keys back, so a key or enum member added to one must be added to the other. IsValid checks the
 * one field the current kind requires. The JObject constructor chains to the default one first, so
 * BaselineFile is already non-null before ReadFromJSON may replace it.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Linq;

namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public class JMSCompareRecord : NotifyPropertyChangedHelper
    {
        #region Properties -> Public

        public JMSCompareType CompareType
        {
            get
            {
                return _CompareType;
            }
            set
            {
                _CompareType = value;
                // The value is assigned before notifying, so listeners such as
                // JMSCompareRecord_VM, which forwards the same name, read the new value.
                NotifyPropertyChanged(nameof(CompareType));
            }
        }
        public string ExpectedStatus
        {
            get
            {
                return _ExpectedStatus;
            }
            set
            {
                _ExpectedStatus = value;
                NotifyPropertyChanged(nameof(ExpectedStatus));
            }
        }
        public DataFile BaselineFile
        {
            get
            {
                return _BaselineFile;
            }
            set
            {
                _BaselineFile = value;
                NotifyPropertyChanged(nameof(BaselineFile));
            }
        }

        public string MatchingDefinition
        {
            get
            {
                return _MatchingDefinition;
            }
            set
            {
                _MatchingDefinition = value;
                NotifyPropertyChanged(nameof(MatchingDefinition));
            }
        }

        #endregion

        #region Fields -> Backing

        private string _ExpectedStatus = string.Empty;
        private DataFile _BaselineFile;
        private string _MatchingDefinition = string.Empty;

        /// <summary>
        /// With NONE as the default, a fresh record serializes to nothing but the "type" key.
        /// </summary>
        private JMSCompareType _CompareType = JMSCompareType.NONE;

        #endregion

        #region Constructors

        public JMSCompareRecord()
        {
            // Set here so that IsValid and ToJSON can read BaselineFile.Name and BaselineFile.Type
            // on a new record without a null check.
            this.BaselineFile = new DataFile();
        }
        public JMSCompareRecord(JObject obj) : this()
        {
            #region Reads Configuration from JSON

            this.ReadFromJSON(obj);

            #endregion
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the message for the first missing field, or an empty string when the record is
        /// complete; NONE always passes. Example: STATUS with an empty ExpectedStatus returns the
        /// Expected Status message, while BASELINE checks only the file name and never
        /// MatchingDefinition.
        /// </summary>
        public string IsValid()
        {
            if (CompareType == JMSCompareType.STATUS && string.IsNullOrEmpty(ExpectedStatus))
            {
                return "'Expected Status' field is not specified.";
            }
            else if (CompareType == JMSCompareType.BASELINE && string.IsNullOrEmpty(BaselineFile.Name))
            {
                return "'Baseline File Name' field is not specified.";
            }

            return string.Empty;
        }

        #endregion

        #region Serializing

        public JObject ToJSON()
        {
            JObject obj = new JObject();

            #region Save Compare type

            // The enum name, for example "BASELINE", is the text that ReadFromJSON later parses
            // with Enum.TryParse.
            obj.Add("type", CompareType.ToString());

            #endregion

            switch (CompareType)
            {
                case JMSCompareType.NONE: break;
                case JMSCompareType.STATUS:
                    {

                        #region Save Expected Status

                        obj.Add("expectedStatus", ExpectedStatus);

                        #endregion

                        break;
                    }
                case JMSCompareType.BASELINE:
                    {
                        #region Save baseline data

                        // The file type is stored by name so that ReadFromJSON can choose between
                        // the FileInfo and the string DataFile constructors.
                        obj.Add("baselineFileType", BaselineFile.Type.ToString());
                        obj.Add("baselineFileName", BaselineFile.Name);
                        obj.Add("matchingDefinition", MatchingDefinition);
                        #endregion
                        break;
                    }
                // Any value outside the three handled kinds throws here and in ReadFromJSON.
                default: throw new NotSupportedException();
            }

            return obj;
        }
        public void ReadFromJSON(JObject obj)
        {
            if (obj is null)
                throw new NullReferenceException($"{nameof(JMSCompareRecord)} can't read null");

            #region Reads Record Type

            JMSCompareType recordType = JMSCompareType.NONE;

            // A missing "type" key gives a null token, so ToString throws before TryParse runs;
            // text that names no enum member raises the generic exception instead.
            if (!Enum.TryParse(obj["type"].ToString(), out recordType))
                throw new Exception("Failed to read JMSCompareType from json");

            CompareType = recordType;

            #endregion

            switch (CompareType)
            {
                case JMSCompareType.NONE: break;
                case JMSCompareType.STATUS:
                    {
                        #region Reads Expected Status

                        // If the key is absent the cast yields null, which IsValid then reports as
                        // not specified.
                        this.ExpectedStatus = (string)obj["expectedStatus"];

                        #endregion
                        break;
                    }
                case JMSCompareType.BASELINE:
                    {
                        #region Read file Path

                        FileType fileType = FileType.Static;
                        string typeString = (string)obj["baselineFileType"];
                        Enum.TryParse<FileType>(typeString, out fileType);
                        string filePath = (string)obj["baselineFileName"];
                        // A Static baseline is rebuilt from a FileInfo on the stored path; every
                        // other type passes the stored name directly to the string constructor.
                        BaselineFile = (fileType == FileType.Static) ? new DataFile(new System.IO.FileInfo(filePath)) :
                            new DataFile(filePath);
                        // As with expectedStatus, an absent key leaves MatchingDefinition null.
                        MatchingDefinition = (string)obj["matchingDefinition"];

                        #endregion

                        break;
                    }
                default: throw new NotSupportedException();
            }
        }

        #endregion
    }
}
