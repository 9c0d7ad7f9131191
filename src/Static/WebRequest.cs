/*
 * Sends JSON requests with an optional bearer token and turns the answers into typed results.
 * PostDataAsync and GetDataAsync each build an HttpRequestMessage, and GetListDataAsync is
 * GetDataAsync with a List result. All three go through SendAsync, which sends the request, reads
 * the body, and then either deserializes the result or throws the deserialized error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace BriveVik.Static
{
    /// <summary>
    /// JSON calls to the service. A non-success answer throws the TError read from its body; a
    /// network failure stays HttpRequestException and a timeout TaskCanceledException.
    /// </summary>
    public static class WebRequest
    {
        #region Methods

        public static Task<TResult> PostDataAsync<TData, TResult, TError>(TData data, string url, int timeout, string token) where TError : Exception
        {
            // The body is the Json.NET serialization of data, sent as UTF-8 with the
            // application/json content type.
            return SendAsync<TResult, TError>(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json") }, timeout, token);
        }

        public static Task<TResult> GetDataAsync<TResult, TError>(string url, int timeout, string token) where TError : Exception
        {
            return SendAsync<TResult, TError>(new HttpRequestMessage(HttpMethod.Get, url), timeout, token);
        }

        public static Task<List<TItem>> GetListDataAsync<TItem, TError>(string url, int timeout, string token) where TError : Exception
        {
            return GetDataAsync<List<TItem>, TError>(url, timeout, token);
        }

        private static async Task<TResult> SendAsync<TResult, TError>(HttpRequestMessage request, int timeout, string token) where TError : Exception
        {
            // A new client for each call carries that call's timeout; for example, 10000 allows
            // ten seconds.
            using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) })
            {
                // A null or empty token, as on the sign-in post, sends no Authorization header.
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
                // The body is read before the status check because an error answer carries its
                // error object in it.
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // TError must derive from Exception so that the deserialized error can be
                    // thrown as it is.
                    throw JsonConvert.DeserializeObject<TError>(body);
                }

                return JsonConvert.DeserializeObject<TResult>(body);
            }
        }

        #endregion Methods
    }
}
