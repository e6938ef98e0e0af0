/*
 * A WPF user control that shows a combined SQL request text and a response through
 * change-notifying properties for binding, and relays two button clicks to subscriber events. The
 * dataset-definition button also closes the window hosting the control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms
{
  public partial class TestSQLRequest : UserControl, INotifyPropertyChanged
  {
    private string request;
    private string response;

    public string Request { 
      get => request;
      set 
      {
        request = value;
        NotifyPropertyChanged("Request");
      }
    }
    public string Response { 
      get => response;
      set
      {
        response = value;
        NotifyPropertyChanged("Response");
      }
    }

    public delegate void TestSQLRequestHandler ();
    // событие по нажатию на кнопку
    public event TestSQLRequestHandler SaveToFileEvent;
    public event TestSQLRequestHandler CreateDataSetDefenitionEvent;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// With no subscribers the null-conditional call does nothing.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public TestSQLRequest(string requestMSSQL, string requestOracle, string response)
    {
      InitializeComponent();

      // Each dialect gets a label only when its text is non-empty; for example, only Oracle text
      // gives "ORACLE request:\n" plus that text, and both empty gives an empty string.
      Request = (!String.IsNullOrEmpty(requestMSSQL) ? "MSSQL request:\n" + requestMSSQL + "\n" : String.Empty) +
          (!String.IsNullOrEmpty(requestOracle) ? "ORACLE request:\n" + requestOracle : String.Empty);
      Response = response;
    }

    private void SendToFile_Click(object sender, RoutedEventArgs e)
    {
      SaveToFileEvent?.Invoke();
    }

    private void CreateDatasetDefenition_Click(object sender, RoutedEventArgs e)
    {
      CreateDataSetDefenitionEvent?.Invoke();
      // Runs after the subscribers return, so their work finishes before the window closes.
      Window.GetWindow(this).Close();
    }
  }
}
