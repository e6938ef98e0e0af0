/*
 * Keeps an in-memory log of the most recent requests, shared through one lazily created instance.
 * A caller registers a RequestItem with AddRequest, which numbers it, marks it in progress, stamps
 * its start time and drops the oldest entry once the log grows past maxRequestCount. Later calls
 * find the item by id to attach headers, a shortened response, a cancel mark or an answer object.
 * RequestItem properties raise PropertyChanged when their value changes, so a bound view can
 * follow each entry. The list itself is guarded by a lock on the manager, while items are changed
 * after the lookup has released it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;

namespace SolmeNex.DataExchange {
  public class RequestManager {

    /// <summary>
    /// Created on the first read of Instance and returned on every later read.
    /// </summary>
    private static RequestManager _instance;
    public static RequestManager Instance { 
      get {
        if (_instance == null) {
          _instance = new RequestManager();
        }

        return _instance;
      }
    }

    public bool IsCashEnabled { get; set; }

    /// <summary>
    /// AddRequest removes the oldest item as soon as the count exceeds this, so at most 10 entries
    /// are kept.
    /// </summary>
    protected int maxRequestCount=10;

    /// <summary>
    /// One logged request; each property setter does nothing, and raises no event, when the new
    /// value equals the current one.
    /// </summary>
    public class RequestItem: INotifyPropertyChanged {
      #region Поля класса
      private string _id;
      private string _num;
      public string requestType = "online";
      private string _url;
      private string _method = "POST";
      private string _postData;
      private string _response;
      private string _headers;
      private bool _isNegative;
      private DateTime _reqStartTime;
      private DateTime _reqEndTime;
      /// <summary>
      /// Stays Empty until AddRequest sets InProgress.
      /// </summary>
      private RequestState _state = RequestState.Empty;
      public string errorDescr;
      public string eaglePath;
      public WSWelriLorAnsw eagleResponse;
      #endregion

      #region реализация интерфейсов

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;

      public RequestState State {
        get { return _state; }
        set {
          if (_state != value) {
            _state = value;
            OnPropertyChanged("State");
          }
        }
      }

      public string id {
        get { return _id; }
        set {
          if (_id != value) {
            _id = value;
            OnPropertyChanged("id");
          }
        }
      }

      public string num {
        get { return _num; }
        set {
          if (_num != value) {
            _num = value;
            OnPropertyChanged("num");
          }
        }
      }

      public string url {
        get { return _url; }
        set {
          if (_url != value) {
            _url = value;
            OnPropertyChanged("url");
          }
        }
      }

      public string method {
        get { return _method; }
        set {
          if (_method != value) {
            _method = value;
            OnPropertyChanged("method");
          }
        }
      }



      /// <summary>
      /// When the text contains pf.pass, the part from there up to the next &amp; is replaced, so
      /// "user=a&amp;pf.pass=secret&amp;x=1" is stored as "user=a&amp;pf.pass=******&amp;x=1"; with
      /// no later &amp;, everything after pf.pass is dropped.
      /// </summary>
      public string postData {
        get { return _postData; }
        set {
          if (_postData != value) {
            if (!string.IsNullOrEmpty(value) && value.Contains("pf.pass")) {
              // Encoded ampersands are hidden first so that the search for "&" below stops at the
              // real parameter separator and not inside an "&amp;" entity.
              var val = value.Replace("&amp;", "_a_m_p_e_r_");
              // IndexOf finds the first occurrence, so only that one is masked.
              string start = val.Substring(0, val.IndexOf("pf.pass"));
              string end = val.Substring(val.IndexOf("pf.pass"));
              int ampIndex = end.IndexOf("&");
              end = ampIndex >= 0 ? end.Substring(ampIndex) : string.Empty;

              val = start + "pf.pass=******" + end;
              // Puts back the encoded ampersands hidden above, so the rest of the text keeps its
              // original form.
              val = val.Replace("_a_m_p_e_r_", "&amp;");
              _postData = val;
            }
            else {
              _postData = value;
            }
            OnPropertyChanged("postData");
          }
        }
      }

      public string response {
        get { return _response; }
        set {
          if (_response != value) {
            _response = value;
            OnPropertyChanged("response");
          }
        }
      }

      public string headers {
        get { return _headers; }
        set {
          if (_headers!=value) {
            _headers = value;
            OnPropertyChanged("headers");
          }
        }
      }

      public bool isNegative {
        get { return _isNegative; }
        set {
          if (_isNegative != value) {
            _isNegative = value;
            OnPropertyChanged("isNegative");
          }
        }
      }

      /// <summary>
      /// Set only from within the assembly; AddRequest stamps this time and SetResponse stamps the
      /// end time.
      /// </summary>
      public DateTime requestStartTime {
        get { return _reqStartTime; }
        internal set {
          if (_reqStartTime != value) {
            _reqStartTime = value;
            OnPropertyChanged("requestStartTime");
          }
        }
      }

      public DateTime requestEndTime {
        get { return _reqEndTime; }
        internal set {
          if (_reqEndTime != value) {
            _reqEndTime = value;
            OnPropertyChanged("requestEndTime");
          }
        }
      }

      protected void OnPropertyChanged(string name) {
        // The handler is copied to a local so that an unsubscribe between the null check and the
        // call cannot leave it null.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null) {
          handler(this, new PropertyChangedEventArgs(name));
        }
      }
      #endregion

      #endregion

    }

    /// <summary>
    /// Ordered oldest first, because AddLast appends and RemoveFirst trims the front.
    /// </summary>
    private LinkedList<RequestItem> requests = new LinkedList<RequestItem>();
    /// <summary>
    /// Display numbers start at 1 and keep rising; ResetCache does not reset them.
    /// </summary>
    private int reqNum = 1;
    public enum RequestState {
      InProgress = 0,
      Canceled = 1,
      Done = 2,
      Empty = 3
    }

    #region Методы класса
    /// <summary>
    /// Only "isNegative" is handled and other names are ignored; its value must be a boxed bool, or
    /// the cast throws.
    /// </summary>
    public void UpdateRequestProperty(string id, string propertyName, object propertyValue) {
      var ri = GetRequest(id);

      if (ri == null) return;

      switch (propertyName) {
        case "isNegative":
          ri.isNegative = (bool)propertyValue;
          break;
      }

    }

    /// <summary>
    /// Добавляем запрос в список
    /// </summary>
    /// <param name="request"></param>
    public void AddRequest(RequestItem request) {
      lock (this) {
        // An id already in the log is ignored, so the existing entry keeps its number and state;
        // this also keeps SingleOrDefault from finding two matches.
        var item = requests.SingleOrDefault(i => i.id == request.id);

        if (item==null) {
          request.num = reqNum.ToString();
          request.State = RequestState.InProgress;
          reqNum++;
          request.requestStartTime = DateTime.Now;
          requests.AddLast(request);
          // With 10 entries numbered 1 to 10, adding an 11th removes number 1, leaving 2 to 11.
          if (requests.Count > maxRequestCount) {
            requests.RemoveFirst();
          }
        }
      }
    }

    /// <summary>
    /// Получаем запрос по Id 
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public RequestItem GetRequest(string id) {
      lock (this) {
        // Returns null for an unknown id; the item returned is changed by callers after the lock
        // is released.
        return requests.SingleOrDefault(i => i.id == id);
      }
    }

    /// <summary>
    /// Возвращаем список запросов
    /// </summary>
    /// <returns></returns>
    public List<RequestItem> GetRequests() {
      lock (this) {
        // Returns a copy, so callers can enumerate it without holding the lock.
        return requests.ToList();
      }
    }

    /// <summary>
    /// Задаем ответ по id запроса
    /// </summary>
    /// <param name="id"></param>
    /// <param name="response"></param>
    public void SetResponse(string id, string response) {
      var request = GetRequest(id);

      if (request != null) {
        // A request that was canceled stays Canceled even when its response arrives.
        if (request.State != RequestState.Canceled) {
          request.State = RequestState.Done;
        }
       
        // Long responses are cut to 100 characters plus "...", so a 250-character response is
        // stored as 103 characters; a null response throws here.
        if (response.Length > 100) {
          request.response = response.Substring(0, 100) + "...";
        }
        else
          request.response = response;
        request.requestEndTime = DateTime.Now;
      }
    }


    /// <summary>
    /// подменяем запрос по id как отмененый
    /// </summary>
    /// <param name="id"></param>
    public void CancelRequest(string id) {
      var request = GetRequest(id);

      if (request != null) {
        // Any later SetResponse keeps this state and only fills in the response and end time.
        request.State = RequestState.Canceled;
      }
    }

    /// <summary>
    /// устанавливаем заголовки запроса
    /// </summary>
    /// <param name="id"></param>
    /// <param name="headers"></param>
    public void SetHeaders(string id, WebHeaderCollection headers) {
      // Builds one "key:value" line per header, ending each line with a newline.
      var s = new StringBuilder();

      foreach (string key in headers.AllKeys) {
        s.Append(key + ":" + headers[key] + "\n");
      }
      var request = GetRequest(id);

      if (request != null) {
        request.headers = s.ToString();
      }
      s = null;
    }


    /// <summary>
    /// Stores the answer object as is, without changing the state or the end time.
    /// </summary>
    public void SetResponse(string id, WSWelriLorAnsw response) {
      var request = GetRequest(id);

      if (request != null) {
        request.eagleResponse = response;
      }
    }

    /// <summary>
    /// Empties the log, but numbering continues from where it was.
    /// </summary>
    public void  ResetCache() {
      lock (this) {
        requests.Clear();
      }
    }

    #endregion
  }
}
