/*
 * Base for classes that call one web endpoint. It keeps the endpoint string and supplies helpers
 * for building requests.
 */
using System;
using System.Net.Http;
using System.Text;

namespace Abfallkalender.Services
{
    public class CommonWebServices
    {
        protected const long MaxResponseContentBuffer = 956000;
        protected const string MimeTypeJson = "application/json";
 
        public CommonWebServices(string serverEndpoint)
        {
            ServerEndpoint = serverEndpoint;
          
        }
 
        protected string ServerEndpoint { get; set; }
 
 
        /// <summary>
        /// Each call returns a new HttpClient with the given base address, a response buffer limit
        /// of 956000 bytes and a timeout in seconds, 40 by default. AddJsonBody wraps a JSON string
        /// as UTF-8 content typed application/json.
        /// </summary>
        public virtual HttpClient CreateNewClient(Uri url, int timeout = 40)
        {
            return new HttpClient
            {
                BaseAddress = url,
                MaxResponseContentBufferSize = CommonWebServices.MaxResponseContentBuffer,
                Timeout = TimeSpan.FromSeconds(timeout)
            };
        }
 
 
        protected StringContent AddJsonBody(string json)
        {
            return new StringContent(json, Encoding.UTF8, CommonWebServices.MimeTypeJson);
        }
    }
}
