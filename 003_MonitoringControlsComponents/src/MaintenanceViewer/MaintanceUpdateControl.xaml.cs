/*
 * Dialog window that edits one orchestration request parameter row for a numeric instance and
 * writes it back through FileManager.SendDBRequest. Each statement is built in two SQL dialects
 * and wrapped by WSWelriLor.GenerateSqlRequestText. The constructor that is chosen sets Mode and
 * shows one of two groups. The three-string constructor shows the value editor: mode 1 edits the
 * parameter named by the instance id, and mode 2 also shows a name box. The two-string constructor
 * shows date and time pickers for LAST_RUN_DATE, using mode 0 or 3. Apply runs from the apply
 * button: it reads Instance, Mode and the controls, sends the request, shows any returned error
 * text in a task dialog and then closes the window.
 */
using SolmeNex.DataExchange;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaskDialogInterop;

namespace MonitoringControls.Components.MaintenanceViewer
{
    /// <summary>
    /// Interaction logic for MaintanceUpdateControl.xaml
    /// </summary>
    public partial class MaintanceUpdateControl : Window
    {
        /// <summary>
        /// With this constructor Instance stays null, so Apply closes the window without sending
        /// anything.
        /// </summary>
        public MaintanceUpdateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raw instance key from the caller. Apply requires it to parse as a long, then puts the
        /// original string into every statement.
        /// </summary>
        private string Instance
        {
            get; set;
        }

        /// <summary>
        /// Selects the branch in Apply: 0 is a plain LAST_RUN_DATE update, 1 updates the parameter
        /// named by InstaceID, 2 updates or inserts the parameter typed in InstanceNameBox, and 3
        /// updates or inserts LAST_RUN_DATE. Any other value sends nothing.
        /// </summary>
        private int Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Parameter name used only by mode 1; Apply treats null as an empty name.
        /// </summary>
        private string InstaceID
        {
            get;
            set;
        }

