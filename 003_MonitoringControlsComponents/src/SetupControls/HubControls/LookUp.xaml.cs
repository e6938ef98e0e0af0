/*
 * Lets the user pick one value from a list of distinct ENTITY_ID values read from a database, and
 * exposes the pick through the Text dependency property. The button handler loads the list on
 * first use, or again when left Ctrl is held, then opens the combo box and focuses the filter text
 * box inside its template. Each key release in that box filters the cached list. Both paths show
 * at most 20 entries through DisplayItems, and a selection change copies the chosen item into
 * Text. The cached eItems list is shared by all handlers and is replaced only by
 * DownLoadDataSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SolmeNex.DataExchange;

namespace MonitoringControls.Components.SetupControls.HubControls
{
    /// <summary>
    /// Логика взаимодействия для LookUp.xaml
    /// </summary>
    public partial class LookUp : UserControl
    {
        #region Локальные свойства

        /// <summary>
        /// Cached entity values. The list stays empty until the first load, and an empty result
        /// makes the next click query again.
        /// </summary>
        List<string> eItems;
        #endregion


        #region Публичные свойства

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string until an item is selected.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LookUp), new UIPropertyMetadata(string.Empty));

        #endregion 


        #region Конструктор

        public LookUp()
        {
            InitializeComponent();

            eItems = new List<string>();
        }
        #endregion


        #region Функции
         
        /// <summary>
        /// Открывает список; при пустом списке или зажатом Ctrl перезагружает его
        /// </summary>
        private void lookUp_btn_Click(object sender, RoutedEventArgs e)
        {
            // Only the left Ctrl key forces a reload; right Ctrl does not.
            if ( eItems.Count==0||Keyboard.IsKeyDown(Key.LeftCtrl))
                DownLoadDataSource();
              
            
                

            LookUpComboBox.IsDropDownOpen = true;
            if (LookUpComboBox.Template != null)
            {
                // The filter box lives in the combo box template, so it can only be found by name
                // after a template is applied.
                var comboBox = LookUpComboBox.Template.FindName("DropDown_FilterTextBox",
                                                                 LookUpComboBox);
                if (comboBox is TextBox)
                {
                    ((TextBox)comboBox).Focus();
                    ((TextBox)comboBox).SelectionStart = ((TextBox)comboBox).Text.Length;

                }
            }
            // The list shows the first 20 cached items without applying any text already in the
            // filter box.
            LookUpComboBox.ItemsSource = DisplayItems(20, eItems);
        }

        private void LookUpComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetText();
        }

        private void SetText()
        {
            // A null selection leaves Text unchanged.
            if (LookUpComboBox.SelectedItem != null)
            {
                Text = LookUpComboBox.SelectedItem.ToString();
            }
        }


        /// <summary>
        ///  Происходит при вводе любого символа в текстбокс
        /// </summary>
        private void DropDown_FilterTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            var newNodes = new List<string>();
            // Matching is a case-insensitive substring test, so "ab" matches "xAB1"; an empty
            // filter matches every item.
            var res = eItems.Where(i => i.ToUpper().Contains(((TextBox)sender).Text.ToUpper()));
            foreach (var item in res)
            {
                newNodes.Add(item);
            }

            LookUpComboBox.ItemsSource = DisplayItems(20, newNodes);
        }
        
        /// <summary>
        /// Функция для создания исходного списка или его обновления
        /// </summary>
        private void DownLoadDataSource()
        {
             
            #region Проверяем список источников     
            SolmeNex.DataExchange.FileManager cFileM = new FileManager();            
            string sqlQuery = "select distinct ENTITY_ID from rulesdbo.entity_list";
            string anotherSqlQuery = "select distinct ENTITY_ID from rules.dbo.entity_list";
           // The two query variants and a connection name go to WSWelriLor.GenerateSqlRequestText,
           // and its result is the text actually sent.
           string query = WSWelriLor.GenerateSqlRequestText(sqlQuery, anotherSqlQuery, "EAGLEDBML");
            string fileContent=string.Empty;                      
            string source = cFileM.SendDBRequest(query,ref fileContent);
            List<string> resultList = new List<string>();
            // Rows are parsed only when the request returns a non-empty answer and leaves
            // fileContent empty; otherwise the list becomes empty.
            if (string.IsNullOrEmpty(fileContent) && !string.IsNullOrEmpty(source))
            {
                List<Dictionary<string, string>> parsed = WSWelriLor.ParseDBAnswerAsCursor(source);
                if (parsed.Count > 0)
                {
                    foreach (Dictionary<string, string> row in parsed)
                    {
                        // Every column value of every row is trimmed and added. A null value
                        // throws on Trim, and the empty catch skips it.
                        foreach (var keyValuePair in row)
                        {
                            try
                            {
                                string value = keyValuePair.Value;
                                resultList.Add(value.Trim());
                            }
                            catch { }
                        }

                    }
                }
            }
            #endregion
            // The old cache is replaced even when the new list is empty.
            eItems = resultList;
        }
        /// <summary>
        /// функция берет n-то кол-во первых элементов из результата поиска
        /// </summary>        
        private List<string> DisplayItems(int num, List<string> nodes)
        {
            var items = new List<string>();
            // Take returns fewer than num items when the source is shorter, and none when num is
            // 0.
            var items2 = nodes.Take(num);
            foreach (var item in items2)
                items.Add(item);

            return items;
        }

        /// <summary>
        /// при получении фокуса текстовым полем выпадающий список закрывается
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // This closes the drop-down when the text box wired to this handler gains focus.
            if (LookUpComboBox.IsDropDownOpen)
                LookUpComboBox.IsDropDownOpen = false;
        }
        #endregion
    }
}
