/*
 * Runs a throwaway HTTP server on the loopback address for endpoint tests. The constructor picks a
 * free port, starts the listener and hands the receive loop to a background task. Each request is
 * read fully, appended to Requests, and answered with the current Status and the page from the
 * respond function. The response is built at request time, so a test can change Status, or a
 * variable the function captures, between calls and the next request sees the new value.
 */
namespace Endpoint.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// A request as the test server received it.
    /// </summary>
    public record Request(string Method, string ContentType, string SoapAction, string Body);

    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port: answers each request with Status and the page that its respond function gives, and keeps the requests.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, string> _respond;

        public Uri Uri { get; }
        public int Status { get; set; } = 200;
        public List<Request> Requests { get; } = new List<Request>();

        public TestServer(Func<Request, string> respond)
        {
            _respond = respond;
            // Port 0 lets the OS pick an unused port. That port is read, freed, and then given to
            // the HttpListener as its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Uri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            _listener.Prefixes.Add(Uri.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // The body is read to the end before respond runs, so the function always sees
                    // the whole posted content.
                    var request = new Request(context.Request.HttpMethod, context.Request.ContentType,
                        context.Request.Headers["SOAPAction"], reader.ReadToEnd());
                    Requests.Add(request);
                    byte[] page = Encoding.UTF8.GetBytes(_respond(request));
                    // The status code is set before any bytes are written, because headers go out
                    // with the first write.
                    context.Response.StatusCode = Status;
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
            }
        }

        /// <summary>
        /// Closing the listener stops Serve's loop, and no further requests are answered.
        /// </summary>
        public void Dispose()
        {
            _listener.Close();
        }
    }
}
