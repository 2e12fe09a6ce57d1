/*
 * Hosts the Web API in-process behind an HttpListener. CreateConfiguration sets up attribute and
 * conventional routes and the CORS message handler, and the tests call it too, so they reach the
 * same pipeline with no listener. Main wraps that configuration in an HttpServer, then handles one
 * request at a time: it copies the method, URL, headers and body into an HttpRequestMessage, waits
 * for the pipeline's answer, and copies the status, headers and body back before closing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;

namespace LinkageDesktop
{
    public static class Program
    {
        public static HttpConfiguration CreateConfiguration()
        {
            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            // The action is taken from the URL, as in api/IDCard/listReader; paths outside api/,
            // such as CallLinkage, can match only attribute routes.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
            config.MessageHandlers.Add(new CORSHeaderHandler());
            return config;
        }

        // Serves the Web API on http://localhost:8090/ until the process is stopped.
        public static void Main()
        {
            var server = new HttpMessageInvoker(new HttpServer(CreateConfiguration()));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:8090/");
            listener.Start();
            Console.WriteLine("Linkage Desktop listens on http://localhost:8090/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                foreach (string name in context.Request.Headers)
                {
                    // Content-Type belongs to the content, so it is refused here without throwing,
                    // which is why it is copied onto the content below.
                    request.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
                }
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                }
                HttpResponseMessage response = server.SendAsync(request, CancellationToken.None).Result;
                context.Response.StatusCode = (int)response.StatusCode;
                foreach (var header in response.Headers)
                {
                    context.Response.AddHeader(header.Key, string.Join(", ", header.Value));
                }
                if (response.Content != null)
                {
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                // Close sends the response; until then the client keeps waiting.
                context.Response.Close();
            }
        }
    }
}
