/*
 * Lets a user view and edit the per-feed instance parameters of one orch instance, and writes each
 * confirmed change straight to the orch_request_params table. The window is built from a
 * MaintenanceViewItem. Its WInstances pairs fill an observable list bound to the grid, with the
 * _INSTANCE suffix stripped for display, and a fixed list of feed names supplies the name box's
 * suggestions. Selecting a row copies it into the name and value boxes. Add and Update validate,
 * ask for confirmation, change the in-memory list and then send an SQL Server and Oracle statement
 * pair through FileManager with _INSTANCE re-appended to the name. Remove changes the list only
 * after its delete succeeds. Two converters in the same file map booleans to Visibility for XAML
 * bindings.
 */
namespace MonitoringControls.Components.MaintenanceViewer
{
    using System;
    using System.Windows;
    using TaskDialogInterop;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using SolmeNex.DataExchange;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Globalization;

    /// <summary>
    /// Interaction logic for MaintenanceInstanceUpdate.xaml
    /// </summary>
    public partial class MaintenanceInstanceUpdate : Window
    {
        /// <summary>
        /// Suggestion entries for the parameter-name box; the constructor loads each one as an
        /// AutoCompleteEntry with no extra keywords. The names are stored without the _INSTANCE
        /// suffix, which the add, update and remove handlers append themselves.
        /// </summary>
        private List<string> FeedTypes = new List<string>() { 
            "WRHSPOSITION", 
            "WRHSTRADE", 
            "WRHSOPENLOT", 
            "WRHSCLOSELOT", 
            "WRHSCASHACTIVITY", 
            "WRHSNAV", 
            "WRHSPERFORMANCE", 
            "WRHSPENDINGTRADES", 
            "WRHSNAVMULTI", 
            "WRHSGLDETAILPOSTING", 
            "WRHSCSTDACTIVITY", 
            "WRHSCSTDBALANCE", 
            "WRHSBROKTRDQUOTE", 
            "WRHSCASHFLOWPROJ", 
            "WRHSSPDDELTALOG", 
            "REFTRADEQUOTES", 
            "CLIENT", 
            "CLIENTCOMM", 
            "ENTITYACCPERIODS", 
            "ENTITYACCBASIS", 
            "ENTITYMANAGERREL", 
            "ENTITYBANKREL", 
            "ENTITYCOMPOSITELIST", 
            "ENTITYCOMPOSITE", 
            "ENTITYMANAGER", 
            "ENTITYXREF", 
            "ENTITYLISTLIST", 
            "ENTITYLIST", 
            "ENTITY", 
            "REFGIPSDISCLOSURE", 
            "REFGIPSCOMPOSITE", 
            "SMF", 
            "GLACTIVITY", 
            "ACCOUNTINGTRADE", 
            "FINANCIALEVENT", 
            "TRADEDCA", 
            "GENCORPACTIONS", 
            "VOLCAELECTION", 
            "CODE", 
            "CODETRAN", 
            "CODEVAL", 
            "RPTTIMESTAMPS", 
            "EXCEPTIONDEF", 
            "REFCALENDAR", 
            "CALBUSINESSDATES", 
            "REFCALENDARHOLIDAY", 
            "SETTLEDCA", 
            "SUBSCRIBEREEDEM", 
            "DAILYYIELDMILLRATE", 
            "CASHJOURNAL", 
            "UNSETTLEDTRANSACTIONS", 
            "ENTITYENTITLEMENTLIST", 
            "FORWARDPOINTS", 
            "REALIZEDGAINLOSS", 
            "CONSEARNEDINCOME", 
            "FACTOR", 
            "DICTIONARY", 
            "ACCRUEDINCOME", 
            "YIELDCURVE", 
            "INTRADAYNAV", 
            "NAVFORNASDAQ", 
            "GENISSUER", 
            "ISSUERREL", 
            "ISSUERROLE", 
            "ISSUERORG", 
            "ISSUERRATING", 
            "GENISSUEANALYTIC", 
            "ISSUEEXCHANGEPRICE", 
            "ISSUEPRICE", 
            "ISSUEFXRATE", 
            "ISSUEFXPCRATE", 
            "ISSUEVARRATE", 
            "RATINGS", 
            "REFTIMESERIES", 
            "CASHPROJECTIONS", 
            "DEMANDLIST", 
            "XREF", 
            "SCHEDULE", 
            "SECURITYOVERRIDES", 
            "RULECONTRACTCASH", 
            "RULECCSETTLEMENT", 
            "RULEEARNTHRU", 
            "RULEBASISPROC", 
            "RULEBUWITHHOLDING", 
            "RULEMONTHENDDATE", 
            "RULEAMORTSCHDL", 
            "RULEACCOUNTING", 
            "RULEPRIMCOSTBASIS" 
        };
        /// <summary>
        /// The orch instance id taken from the MaintenanceViewItem. It is concatenated unquoted
        /// into every SQL statement this window builds, so it must hold the id text as the database
        /// compares it.
        /// </summary>
        private string Instance                        = "";
        /// <summary>
        /// Backing store for the grid. Add and remove calls show up in the grid automatically, but
        /// edits to an existing row's Value need an explicit Items.Refresh.
        /// </summary>
        private ObservableCollection<Items> list       = new ObservableCollection<Items>();


