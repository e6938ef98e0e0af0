/*
 * A WPF user control sends one request to a service and shows the reply text, and the bindings
 * follow Request and Response through property-change notifications. The constructor records
 * whether the service is SOAP, the path, and for SOAP the action and message body, then sends at
 * once. For SOAP the handler POSTs through Utils.ExecuteActionInBackground with Basic credentials
 * from ZenraRel and hands the result back on the UI dispatcher. Any other service gets a GET
 * through WSWelriLor.WSSendRequestAsync, which reports back through GetResponse. The shown
 * response can be saved to a file.
 */
using SolmeNex;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace RegressionTool.Editors.PerformanceTestCase
{
	/// <summary>
	/// Interaction logic for TestRequestForm.xaml
	/// </summary>
	public partial class TestRequestForm : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged (string propertyName)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}

		string _Request;
		public string Request
		{
			get { return _Request; }
			set
			{
				_Request = value;
				NotifyPropertyChanged ("Request");
			}
		}

		string _Response;
		public string Response
		{
			get { return _Response; }
			set
			{
				_Response = value;
				NotifyPropertyChanged ("Response");
			}
		}

		private string _ServicePath = string.Empty;
		private string _SOAP_Action = string.Empty;
		private bool _IsSOAPServiceType = true;

		/// <summary>
		/// The fields are set before the send at the end of the constructor, because
		/// ResendRequest_Click reads them; a GET carries no body, so for non-SOAP services the
		/// request box shows the path.
		/// </summary>
		public TestRequestForm ( bool isSOAPServiceType, string path, string soap_Action = null, string soap_Message = null )
		{
			_IsSOAPServiceType = isSOAPServiceType;
			_ServicePath = path;
			if (_IsSOAPServiceType)
			{
				_SOAP_Action = soap_Action;
				Request = soap_Message;
			}
			else
			{
				Request = path;
			}
			// The first send follows InitializeComponent, and it passes a null sender and args,
			// which the handler never reads.
			InitializeComponent ();

			//Auto trigger resend request
			ResendRequest_Click (null, null);
		}
		private void ResendRequest_Click (object sender, RoutedEventArgs e)
		{
			// Clearing first means an old reply is never left on screen while a new request is
			// pending or after it fails.
			Response = string.Empty;
			if (_IsSOAPServiceType)
			{
				//SOAP Service
				string url = ZenraRel.GetProtocol () + "://" + ZenraRel.GetHost () + _ServicePath;

				// The header is "Basic " plus Base64 of "user:pwd" in UTF-8; for example, user "a"
				// and password "b" give "Basic YTpi".
				string credentials = "Basic " + Convert.ToBase64String (Encoding.UTF8.GetBytes (ZenraRel.GetUser () + ":" + ZenraRel.GetPwd ()));
				Dictionary<string, string> headers = new Dictionary<string, string> { { "Authorization", credentials },
																					  { "SOAPAction", _SOAP_Action },
																					  { "ContentType", "text/xml;charset=\"utf-8\""}};
				byte[] requestData = Encoding.UTF8.GetBytes (_Request);

				Exception error;
				if (!Utils.ExecuteActionInBackground (() =>
				{
					HttpStatusCode statusCode;
					byte[] responseData = Utils.ExecuteHTTPRequest (url, "POST", headers, new CookieContainer (), requestData, out statusCode, true);

					// A reply longer than 1048576 bytes is cut to its first 1048576 bytes before
					// decoding.
					string response = responseData.Length <= 1048576 ? Encoding.UTF8.GetString (responseData) : Encoding.UTF8.GetString (responseData.Take (1048576).ToArray ());

					// A non-OK status or an empty body throws, so the failure path below puts the
					// message into Response.
					if (statusCode != HttpStatusCode.OK || string.IsNullOrEmpty (response))
					{
						throw new Exception ("Failed to get response. Reason: " + statusCode.ToString ());
					}

					// The lambda runs through the background helper, so Response is set on the
					// dispatcher; the trim notice checks the raw byte length, not the decoded
					// text.
					Application.Current.Dispatcher.Invoke (() =>
					{
						Response = response;
						if (responseData.Length > 1048576)
						{
							DialogService.ShowInfo ("Result is trimmed to 1MB.", "");
						}
					});
				}, "Executing SOAP Request...", "Loading", null, out error))
				{
					// When the background helper returns false, the captured exception message
					// takes the place of the response.
					Response = error.Message;
				}
			}
			else
			{
				// Only the path is escaped with Uri.EscapeUriString; protocol and host are joined
				// as returned.
				WSWelriLor.WSSendRequestAsync(GetResponse, ZenraRel.GetProtocol() + "://" + ZenraRel.GetHost() + Uri.EscapeUriString(_ServicePath), "GET", null, 6000, ZenraRel.GetUser(), ZenraRel.GetPwd());
			}
		}

		/// <summary>
		/// A negative answer with status "FAILED" shows its message, other negative answers show
		/// the status, and a positive answer shows the message.
		/// </summary>
		private void GetResponse (WSWelriLorAnsw answer, string response)
		{
			if (answer.isNegative)
			{
				// Report error
				if (answer.status == "FAILED")
				{
					Response = "Error: " + answer.message;
				}
				else
				{
					Response = "Error: " + answer.status;
				}
			}
			else
			{
				Response = answer.message;
			}
		}

		/// <summary>
		/// If the dialog is cancelled, nothing is written; otherwise the current Response text is
		/// written to the file as it is.
		/// </summary>
		private void SaveResponse_Click (object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog ();
			saveFileDialog.Title = "Save Extract File";
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
			if (saveFileDialog.ShowDialog (Window.GetWindow (this)) == true)
			{
				File.WriteAllText (saveFileDialog.FileName, Response);
			}
		}
	}
}
