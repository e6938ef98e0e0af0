/*
 * Backs a WPF form that collects a remote database connection's name, connection string (reported
 * as TNS), user and password, checks them with the server, and appends the connection to a shared
 * encrypted configuration file. Both buttons first run ValidateFields on the bound
 * CurrentConnection. Test then asks the server to validate the connection. Apply additionally
 * inserts it into the file, raises ConnectionAddedEvent and closes the host window. Server
 * validation rewrites the model's text fields with XML-escaped values. The escapedFields cache
 * keeps repeated clicks from escaping the same text twice.
 */
using SolmeNex.Core;
using static SolmeNex.DataExchange.FileManager;
using Eagle.Core.Communication;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Model.Responses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Web;
using System.Web.Services;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;

namespace RegressionTool.Components.Forms {
    /// <summary>
    /// Interaction logic for AddNewRemoteDBConnection.xaml
    /// </summary>
    public partial class AddNewRemoteDBConnection : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Backing field for CurrentConnection. It is the single model the form binds to, and every
        /// step sends, checks or saves it.
        /// </summary>
        DBConnectionsModel.DbConnection currentConnection;
        /// <summary>
        /// Maps a field name to the escaped text last written back into the model for that field.
        /// EscapeField uses it to recognise values it has already escaped.
        /// </summary>
        readonly Dictionary<string, string> escapedFields = new Dictionary<string, string>();
        /// <summary>
        /// Subscribers receive the connection name as stored, which is the escaped form, so
        /// "A&amp;B" arrives as "A&amp;amp;B".
        /// </summary>
        public delegate void AddNewRemoteDBConnectionHandler(string NewRemoteDBConnectionName);
        public event AddNewRemoteDBConnectionHandler ConnectionAddedEvent;

        /// <summary>
        /// Raises PropertyChanged on every assignment so the form's bindings pick up a replaced
        /// model.
        /// </summary>
        public DBConnectionsModel.DbConnection CurrentConnection {
            get { return currentConnection; }
            set {
                currentConnection = value;
                NotifyPropertyChanged("CurrentConnection");
            }
        }

        /// <summary>
        /// InitializeComponent must run before the model is assigned so the bound controls exist
        /// when PropertyChanged fires.
        /// </summary>
        public AddNewRemoteDBConnection(DBConnectionsModel.DbConnection connectionModel) {
            InitializeComponent();
            CurrentConnection = connectionModel;
        }

        /// <summary>
        /// Returns the value unchanged when it equals the escaped text cached for this field. So
        /// after "A&amp;B" became "A&amp;amp;B", a second click keeps "A&amp;amp;B" instead of
        /// producing "A&amp;amp;amp;B". Any other value is escaped and cached.
        /// </summary>
        string EscapeField(string field, string value) {
            string escaped;
            if (escapedFields.TryGetValue(field, out escaped) && escaped == value)
                return value;
            escaped = SecurityElement.Escape(value);
            escapedFields[field] = escaped;
            return escaped;
        }

        /// <summary>
        /// Reports every empty required field in one dialog rather than stopping at the first, and
        /// returns false if any was empty.
        /// </summary>
        bool ValidateFields() {
            bool valid = true;
            string message = string.Empty;
            // The password is copied from the control into the model on each call. The checks
            // below read the model, so this must come first. It also means the model holds the raw
            // password again, and EscapeField re-escapes it.
            CurrentConnection.DbPassword = TextBox_Password.Password;
            //name validation
            if (string.IsNullOrEmpty(CurrentConnection.Name)) {
                message = message + "Name field can't be empty;\n";
                valid = false;
            }

            //url validation
            if (string.IsNullOrEmpty(CurrentConnection.DbConnectionString)) {
                message = message + "TNS field can't be empty;\n";
                valid = false;
            }

            //user validation
            if (string.IsNullOrEmpty(CurrentConnection.DbUser)) {
                message = message + "User field can't be empty;\n";
                valid = false;
            }

            //pass validation
            if (string.IsNullOrEmpty(CurrentConnection.DbPassword)) {
                message = message + "Password field can't be empty;\n";
                valid = false;
            }

            // The dialog is shown only on failure, with one line per missing field.
            if(!valid)
                DialogService.ReportException("Validation failed", message);

            return valid;
        }

