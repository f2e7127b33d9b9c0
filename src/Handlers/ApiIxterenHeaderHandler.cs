/*
 * Adds an X-Api-Key header carrying the given key to each request that passes through, then hands
 * the request on to the inner handler.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXTEREN.Navigation.Handlers
{
    public class ApiIxterenHeaderHandler: DelegatingHandler
    {
        private readonly string customHeaderName;
        private readonly string customHeaderValue;
        
        public ApiIxterenHeaderHandler(HttpMessageHandler innerHandler, string apiKey)
            : base(innerHandler)
        {
            customHeaderName = "X-Api-Key";
            customHeaderValue = apiKey;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Add(customHeaderName, customHeaderValue);
            return base.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// The returned handler wraps a new HttpClientHandler, so it can be given to an HttpClient
        /// as its whole pipeline.
        /// </summary>
        public static ApiIxterenHeaderHandler Create(string apiKey)
        {
            return new ApiIxterenHeaderHandler(new HttpClientHandler(),apiKey);
        }
    }
}
