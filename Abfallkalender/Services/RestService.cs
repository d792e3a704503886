using System;
using System.Net.Http;

namespace Abfallkalender.Services
{
    /// <summary>
    /// Makes the HttpClient for one request; the client stays in Client so the caller can cancel
    /// and dispose it.
    /// </summary>
    public class RestService
    {
        public HttpClient Client { get; private set; }

        /// <summary>
        /// The timeout is in seconds; the buffer caps the size of a read response body.
        /// </summary>
        public HttpClient CreateClient(Uri url, int timeout, long maxResponseContentBuffer)
        {
            Client = new HttpClient
            {
                BaseAddress = url,
                MaxResponseContentBufferSize = maxResponseContentBuffer,
                Timeout = TimeSpan.FromSeconds(timeout)
            };
            return Client;
        }
    }
}
