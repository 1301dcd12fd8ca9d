using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Panda.Common
{
    /// <summary>
    /// Synchronous HTTP calls that return the response body and report a failure (no answer,
    /// or a status other than success) in error instead of throwing; error is "" on success.
    /// The code passes error by ref at some calls and by out at others, so each form exists.
    /// </summary>
    public static class HttpHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        public static string HttpGet(string url, string contentType, ref string error)
        {
            return HttpGet(url, contentType, out error, null);
        }

        /// <summary>
        /// GET url; contentType, when given, is the type asked for (Accept).
        /// </summary>
        public static string HttpGet(string url, string contentType, out string error, Dictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage { Method = HttpMethod.Get };
            if (!string.IsNullOrEmpty(contentType))
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(contentType));
            }
            return Send(request, url, headers, out error);
        }

        public static string HttpPost(string url, string contentType, string content, out string error)
        {
            error = "";
            return HttpPost(url, contentType, content, ref error);
        }

        /// <summary>
        /// POST content to url as contentType, JSON when none is given.
        /// </summary>
        public static string HttpPost(string url, string contentType, string content, ref string error, Dictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                Content = new StringContent(content ?? "", Encoding.UTF8, string.IsNullOrEmpty(contentType) ? "application/json" : contentType)
            };
            return Send(request, url, headers, out error);
        }

        private static string Send(HttpRequestMessage request, string url, Dictionary<string, string> headers, out string error)
        {
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            try
            {
                // The address is read here, so that a bad one is reported in error too.
                request.RequestUri = new Uri(url, UriKind.RelativeOrAbsolute);
                using (var response = Client.Send(request))
                {
                    var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    error = response.IsSuccessStatusCode ? "" : $"{(int)response.StatusCode} {response.ReasonPhrase} {body}";
                    return body;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }
    }
}
