using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SolmeNex.DataExchange.REST
{
public class BaseRestRepository : IDisposable
    {
        private DependencyObject _owner;

        /// <summary>
        /// Indicates wheter to display app server message
        /// </summary>
        private bool showAppServerMessage = false;
        public bool ShowAppServerMessage
        {
            get { return showAppServerMessage; }
            set { showAppServerMessage = value; }
        }

        /// <summary>
        /// Display message when cannot connect to appserver 
        /// </summary>
        private string appserverErrorMessage = "Failed to connect to the Application server. Please check if the Application server is running.";


        private System.Net.Http.HttpClient _client;

        /// <summary>
        /// Indicate whether to use client side caching
        /// </summary>
        private System.Net.Cache.HttpRequestCacheLevel _cacheLevel = System.Net.Cache.HttpRequestCacheLevel.CacheIfAvailable;

        private object thisLock = new object();

        private System.Net.Http.Formatting.JsonMediaTypeFormatter _formatter;

        public BaseRestRepository(DependencyObject owner = null)
        {
            _owner = owner;
            DoNotCheckForErrors = true;
        }

        protected System.Net.Cache.HttpRequestCacheLevel CacheLevel
        {
            get
            {
                if (RestRepositorySettings.Current().EnableClientSideCaching == false)
                {
                    return System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore;
                }
                else
                {
                    return _cacheLevel;
                }
            }
            set { _cacheLevel = value; }
        }

        internal HttpClient HttpClientInstance
        {
            get
            {
                if (_client == null)
                {
                    lock (thisLock)
                    {
                        var handler = new WebRequestHandler
                        {
                            CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(CacheLevel),
                            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                        };

                        _client = new HttpClient(handler)
                                      {
                                          MaxResponseContentBufferSize = int.MaxValue,
                                          Timeout = RestRepositorySettings.Current().Timeout,
                                      };
                        _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        _client.DefaultRequestHeaders.TryAddWithoutValidation(EagleSessionHeaders.EagleSessionIdentifier, ZenraRel.GetSesssion("").SessionID);
                        _client.DefaultRequestHeaders.TryAddWithoutValidation(EagleSessionHeaders.EagleLanguage, System.Globalization.CultureInfo.CurrentUICulture.Name);
                    }
                }

                return _client;
            }
        }

        public JsonMediaTypeFormatter JsonFormatterInstance
        {
            get
            {
                if (_formatter == null)
                {
                    _formatter = new JsonMediaTypeFormatter();
                    _formatter.SerializerSettings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
                }
                return _formatter;
            }
        }

        protected string CurrentCultureName
        {
            get
            {
                return System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
        }

        /// <summary>
        /// Indicates whether to neglect the logic to check error.
        /// </summary>
        protected bool DoNotCheckForErrors { get; set; }

        /// <summary>
        /// Indicates wheter to show error message if there is error during web api call
        /// </summary>
        protected bool ShowResponseErrorMessage { get; set; }

        private void ShowErrorMessage(string message, string details)
        {
            var wasShown = false;
#if DEBUG
            bool includeDetails = true;
#else
                bool includeDetails = true;
#endif
            var msg2 = includeDetails ? details : null;

            if (_owner != null)
            {
                _owner.Dispatcher.Invoke(() =>
                {
                    var window = Window.GetWindow(_owner);
                    if (window != null && window.IsActive)
                    {
                        TaskDialogInterop.TaskDialog.ShowMessage(Utils.ActiveWindow, message, "Error", TaskDialogInterop.TaskDialogCommonButtons.OK, TaskDialogInterop.VistaTaskDialogIcon.Error);
                        wasShown = true;
                    }
                });
            }

            if (!wasShown)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TaskDialogInterop.TaskDialog.ShowMessage(Utils.ActiveWindow, message, "Error", TaskDialogInterop.TaskDialogCommonButtons.OK, TaskDialogInterop.VistaTaskDialogIcon.Error);
                });
            }
        }

        protected bool CheckForErrors(HttpResponseMessage response)
        {
            return CheckForErrors(response, ShowResponseErrorMessage);
        }

        protected virtual bool IsErrorSkipped(HttpResponseMessage response)
        {
            return false;
        }

        /// <summary>
        /// Check for errors after the REST web api call
        /// </summary>
        /// <param name="response"></param>
        protected bool CheckForErrors(HttpResponseMessage response, bool showErrorMessage)
        {
            if (!DoNotCheckForErrors && IsErrorSkipped(response) == true)
            {
                return true;
            }

            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            RestError restError = null;

            if (ShowAppServerMessage && !CheckConnection())
            {
                ShowErrorMessage(appserverErrorMessage, "");
                throw new Exception(response.ReasonPhrase);
            }

            try
            {
                restError = response.Content.ReadAsAsync<RestError>().Result;
            }
            catch (Exception ex)
            {
                if (showErrorMessage)
                {
                    ShowErrorMessage(response.Content.ReadAsStringAsync().Result, ex.StackTrace);
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
                return false;
            }
            if (restError != null)
            {
                if (showErrorMessage)
                {
                    DisplayError(restError.Message);
                }
                else
                {
                    throw new Exception(restError.ExceptionMessage);
                }

                return false;
            }
            if (showErrorMessage)
            {
                DisplayError(response.ReasonPhrase);
                return false;
            }
            else
            {
                throw new Exception(response.ReasonPhrase);
            }
        }

        protected async Task<bool> CheckForErrorsAsync(HttpResponseMessage response, bool showErrorMessage, CancellationToken? cancellationToken = null)
        {
            if (!DoNotCheckForErrors && IsErrorSkipped(response) == true)
            {
                return true;
            }

            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            if (ShowAppServerMessage && !CheckConnection())
            {
                ShowErrorMessage(appserverErrorMessage, "");
                throw new Exception(response.ReasonPhrase);
            }

            RestError restError = null;
            try
            {
                var result = await response.Content.ReadAsAsync<RestError>();
                restError = result;
            }
            catch (Exception ex)
            {
                if (showErrorMessage)
                {
                    ShowErrorMessage(response.Content.ReadAsStringAsync().Result, ex.StackTrace);
                }
                else
                {
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
                return false;
            }
            if (restError != null)
            {
                if (showErrorMessage)
                {
                    DisplayError(restError.Message);
                }
                else
                {
                    throw new Exception(restError.ExceptionMessage);
                }

                return false;
            }
            if (showErrorMessage)
            {
                DisplayError(response.ReasonPhrase);
                return false;
            }
            else
            {
                throw new Exception(response.ReasonPhrase);
            }
        }

        private void DisplayError(string errorMessage)
        {
        }

        #region GET METHODS

        [Obsolete("Please await GetAsync.")]
        protected IEnumerable<T> Get<T>(string ResourceUrl)
        {

            Stopwatch sw = Stopwatch.StartNew();

            // Need to call GetAsync to ingore caching credentials
            var response = HttpClientInstance.GetAsync(RestRepositorySettings.Current().BaseURL + ResourceUrl).Result;

            CheckForErrors(response);

            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            IEnumerable<T> collection = response.Content.ReadAsAsync<List<T>>(new[] { JsonFormatterInstance }).Result.AsEnumerable<T>();

            Debug.WriteLine("[Get<{0}>] Time Elapsed {1} ms", typeof(T), sw.ElapsedMilliseconds);


            return collection;
        }

        [Obsolete("Please await GetItemAsync.")]
        protected T GetItem<T>(string ResourceUrl)
        {

            Stopwatch sw = Stopwatch.StartNew();

            // Need to call GetAsync to ingore caching credentials
            var response = HttpClientInstance.GetAsync(RestRepositorySettings.Current().BaseURL + ResourceUrl).Result;

            CheckForErrors(response);

            sw.Stop();

            // Dispatch logging event
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            return response.Content.ReadAsAsync<T>(new[] { JsonFormatterInstance }).Result;
        }

        protected async Task<Stream> DownloadFileAsync(string ResourceUrl, CancellationToken? cancellationToken = null)
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Need to call GetAsync to ingore caching credentials
            var response = cancellationToken.HasValue ? await HttpClientInstance.GetAsync(RestRepositorySettings.Current().BaseURL + ResourceUrl, cancellationToken.Value).ConfigureAwait(false)
                                               : await HttpClientInstance.GetAsync(RestRepositorySettings.Current().BaseURL + ResourceUrl).ConfigureAwait(false);

            CheckForErrors(response);

            sw.Stop();

            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

        }

        protected async Task<T> GetItemAsync<T>(string ResourceUrl, CancellationToken? cancellationToken = null)
        {

            Stopwatch sw = Stopwatch.StartNew();

            // Need to call GetAsync to ingore caching credentials
            var response = cancellationToken.HasValue ? await HttpClientInstance.GetAsync(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), cancellationToken.Value).ConfigureAwait(false)
                                               : await HttpClientInstance.GetAsync(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl)).ConfigureAwait(false);

            T result = default(T);
            bool hasError = await CheckForErrorsAsync(response, true);

            if (!hasError)
            {
                return result;
            }

            // Dispatch logging event
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            result = cancellationToken.HasValue ? await response.Content.ReadAsAsync<T>(new[] { JsonFormatterInstance }, cancellationToken.Value).ConfigureAwait(false)
                                                : await response.Content.ReadAsAsync<T>(new[] { JsonFormatterInstance }).ConfigureAwait(false);

            Debug.WriteLine("[GetItemAsync<{0}>] Time Elapsed {1} ms", typeof(T), sw.ElapsedMilliseconds);

            return result;
        }

        [Obsolete("Please await GetDetailsAsync.")]
        protected T GetDetails<T>(string ResourceUrl, int instance) where T : new()
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Need to call GetAsync to ingore caching credentials
            var response = HttpClientInstance.GetAsync(String.Format("{0}{1}{2}", RestRepositorySettings.Current().BaseURL, ResourceUrl, instance)).Result;

            CheckForErrors(response);

            sw.Stop();

            // Dispatch logging event
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            return response.Content.ReadAsAsync<T>(new[] { JsonFormatterInstance }).Result;
        }

        protected async Task<T> GetDetailsAsync<T>(string ResourceUrl, int instance, CancellationToken? cancellationToken = null) where T : new()
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Need to call GetAsync to ingore caching credentials
            var response = cancellationToken.HasValue ? await HttpClientInstance.GetAsync(String.Format("{0}{1}{2}", RestRepositorySettings.Current().BaseURL, ResourceUrl, instance), cancellationToken.Value).ConfigureAwait(false)
                                               : await HttpClientInstance.GetAsync(String.Format("{0}{1}{2}", RestRepositorySettings.Current().BaseURL, ResourceUrl, instance)).ConfigureAwait(false);

            CheckForErrors(response);

            sw.Stop();

            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            return cancellationToken.HasValue ? await response.Content.ReadAsAsync<T>(new[] { JsonFormatterInstance }, cancellationToken.Value).ConfigureAwait(false)
                                              : await response.Content.ReadAsAsync<T>(new[] { JsonFormatterInstance }).ConfigureAwait(false);
        }

        protected async Task<List<T>> GetAsync<T>(string ResourceUrl, CancellationToken? cancellationToken = null, bool _checkErrors = true)
        {
            Stopwatch sw = Stopwatch.StartNew();
            List<T> results = null;

            // Need to call GetAsync to ingore caching credentials
            var response = cancellationToken.HasValue ? await HttpClientInstance.GetAsync(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), cancellationToken.Value).ConfigureAwait(false)
                                               : await HttpClientInstance.GetAsync(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl)).ConfigureAwait(false);


            Debug.WriteLine("[GetAsync<{0}>] Data fetch time elapsed {1} ms", typeof(T), sw.ElapsedMilliseconds);
            bool hasError;
            if (_checkErrors)
            {
                hasError = await CheckForErrorsAsync(response, true, cancellationToken);
                if (!hasError)
                {
                    return results;
                }
            }

            // Dispatch logging event
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);
            Debug.WriteLine("[GetAsync<{0}>] Before deserialization time elapsed {1} ms", typeof(T), sw.ElapsedMilliseconds);

            results = cancellationToken.HasValue ? await response.Content.ReadAsAsync<List<T>>(new[] { JsonFormatterInstance }, cancellationToken.Value).ConfigureAwait(false)
                                                 : await response.Content.ReadAsAsync<List<T>>(new[] { JsonFormatterInstance }).ConfigureAwait(false);


            Debug.WriteLine("[GetAsync<{0}>] Total Time Elapsed {1} ms", typeof(T), sw.ElapsedMilliseconds);


            return results;
        }

        #endregion

        #region UPDATE METHODS

        [Obsolete("Please await UpdateAsync.")]
        protected Boolean Update<T>(string ResourceUrl, T objectToUpdate)
        {
            Stopwatch sw = Stopwatch.StartNew();

            HttpResponseMessage response = HttpClientInstance.PutAsync<T>(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), objectToUpdate, JsonFormatterInstance).Result;

            CheckForErrors(response);

            sw.Stop();
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);


            return true;
        }

        protected Task UpdateAsync<T>(string ResourceUrl, T objectToUpdate)
        {
            return UpdateAsync(ResourceUrl, objectToUpdate, CancellationToken.None);
        }

        protected async Task UpdateAsync<T>(string ResourceUrl, T objectToUpdate, CancellationToken cancellationToken)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var response = await HttpClientInstance.PutAsync<T>(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), objectToUpdate, JsonFormatterInstance, cancellationToken).ConfigureAwait(false);
            CheckForErrors(response);

            sw.Stop();
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

        }

        #endregion

        #region POST METHODS Implementation
        private HttpResponseMessage SaveImpl<T>(string ResourceUrl, T objectToCreate)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var formatter = JsonFormatterInstance;

            var response = HttpClientInstance.PostAsync<T>(ResourceUrl, objectToCreate, formatter).Result;

            CheckForErrors(response);

            sw.Stop();

            // Dispatch logging event
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

            return response;
        }

        private async Task<HttpResponseMessage> SaveAsyncImpl<T>(string ResourceUrl, T objectToCreate, CancellationToken cancellationToken)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var formatter = JsonFormatterInstance;

            var response = await HttpClientInstance.PostAsync<T>(ResourceUrl, objectToCreate, formatter, cancellationToken).ConfigureAwait(false);
            sw.Stop();

            await CheckForErrorsAsync(response, true);
            // Dispatch logging event
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);
            return response;
        }
        #endregion

        #region POST METHODS
        [Obsolete("Please await Save.")]
        protected Boolean Save<T>(string ResourceUrl, T objectToCreate)
        {
            HttpResponseMessage response = SaveImpl<T>(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), objectToCreate);

            if (response != null)
            {
                return true;
            }

            return false;
        }

        protected Task<HttpResponseMessage> SaveAsync<T>(string ResourceUrl, T objectToCreate)
        {
            return SaveAsync(ResourceUrl, objectToCreate, CancellationToken.None);
        }

        protected Task<HttpResponseMessage> SaveAsync<T>(string ResourceUrl, T objectToCreate, CancellationToken cancellationToken)
        {
            return SaveAsyncImpl(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), objectToCreate, cancellationToken);
        }

        [Obsolete("Please await SaveAnReturnAsync.")]
        protected N SaveAndReturn<T, N>(string ResourceUrl, T objectToCreate) where N : new()
        {
            HttpResponseMessage response = SaveImpl<T>(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), objectToCreate);
            if (response != null)
            {
                return response.Content.ReadAsAsync<N>().Result;
            }

            return default(N);
        }

        protected Task<N> SaveAndReturnAsync<T, N>(string ResourceUrl, T objectToCreate) where N : new()
        {
            return SaveAndReturnAsync<T, N>(ResourceUrl, objectToCreate, CancellationToken.None);
        }

        protected async Task<N> SaveAndReturnAsync<T, N>(string ResourceUrl, T objectToCreate, CancellationToken cancellationToken) where N : new()
        {
            var response = await SaveAsyncImpl<T>(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), objectToCreate, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode && response.Content != null)
            {
                var content = response.Content;
                if (content != null)
                {
                    return await content.ReadAsAsync<N>(cancellationToken).ConfigureAwait(false);
                }
            }

            return default(N);
        }
        #endregion

        #region DELETE METHODS

        [Obsolete("Please await DeleteItemAsync.")]
        protected Boolean DeleteItem(string Id, string ResourceUrl)
        {
            DoDeleteItemAsync(String.Format("{0}{1}{2}", RestRepositorySettings.Current().BaseURL, ResourceUrl, Id), CancellationToken.None).Wait();
            return true;
        }

        [Obsolete("Please await DeleteItemAsync.")]
        protected Boolean DeleteItem(string ResourceUrl)
        {
            return DeleteItem(string.Empty, ResourceUrl);
        }

        protected Task DeleteItemAsync(string Id, string ResourceUrl)
        {
            return DeleteItemAsync(Id, ResourceUrl, CancellationToken.None);
        }

        protected async Task DeleteItemAsync(string Id, string ResourceUrl, CancellationToken cancellationToken)
        {
            await DoDeleteItemAsync(String.Format("{0}{1}{2}", RestRepositorySettings.Current().BaseURL, ResourceUrl, Id), cancellationToken).ConfigureAwait(false);
        }

        protected Task DeleteItemAsync(string ResourceUrl)
        {
            return DeleteItemAsync(ResourceUrl, CancellationToken.None);
        }

        protected async Task DeleteItemAsync(string ResourceUrl, CancellationToken cancellationToken)
        {
            await DoDeleteItemAsync(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, ResourceUrl), cancellationToken).ConfigureAwait(false);
        }

        private async Task DoDeleteItemAsync(string url, CancellationToken cancellationToken)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var response = await HttpClientInstance.DeleteAsync(url, cancellationToken).ConfigureAwait(false);
            CheckForErrors(response);
            sw.Stop();
            DispatchLogCompletedEvent(sw.Elapsed, MethodBase.GetCurrentMethod().Name, response.Content.Headers.ContentLength);

        }

        #endregion

        protected void DispatchLogCompletedEvent(TimeSpan elapsedTime, string methodName, long? contentSize)
        {
        }

        /// <summary>
        /// Check the connection to app server
        /// </summary>
        /// <returns> True - If connection is sucessful </returns>
        public bool CheckConnection()
        {
            var resourceUrl = "/core/connectioncheck/CheckConnection";
            var response = HttpClientInstance.GetAsync(String.Format("{0}{1}", RestRepositorySettings.Current().BaseURL, resourceUrl)).Result;
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            return response.Content.ReadAsAsync<bool>(new[] { JsonFormatterInstance }).Result;
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


        #region Additional implementation of IDisposable
        private bool _isDisposed;
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                if (this._client != null)
                {
                    this._client.Dispose();
                    this._client = null;
                }
            }

            _isDisposed = true;
        }
        #endregion
    }
}