        /// <summary>
        /// One grid row: the parameter name without its _INSTANCE suffix, and its value. The plain
        /// auto-properties raise no change notifications, which is why UpdateBtn_Click refreshes
        /// the grid after setting Value.
        /// </summary>
        public class Items
        {
            public string Name  { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Only loads the XAML. Instance stays empty and the grid has no items source when this
        /// constructor is used.
        /// </summary>
        private MaintenanceInstanceUpdate()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Copies each WInstances pair into a grid row, removing "_INSTANCE" from the key. For
        /// example, SMF_INSTANCE = 42 becomes the row SMF / 42. It then reloads the name box's
        /// suggestion list from FeedTypes, clearing any earlier entries first.
        /// </summary>
        public MaintenanceInstanceUpdate(MaintenanceViewItem item)
        {
            this.InitializeComponent();
            this.Instance = item.instance;
	        foreach (KeyValuePair<string, string> p in item.WInstances)
	        {
                list.Add(new Items() { Name =p.Key.Replace("_INSTANCE",""), Value = p.Value });
	        }
            dataGrid.ItemsSource    = list;
            PropNameTextBox.Threshold = 1;
            PropNameTextBox.ClearItems();
            foreach (var type in FeedTypes)
            {
                PropNameTextBox.AddItem(new SolmeNex.Controls.AutoCompleteEntry(type, new string[0]));
            }
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closes the window. Each add, update or delete has already been sent to the database when
        /// it was confirmed, so closing writes nothing further.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Apply();
        }
        private void Apply()
        {
             this.Close();
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal. For example, a'b
        /// becomes a''b. Null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        private void UpdateInstance(string instance, string paramName, string paramvalue)
        {
            paramName = EscapeSql(paramName);
            paramvalue = EscapeSql(paramvalue);
            string where = @"DECLARE @l_instance integer;
                                                update pace_master.dbo.orch_request_params set parameter_value = '" + paramvalue + @"', update_date=getdate()
                                                where orch_instance = " + instance + " and parameter_name = '" + paramName + @"';
                                                IF @@ROWCOUNT=0 BEGIN
                                                exec pace_master.dbo.orch_get_next_id 'ORCH_REQUEST_PARAMS' ,@l_instance output;
                                                insert into pace_master.dbo.orch_request_params (instance, orch_instance, parameter_name, parameter_value, update_date, update_source)
                                                values (@l_instance," + instance + ",'" + paramName + "','" + paramvalue + @"',getdate(),'MCADMIN'); 
                                                end;";
            string whereOracle = @"begin update pace_masterdbo.orch_request_params set parameter_value = " + paramvalue + @", update_date=sysdate
                                                where orch_instance = " + instance + " and parameter_name = '" + paramName + @"';
                                                if sql%notfound then 
                                                insert into pace_masterdbo.orch_request_params (instance, orch_instance, parameter_name, parameter_value, update_date, update_source)
                                                values (PACE_MASTERDBO.ORCH_REQUEST_PARAMS_SEQ.nextval," + instance + ",'" + paramName + "'," + paramvalue + @",sysdate,'MCADMIN');
                                                end if; 
                                                end;";
            var _manager = new FileManager();
            string errorMessage = "";
            // SendDBRequest reports failure through errorMessage rather than its return value, so
            // the check below decides whether an error dialog is shown.
            string xml = _manager.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(whereOracle, where, "EAGLEDBML"),
                ref errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    MainIcon = VistaTaskDialogIcon.Error,
                    Title = "Error",
                    Content = errorMessage,
                    Owner = this,
                    CustomButtons = new[] { "&OK" },
                    AllowDialogCancellation = false,
                });
            }

        }
        /// <summary>
        /// Deletes the parameter rows of this window's Instance whose name and value both match,
        /// using an SQL Server and Oracle statement pair as in UpdateInstance. Returns false after
        /// showing the error dialog, owned by the active window, so the caller can keep the grid
        /// row. Returns true otherwise, even when no row matched.
        /// </summary>
        private bool Delete(string paramName, string paramValue)
        {
            var _manager = new FileManager();
            paramName = EscapeSql(paramName);
            paramValue = EscapeSql(paramValue);
            string where = @"DELETE PACE_MASTER.DBO.ORCH_REQUEST_PARAMS
                                                    WHERE 
                                                    ORCH_INSTANCE = " + Instance + @"
                                                    and  PARAMETER_NAME = '" + paramName + @"'
                                                    and  PARAMETER_VALUE = '" + paramValue + @"'";
            string whereOracle = @"DELETE PACE_MASTERDBO.ORCH_REQUEST_PARAMS 
                                                    WHERE 
                                                    ORCH_INSTANCE = " + Instance + @"
                                                    and  PARAMETER_NAME = '" + paramName + @"'
                                                    and  PARAMETER_VALUE = '" + paramValue + @"'";
            string errorMessage = "";
            string xml = _manager.SendDBRequest(SolmeNex.DataExchange.WSWelriLor.GenerateSqlRequestText(whereOracle, where, "EAGLEDBML"),
                ref errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    MainIcon = VistaTaskDialogIcon.Error,
                    Title = "Error",
                    Content = errorMessage,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    CustomButtons = new[] { "&OK" },
                    AllowDialogCancellation = false,
                });
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Mirrors the selected row into the edit boxes and enables Remove. A cleared selection
        /// empties both boxes and disables Remove.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = dataGrid.SelectedItem as Items;
            if (item != null)
            {
                RemoveBtn.IsEnabled = true;
                this.PropNameTextBox.Text = item.Name;
                this.PropValueTextBox.Text = item.Value;
            }
            else
            {
                RemoveBtn.IsEnabled = false;
                this.PropNameTextBox.Text = "";
                this.PropValueTextBox.Text = "";
            }
        }

