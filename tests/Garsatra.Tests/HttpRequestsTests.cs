/*
 * Runs a local HttpListener that answers two requests, a body for /ping and 404 otherwise, to
 * check that GetRequest returns the body and throws TransportException on failure.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Updater.Helpers.Exceptions;
using Updater.Helpers.Requests;
using Xunit;

namespace Garsatra.Tests
{
    public class HttpRequestsTests
    {
        [Fact]
        public async Task GetRequest_GivesBodyOnSuccessAndThrowsOnNotFound()
        {
            // Binding a TcpListener to port 0 lets the OS pick a free port, which is then released
            // for HttpListener to reuse.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var server = Task.Run(async () =>
                {
                    // Serves exactly two requests, one per call below.
                    for (var i = 0; i < 2; i++)
                    {
                        var context = await listener.GetContextAsync();
                        if (context.Request.Url.AbsolutePath == "/ping")
                        {
                            var body = Encoding.UTF8.GetBytes("{\"Items\":[]}");
                            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        // Closing the response sends it; without this the client would wait.
                        context.Response.Close();
                    }
                });

                Assert.Equal("{\"Items\":[]}", await HttpRequests.GetRequest(prefix + "ping"));
                var exception = await Assert.ThrowsAsync<TransportException>(() => HttpRequests.GetRequest(prefix + "missing"));
                Assert.Equal("Received exception with HTTP status code: NotFound", exception.Message);
                // Awaiting the server surfaces any exception from its loop.
                await server;
            }
        }
    }
}