        /// <summary>
        /// The server result decides validity. reportMessages only controls whether a green
        /// (success) message is shown: Test passes true, Apply passes false.
        /// </summary>
        bool ValidateDBConnection(bool reportMessages = false) {
            bool valid = true;
            // The request target is fixed. Only the posted body changes between calls.
            RequestParams requestParams = new RequestParamsTPERequest("tperequest.dll?ProcessRequest&1960&100&name=UI_SET_DB_CONNECTIONS&PluginID=plugin_ui&UiCommand=validate_db_connection&action=validate");
            InternetRequest result = null;

            // Escaping rewrites the bound properties in place, so the duplicate check, the saved
            // file and the name passed to ConnectionAddedEvent all use the escaped text, for
            // example "A&B" becomes "A&amp;B".
            CurrentConnection.Name = EscapeField("Name", CurrentConnection.Name);
            CurrentConnection.DbServer = EscapeField("DbServer", CurrentConnection.DbServer);
            CurrentConnection.DbPassword = EscapeField("DbPassword", CurrentConnection.DbPassword);
            CurrentConnection.DbConnectionString = EscapeField("DbConnectionString", CurrentConnection.DbConnectionString);
            CurrentConnection.DbUser = EscapeField("DbUser", CurrentConnection.DbUser);
            // Records the current user as the update source before the model is serialized, so it
            // is sent and later saved with the connection.
            CurrentConnection.UpdateSource = ZenraRel.GetUser();

            // Posts the connection wrapped in a one-element DbConnections list, serialized as XML.
            requestParams.SetPostDataString(Utils.GetRawXMLSerilizationString(
               new DBConnectionsModel.DbConnections {
                   DbConnection = new List<DBConnectionsModel.DbConnection> {
                                CurrentConnection
                            }
               }));

            // Instantiated here so its runtime type can build the serializer below.
            DBConnectionsMessageModel.View DbConnectionsModelv = new DBConnectionsMessageModel.View();
            // Runs the request in the background behind a progress dialog. result stays null if
            // the action does not assign it, which the null check below treats as failure.
            Utils.ExecuteActionInBackground(new Action(() => {
                result = InternetRequestExecutor.Execute(requestParams);
            }), "Validating connection...", "Add New Remote DB Connection", "Cancel", null, false);

            // Only a non-null result without a transport error is parsed. Otherwise the else
            // branch reports ErrorText when there is a result and returns false.
            if (result != null && result.Error == InternetRequestError.None) {
                XmlDocument xmlResponseTree = new XmlDocument();
                try {
                    xmlResponseTree.LoadXml(result.ResponseText);
                }
                catch (Exception ex) {
                    DialogService.ReportException("Failed to read response from server", ex.Message + ((ex.InnerException == null || string.IsNullOrEmpty(ex.InnerException.Message)) ? string.Empty : "\n" + ex.InnerException.Message));
                    valid = false;
                    return valid;
                }

                XmlElement xmlResponseNode = xmlResponseTree.DocumentElement;
                // A response whose root name contains "StarObject" is first read as a StarObject.
                // A red first message there stops validation.
                if (xmlResponseNode.Name.Contains("StarObject")) {
                    DBConnectionsMessageModel.StarObject xmlMessages = new DBConnectionsMessageModel.StarObject();
                    XmlSerializer xmlMessagesSerializer = new XmlSerializer(xmlMessages.GetType());
                    using (StringReader stringReader = new StringReader(result.ResponseText)) {
                        xmlMessages = (DBConnectionsMessageModel.StarObject)xmlMessagesSerializer.Deserialize(stringReader);
                    }
                    if (xmlMessages.Messages != null && xmlMessages.Messages.Message.Count > 0 && xmlMessages.Messages.Message[0].Category == DBConnectionsMessageModel.Categories.Red.ToString()) {
                        DialogService.ReportException(xmlMessages.Messages.Message[0].Msg);
                        valid = false;
                        return valid;
                    }
                }

                // The response is also read as a View. Its first message's category decides the
                // outcome.
                XmlSerializer umessagesSerializer = new XmlSerializer(DbConnectionsModelv.GetType());
                using (StringReader stringReader = new StringReader(result.ResponseText)) {
                    DbConnectionsModelv = (DBConnectionsMessageModel.View)umessagesSerializer.Deserialize(stringReader);
                }
                if (DbConnectionsModelv.Messages != null && DbConnectionsModelv.Messages.Message.Count > 0) {
                    // Green counts as valid and is announced only when reportMessages is true.
                    // Yellow and red show a warning or error and fail. Any other category leaves
                    // the result valid without a dialog.
                    if(DbConnectionsModelv.Messages.Message.First().Category == DBConnectionsMessageModel.Categories.Green.ToString() && reportMessages) {
                        DialogService.ReportSuccess(DbConnectionsModelv.Messages.Message.First().Msg);
                    } else if (DbConnectionsModelv.Messages.Message.First().Category == DBConnectionsMessageModel.Categories.Yellow.ToString()) {
                        DialogService.ReportWarning(DbConnectionsModelv.Messages.Message.First().Msg);
                        valid = false;
                    } else if (DbConnectionsModelv.Messages.Message.First().Category == DBConnectionsMessageModel.Categories.Red.ToString()) {
                        DialogService.ReportException(DbConnectionsModelv.Messages.Message.First().Msg);
                        valid = false;
                    }
                } else {
                    // A response without messages counts as a failure.
                    DialogService.ReportException("Empty response is got from server");
                    valid = false;
                }
            } else {
                if (result != null) {
                    DialogService.ReportWarning(result.ErrorText);
                }
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Reads the existing connections file, rejects a duplicate name, then writes the whole
        /// list back with the new connection appended. Returns true only when the save succeeds.
        /// </summary>
        bool InsertDBConnection() {
            bool IsInsertConnectionSuccess = true;
            string resultDBConnections = string.Empty;
            DBConnectionsModel.View DbConnectionsModelv = new DBConnectionsModel.View();

            // Lists the folder first so a missing file is not an error. In that case
            // resultDBConnections stays empty and a new file is created below.
            Utils.ExecuteActionInBackground(new Action(() => {
                // get old connections
                string[] files = Utils.GetFolderListingByDirManager("dynamic/msgcenter/auto_tester/")["files"];

                if (files.Contains("db_connections.cfg")) {
                    try {
                        resultDBConnections = Utils.ReadFileFromRegion("dynamic/msgcenter/auto_tester/db_connections.cfg");
                    } catch (Exception) {
                        // A read failure makes the method return false without showing a dialog,
                        // because every later step checks this flag.
                        IsInsertConnectionSuccess = false;
                    }
                }
            }), "Loading existing connections...", "Existing Connections", "Cancel", null, false);

            if (!string.IsNullOrEmpty(resultDBConnections) & IsInsertConnectionSuccess) {

                // The stored file is encrypted. The false argument decrypts it back to XML.
                resultDBConnections = Utils.Base64EncryptDecryptDataWithEagleKey(resultDBConnections, false);
                // deserializate responce
                XmlSerializer umessagesSerializer = new XmlSerializer(DbConnectionsModelv.GetType());
                using (StringReader stringReader = new StringReader(resultDBConnections)) {
                    try {
                        DbConnectionsModelv = (DBConnectionsModel.View)umessagesSerializer.Deserialize(stringReader);
                    }
                    catch (Exception ex) {
                        // On unreadable content the model stays empty, so a successful save writes
                        // a file holding only the new connection.
                        DialogService.ReportWarning("Cannot read file with connections from server", ex.Message + ((ex.InnerException == null || string.IsNullOrEmpty(ex.InnerException.Message)) ? string.Empty : "\n" + ex.InnerException.Message) + "\nAdding connections is still available. New file will be created if you add connection.");
                    }
                }
                if (DbConnectionsModelv.DbConnections != null && DbConnectionsModelv.DbConnections.DbConnection != null) {
                    // find the same name
                    if (DbConnectionsModelv.DbConnections.DbConnection.FirstOrDefault(o => o.Name == CurrentConnection.Name) != null) {
                        DialogService.ReportWarning($"Connection with name \"{CurrentConnection.Name}\" already exist!");
                        IsInsertConnectionSuccess = false;
                    }
                }
            }

            if (IsInsertConnectionSuccess) {
                // The password is stored encrypted. From here on the model holds the encrypted
                // form.
                CurrentConnection.DbPassword = Utils.GetBase64EncryptedPassword(CurrentConnection.DbPassword);
                // add this connection in current model
                if (DbConnectionsModelv.DbConnections != null && DbConnectionsModelv.DbConnections.DbConnection != null) {
                    DbConnectionsModelv.DbConnections.DbConnection.Add(CurrentConnection);
                } else {
                    // Builds the list when there was no file or it could not be read.
                    DbConnectionsModelv.DbConnections = new DBConnectionsModel.DbConnections {
                        DbConnection = new List<DBConnectionsModel.DbConnection>() {
                            CurrentConnection
                        }
                    };
                }

                // save to the region
                bool saveSuccess = true;
                Exception exception = null;
                saveSuccess = Utils.SaveByList(new List<FileInfo> {
                    new FileInfo() {
                        // The whole list is serialized and then encrypted with the true argument,
                        // mirroring the decryption on read.
                        FileData = Utils.Base64EncryptDecryptDataWithEagleKey(Utils.GetRawXMLSerilizationString(DbConnectionsModelv), true),
                        FileFolder = "dynamic/msgcenter/auto_tester/",
                        FileName = "db_connections.cfg"
                    }
                }, out exception);

                if (!saveSuccess) {
                    DialogService.ReportException("Saving file error", exception.Message);
                    // Restores the plain password in the model after a failed save so it does not
                    // keep the encrypted value.
                    CurrentConnection.DbPassword = Utils.GetBase64DecryptedPassword(CurrentConnection.DbPassword);
                    IsInsertConnectionSuccess = false;
                }

            }
            return IsInsertConnectionSuccess;
        }

        /// <summary>
        /// Shows the server's green message on success. Nothing is saved.
        /// </summary>
        private void TestConnection_Click(object sender, RoutedEventArgs e) {
            if (ValidateFields()) {
                ValidateDBConnection(true);
            }
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded. The window closes only after the file
        /// is saved.
        /// </summary>
        private void ApplyConnection_Click(object sender, RoutedEventArgs e) {
            if(ValidateFields()) { 
                if(ValidateDBConnection(false)) {
                    if (InsertDBConnection()) {
                        // The name passed here is the escaped text written back by
                        // ValidateDBConnection.
                        ConnectionAddedEvent?.Invoke(CurrentConnection.Name);
                        Window.GetWindow(this).Close();
                    }
                }
            }
        }

        #region NotifyProperyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. It does nothing when there are no
        /// subscribers.
        /// </summary>
        void NotifyPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