        /// <summary>
        /// After validation and a Yes answer, adds a grid row under the name without its suffix and
        /// upserts name + "_INSTANCE". Typing SMF or SMF_INSTANCE both give the row SMF and the
        /// parameter SMF_INSTANCE. The row is added before the database call.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInstace()) return;
            var dlgRes = TaskDialog.Show(new TaskDialogOptions
            {
                MainIcon = VistaTaskDialogIcon.Information,
                Title = "Add New Instance...",
                Content = "Add new " + this.PropNameTextBox.Text + " instance declaration with value " + this.PropValueTextBox.Text + "?",
                Owner = this,
                CommonButtons = TaskDialogCommonButtons.YesNo,
                AllowDialogCancellation = false,
            });
            if (dlgRes.Result == TaskDialogSimpleResult.Yes)
            {
                string name = this.PropNameTextBox.Text;
                if(name.EndsWith("_INSTANCE"))
                {
                    // Replace removes every occurrence of _INSTANCE, not only the trailing one.
                    name = name.Replace("_INSTANCE", "");
                }
                list.Add(new Items() { Name = name, Value = this.PropValueTextBox.Text });
                UpdateInstance(Instance, name + "_INSTANCE", this.PropValueTextBox.Text);
            }

        }

        /// <summary>
        /// Like Add, but when a row with the stripped name exists, it changes that row's value in
        /// place instead of adding a second row. The database side is the same upsert in both
        /// cases.
        /// </summary>
        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInstace()) return;
            var dlgRes = TaskDialog.Show(new TaskDialogOptions
            {
                MainIcon = VistaTaskDialogIcon.Information,
                Title = "Update Instance...",
                Content = "Update " + this.PropNameTextBox.Text + " instance declaration with value " + this.PropValueTextBox.Text + "?",
                Owner = this,
                CommonButtons = TaskDialogCommonButtons.YesNo,
                AllowDialogCancellation = false,
            });
            if (dlgRes.Result == TaskDialogSimpleResult.Yes)
            {
                var paramName = this.PropNameTextBox.Text;
                if( paramName.EndsWith("_INSTANCE"))
                {
                    paramName = paramName.Replace("_INSTANCE", "");
                }
                var itm = list.Where(x=>x.Name.Equals(paramName)).FirstOrDefault();
	            if (itm != null)
	            {
                    itm.Value = this.PropValueTextBox.Text;
                    // Needed because Items does not notify the grid that Value changed.
                    dataGrid.Items.Refresh();
	            }
                else
	            {
                    list.Add(new Items() { Name = paramName, Value = this.PropValueTextBox.Text });
                }
                UpdateInstance(Instance, paramName + "_INSTANCE", this.PropValueTextBox.Text);
            }
        }

        /// <summary>
        /// Deletes the parameter behind the selected row, matching on its displayed value as well
        /// as its name. The row is removed from the list only when Delete reports success.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = dataGrid.SelectedItem as Items;
            if (item == null) return;
            var dlgRes = TaskDialog.Show(new TaskDialogOptions
            {
                MainIcon = VistaTaskDialogIcon.Information,
                Title = "Delete Instance...",
                Content = "Delete " + item.Name + " instance with declared value " + item.Value + "?",
                Owner = this,
                CommonButtons = TaskDialogCommonButtons.YesNo,
                AllowDialogCancellation = false,
            });
            if (dlgRes.Result == TaskDialogSimpleResult.Yes)
            {
                var paramName = item.Name;
                if (paramName.EndsWith("_INSTANCE"))
                {
                    paramName = paramName.Replace("_INSTANCE", "");
                }
                if (Delete(paramName + "_INSTANCE", item.Value))
                {
                    // Removes the first row with that name, which may not be the selected row if
                    // names repeat.
                    var itm = list.Where(x => x.Name.Equals(paramName)).FirstOrDefault();
                    if (itm != null)
                    {
                        list.Remove(itm);
                        dataGrid.Items.Refresh();
                    }
                }

            }
        }

        /// <summary>
        /// Accepts the value box only when every character is a digit. For example, 12a or -5 shows
        /// a warning and returns false. An empty string passes All, but CheckButtonsState keeps Add
        /// and Update disabled while the value is empty.
        /// </summary>
        private bool ValidateInstace()
        {
            string str = this.PropValueTextBox.Text;
            if (str.All(char.IsDigit) == false)
            {
                var dlgRes = TaskDialog.Show(new TaskDialogOptions
                {
                    MainIcon = VistaTaskDialogIcon.Warning,
                    Title = "Warning",
                    Content = "Instance value should be the valid number.",
                    Owner = this,
                    CustomButtons = new[] { "&OK" },
                    AllowDialogCancellation = false,
                });
                return false;
            }
         else   return true;
        }

        private void PropNameTextBox_TextBoxChanged()
        {
            CheckButtonsState();
        }

        private void PropValueTextBox_TextBoxChanged()
        {
            CheckButtonsState();
        }

        /// <summary>
        /// Both buttons stay off until name and value are filled. If the typed name exactly matches
        /// an existing row name, only Update is allowed, which avoids duplicate rows. The match
        /// uses the raw text, so typing SMF_INSTANCE when a row SMF exists leaves Add enabled.
        /// </summary>
        private void CheckButtonsState()
        {
            if (string.IsNullOrEmpty(this.PropNameTextBox.Text) || string.IsNullOrEmpty(this.PropValueTextBox.Text))
            {
                AddBtn.IsEnabled = false;
                UpdateBtn.IsEnabled = false;
            }
         else   if (list.Any( x=>x.Name.Equals(this.PropNameTextBox.Text)))
            {
                AddBtn.IsEnabled = false;
                UpdateBtn.IsEnabled = true;
            }
         else
         {
             AddBtn.IsEnabled = true;
             UpdateBtn.IsEnabled = true;
         }
        }
    }

    #region Converters

    /// <summary>
    /// One-way converter for XAML: true gives Visible, while false or null gives Collapsed. Any
    /// other non-null value throws at the bool cast.
    /// </summary>
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static BoolToVisibilityConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back always throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates one shared converter on first use and returns it for every markup usage after
        /// that.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new BoolToVisibilityConverter());
        }
    }

    /// <summary>
    /// Inverse of BoolToVisibilityConverter: true gives Collapsed, while false or null gives
    /// Visible. It is also one-way and shares a single cached instance.
    /// </summary>
    public class ReversBoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static ReversBoolToVisibilityConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Visible;
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ReversBoolToVisibilityConverter());
        }
    }
    #endregion //Converters

}
