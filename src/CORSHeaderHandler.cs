/*
 * Adds an Access-Control-Allow-Origin header to a response after the inner handler finishes,
 * echoing the request's Origin only when it appears in the AllowedOrigins app setting; other
 * responses pass through unchanged.
 */
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace LinkageDesktop
{
    public class CORSHeaderHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            return base.SendAsync(request, cancellationToken).ContinueWith(task =>
            {
                // Reading Result waits for the inner handler, and rethrows its failure wrapped in
                // an AggregateException.
                var response = task.Result;
                // Only the web pages of the AllowedOrigins setting may read the answers.
                string origin = request.Headers.Contains("Origin") ? request.Headers.GetValues("Origin").First() : null;
                // The setting is split on commas with no trimming, so with "x, y" only "x" and "
                // y" match exactly.
                if (origin != null && (ConfigurationManager.AppSettings["AllowedOrigins"] ?? "").Split(',').Contains(origin))
                    response.Headers.Add("Access-Control-Allow-Origin", origin);
                return response;
            });
        }
    }
}