        /// <summary>
        /// Value-editing constructor, reached with three strings. A call with two strings and an
        /// int resolves to the date constructor below, not this one.
        /// </summary>
        public MaintanceUpdateControl(string instance, string instance_id, string oldvalue, int mode = 1)
        {
            this.Instance = instance;
            this.InstaceID = instance_id;
            this.Mode = mode;

            InitializeComponent();
            // Only mode 2 shows the name box; mode 1 takes the parameter name from instance_id
            // instead.
            if (mode == 2)
            {
                this.InstanceParamNameBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.InstanceParamNameBox.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Prefilling the old value means Apply resends it unchanged if the user confirms
            // without editing.
            this.InstanceValueBox.Text = oldvalue;
            this.UpdateLastRunDateGroup.Visibility = System.Windows.Visibility.Collapsed;
            this.UpdateInstaceGroup.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Date constructor for LAST_RUN_DATE. The mode defaults to 0, a plain update; mode 3 adds
        /// an insert fallback.
        /// </summary>
        public MaintanceUpdateControl(string instance, string oldvalue, int mode = 0)
        {
            this.Instance = instance;
            this.Mode = mode;


            InitializeComponent();
            // A null or empty oldvalue leaves both pickers at their XAML defaults.
            if (!string.IsNullOrEmpty(oldvalue))
            {
                // A value with no space is treated as date only and padded with a midnight time,
                // so a 'yyyy-MM-dd' string becomes 'yyyy-MM-dd 00-00-00' and fits the single exact
                // format below.
                if (oldvalue.Split(' ').Count() < 2)
                {
                    oldvalue += " 00-00-00";
                }

                DateTime mydate = new DateTime();
                // The time part uses hyphens, which matches the string Apply writes back. If
                // parsing fails, TryParseExact leaves mydate at DateTime.MinValue, and that value
                // still goes into both pickers.
                DateTime.TryParseExact(oldvalue, "yyyy-MM-dd HH-mm-ss", System.Globalization.CultureInfo.CurrentCulture,
                                      System.Globalization.DateTimeStyles.None, out mydate);

                // Both controls receive the full DateTime; Apply later takes only the date part
                // from todate and only the time part from totime.
                this.todate.SelectedDate = mydate;
                this.totime.Value = mydate;
            }

            this.UpdateLastRunDateGroup.Visibility = System.Windows.Visibility.Visible;
            this.UpdateInstaceGroup.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Click handler for the apply button; all the work is in Apply.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void Apply()
        {
            long instanceNumber;
            // A missing or non-integer Instance skips every branch and only closes the window.
            // Past this check, the ORCH_INSTANCE comparison, which is written without quotes, gets
            // text that parsed as an integer.
            if (string.IsNullOrEmpty(Instance) ||
                !long.TryParse(Instance, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out instanceNumber))
            {
                this.Close();
            }
            else
            {
                // Mode 0 needs both a date and a time. If either is null, no branch below matches
                // (Mode is 0), and the window closes without sending anything.
                if (Mode == 0 && this.todate.SelectedDate != null && this.totime.Value != null)
                {

                    // Builds 'yyyy-MM-dd HH-mm-ss' from the picker's date (the format includes the
                    // trailing space) and the time control's time. This is the same layout the
                    // date constructor parses.
                    string datevalue = this.todate.SelectedDate.Value.ToString("yyyy-MM-dd ");
                    datevalue += this.totime.Value.Value.ToString("HH-mm-ss");

                    FileManager fileManager = new FileManager();
                    // The same UPDATE is built twice: workflow uses the PACE_MASTER.DBO prefix and
                    // plsql uses PACE_MASTERDBO, and GenerateSqlRequestText receives both. Mode 0
                    // only updates an existing LAST_RUN_DATE row; nothing is inserted when no row
                    // matches.
                    string workflow =
                                                @"UPDATE PACE_MASTER.DBO.ORCH_REQUEST_PARAMS
                                                SET PARAMETER_VALUE = '" + datevalue + @"'
                                                WHERE 
                                                PARAMETER_NAME = 'LAST_RUN_DATE'
                                                and  ORCH_INSTANCE = " + Instance;
                    string plsql =
                                                @"UPDATE PACE_MASTERDBO.ORCH_REQUEST_PARAMS 
                                                SET PARAMETER_VALUE = '" + datevalue + @"'
                                                WHERE 
                                                PARAMETER_NAME = 'LAST_RUN_DATE'
                                                and  ORCH_INSTANCE = " + Instance;
                    string errorText = "";                    
                    // errorText is passed by ref, and a non-empty value after the call is treated
                    // as failure. The returned response is not read.
                    string response = fileManager.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(plsql, workflow, "EAGLEDBML"), ref errorText);

                    if (!string.IsNullOrEmpty(errorText))
                    {
                        // The error dialog is owned by this window, and the window still closes
                        // after the call returns.
                        TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Error,
                            Title = "Error",
                            Content = errorText,
                            Owner = this,
                            CustomButtons = new string[] { "&OK" },
                            AllowDialogCancellation = false,

                        });
                    }
                }
                else if (Mode == 1)
                {
                    // Empty input returns before Close, so the window stays open for another try.
                    if (string.IsNullOrEmpty(InstanceValueBox.Text))
                        return;
                    string value = InstanceValueBox.Text;
                    long outValue;
                    // The text must parse as a long under the default integer style and current
                    // culture. The original text, not outValue, is what gets written.
                    bool result = long.TryParse(value, out outValue);
                    if (!result)
                    {
                        TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Error,
                            Title = "Error",
                            Content = "Please enter valid number",
                            CustomButtons = new string[] { "&OK" },
                            AllowDialogCancellation = false,
                            Owner = this

                        });
                        // Invalid input also returns without closing the window.
                        return;
                    }
                    // Single quotes in the name are doubled so the name stays a single quoted SQL
                    // literal.
                    string paramName = (InstaceID ?? "").Replace("'", "''");
                    FileManager fileManager = new FileManager();
                    // Same two-dialect UPDATE as mode 0, with the value quoted as text and the
                    // escaped name. Again, nothing is inserted when the row is missing.
                    string workflow = @"UPDATE PACE_MASTER.DBO.ORCH_REQUEST_PARAMS
                                                SET PARAMETER_VALUE = '" + value + @"'
                                                WHERE 
                                                PARAMETER_NAME = '" + paramName + @"'
                                                and  ORCH_INSTANCE = " + Instance;
                    string plsql = @"UPDATE PACE_MASTERDBO.ORCH_REQUEST_PARAMS 
                                                SET PARAMETER_VALUE = '" + value + @"'
                                                WHERE 
                                                PARAMETER_NAME = '" + paramName + @"'
                                                and  ORCH_INSTANCE = " + Instance;
                    string errorText = "";
                    string response = fileManager.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(plsql, workflow, "EAGLEDBML"), ref errorText);
                    string error = errorText;
                    if (!string.IsNullOrEmpty(error))
                    {
                        TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Error,
                            Title = "Error",
                            Content = errorText,
                            Owner = this,
                            CustomButtons = new string[] { "&OK" },
                            AllowDialogCancellation = false,

                        });
                    }
                }
                else if (Mode == 2)
                {
                    if (string.IsNullOrEmpty(InstanceValueBox.Text))
                        return;
                    string value = InstanceValueBox.Text;
                    long outValue;
                    bool result = long.TryParse(value, out outValue);
                    if (!result)
                    {
                        TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Error,
                            Title = "Error",
                            Content = "Please enter valid number",
                            CustomButtons = new string[] { "&OK" },
                            AllowDialogCancellation = false,
                            Owner = this
                        });
                        return;
                    }
                    // Mode 2 takes the name from InstanceNameBox rather than from InstaceID,
                    // escaped the same way.
                    string paramName = InstanceNameBox.Text.Replace("'", "''");
                    // T-SQL variant: updates the row, and when @@ROWCOUNT reports zero rows, gets
                    // a new key from orch_get_next_id and inserts the parameter with update_source
                    // MCADMIN. update_date is set by getdate() on both paths.
                    string workflow = @"DECLARE @l_instance integer;
                                            update pace_master.dbo.orch_request_params set parameter_value = '" + InstanceValueBox.Text + @"', update_date=getdate()
                                            where orch_instance = " + Instance + @" and parameter_name = '" + paramName + @"';
                                            IF @@ROWCOUNT=0 BEGIN
                                            exec pace_master.dbo.orch_get_next_id 'ORCH_REQUEST_PARAMS' ,@l_instance output;
                                            insert into pace_master.dbo.orch_request_params (instance, orch_instance, parameter_name, parameter_value, update_date, update_source)
                                            values (@l_instance," + Instance + @",'" + paramName + @"','" + InstanceValueBox.Text + @"',getdate(),'MCADMIN'); 
                                            end;";
                    // PL/SQL variant of the same update-or-insert. It tests sql%notfound and takes
                    // the key from ORCH_REQUEST_PARAMS_SEQ, and the value is written without
                    // quotes, as a numeric literal.
                    string plsql = @"begin update pace_masterdbo.orch_request_params set parameter_value = " + InstanceValueBox.Text + @", update_date=sysdate
                                            where orch_instance = " + Instance + @" and parameter_name = '" + paramName + @"';
                                            if sql%notfound then 
                                            insert into pace_masterdbo.orch_request_params (instance, orch_instance, parameter_name, parameter_value, update_date, update_source)
                                            values (PACE_MASTERDBO.ORCH_REQUEST_PARAMS_SEQ.nextval," + Instance + @",'" + paramName + @"'," + InstanceValueBox.Text + @",sysdate,'MCADMIN');
                                            end if; 
                                            end;";
                    FileManager fileManager = new FileManager();
                    string errorText = "";
                    string response = fileManager.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(plsql, workflow, "EAGLEDBML"), ref errorText);
                    string error = errorText;
                    if (!string.IsNullOrEmpty(error))
                    {
                        TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Error,
                            Title = "Error",
                            Content = errorText,
                            Owner = this,
                            CustomButtons = new string[] { "&OK" },
                            AllowDialogCancellation = false,

                        });
                    }
                }
                else
                {
                    // Mode 3 builds the date string the same way as mode 0 but uses
                    // update-or-insert. With a null date or time nothing is sent.
                    if (Mode == 3 && this.todate.SelectedDate != null && this.totime.Value != null)
                    {
                        string datevalue = this.todate.SelectedDate.Value.ToString("yyyy-MM-dd ");
                        datevalue += this.totime.Value.Value.ToString("HH-mm-ss");

                        if (string.IsNullOrEmpty(datevalue))
                        {
                            return;
                        }
                        // Same T-SQL update-or-insert as mode 2, with the fixed name LAST_RUN_DATE
                        // and the date string quoted.
                        string workflow = @"DECLARE @l_instance integer;
                                            update pace_master.dbo.orch_request_params set parameter_value = '" + datevalue + @"', update_date=getdate()
                                            where orch_instance = " + Instance + @" and parameter_name = 'LAST_RUN_DATE';
                                            IF @@ROWCOUNT=0 BEGIN
                                            exec pace_master.dbo.orch_get_next_id 'ORCH_REQUEST_PARAMS' ,@l_instance output;
                                            insert into pace_master.dbo.orch_request_params (instance, orch_instance, parameter_name, parameter_value, update_date, update_source)
                                            values (@l_instance," + Instance + @",'LAST_RUN_DATE','" + datevalue + @"',getdate(),'MCADMIN'); 
                                            end;";
                        // PL/SQL counterpart. Unlike in mode 2, the value is quoted here, since
                        // the date string contains a space and hyphens.
                        string plsql = @"begin update pace_masterdbo.orch_request_params set parameter_value = '" + datevalue + @"', update_date=sysdate
                                            where orch_instance = " + Instance + @" and parameter_name = 'LAST_RUN_DATE';
                                            if sql%notfound then 
                                            insert into pace_masterdbo.orch_request_params (instance, orch_instance, parameter_name, parameter_value, update_date, update_source)
                                            values (PACE_MASTERDBO.ORCH_REQUEST_PARAMS_SEQ.nextval," + Instance + @",'LAST_RUN_DATE','" + datevalue + @"',sysdate,'MCADMIN');
                                            end if; 
                                            end;";
                        FileManager fileManager = new FileManager();
                        string errorText = "";
                        string response = fileManager.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(plsql, workflow, "EAGLEDBML"), ref errorText);
                        string error = errorText;
                        if (!string.IsNullOrEmpty(error))
                        {
                            TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                            {
                                MainIcon = VistaTaskDialogIcon.Error,
                                Title = "Error",
                                Content = errorText,
                                Owner = this,
                                CustomButtons = new string[] { "&OK" },
                                AllowDialogCancellation = false,

                            });
                        }
                    }
                }
                // Every path that passed the input checks ends here, so the window closes after a
                // successful send, after an error dialog, and when the mode sent nothing.
                this.Close();
            }
        }
    }
}
