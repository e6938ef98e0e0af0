/*
 * Sends requests to the app server's metadata endpoints through the base REST repository: it posts
 * a JSON payload, probes a support-check endpoint, and loads field values for a database table.
 * Request URLs are built from the two resource constants, and GetRequest returns null rather than
 * throwing when the request fails.
 */
using SolmeNex.DataExchange.REST;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeNex.DataExchange.REST
{
    public class MetadataRepository : BaseRestRepository
    {
        public const string _ResourceUrl = "core/metadata/";
        public const string _CheckResourceUrl = "core/isxpanelsupported";

        public MetadataRepository() : base(null)
        {
        }

        public async Task<string> SendDataAsync(JObject mParams)
        {
            // Returns the response body as a string, or null when the response has no content.
            HttpResponseMessage resp = await this.SaveAsync(string.Format("{0}", MetadataRepository._ResourceUrl), mParams).ConfigureAwait(false);
			if (resp.Content != null)
			{
                return await resp.Content.ReadAsStringAsync();
			}
            return null;
        }

        public async Task<string> GetRequest(CancellationToken? cancellationToken)
        {
            Stopwatch sw = Stopwatch.StartNew();
            string ret = null;

            try
            {
                // With a token, the request can be cancelled; the resulting exception is caught
                // below and yields null.
                var resp = cancellationToken.HasValue ?
                    await HttpClientInstance.GetAsync(RestRepositorySettings.Current().BaseURL + _CheckResourceUrl, (CancellationToken)cancellationToken).ConfigureAwait(false) :
                    await HttpClientInstance.GetAsync(RestRepositorySettings.Current().BaseURL + _CheckResourceUrl).ConfigureAwait(false);
                // Blocks until the body is read; any failure here also falls into the catch.
                ret = resp.Content.ReadAsStringAsync().Result;

            }
            catch (Exception)
            {
                ret = null;
            }

            return ret;
        }

        public Task<List<object>> LoadDataFieldValuesAsync(string databaseName = "", string tableName = "", bool loadColNameAsDescription = false)
        {
            return Task.Factory.StartNew<List<object>>(() =>
            {
                // For example, databaseName "db", tableName "t" and true give
                // "core/metadata/db/t/1".
                var result = this.GetAsync<object>(string.Format("{0}{1}/{2}/{3}", _ResourceUrl, databaseName, tableName, loadColNameAsDescription ? "1" : "0"), null, true).
                ContinueWith((resp) =>
                {
                    if (resp != null && resp.Result != null)
                    {
                        return resp.Result.ToList();
                    }
                    else
                    {
                        return null;
                    }
                });

                // Blocks the worker thread until the continuation finishes, giving null when no
                // data came back.
                return result.Result;
            });
        }

    }
}
