/*
 * Runs NetworkCall.GetRequest against a loopback HttpListener that answers once with a JSON body
 * and no Set-Cookie header, and checks that the body is returned and that the static
 * NetworkCall.cookie keeps the value set before the call.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ElroNex.WebServiceAPI;
using Xunit;

namespace ElroNex.Tests
{
    public class NetworkCallTests
    {
        [Fact]
        public async Task GetRequestWithoutSetCookieReturnsTheBodyAndKeepsTheCookie()
        {
            // Port 0 lets the system pick a free port, and stopping the probe frees that port for
            // the HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task serve = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes("{\"status\":\"success\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                NetworkCall.token = "t";
                NetworkCall.cookie = "pwdman_session=abc";

                Task<string> request = new NetworkCall().GetRequest("http://127.0.0.1:" + port + "/api/records");

                // Racing a ten-second delay makes a request that never finishes fail the test
                // instead of hanging it.
                Assert.Same(request, await Task.WhenAny(request, Task.Delay(10000)));
                Assert.Equal("{\"status\":\"success\"}", await request);
                Assert.Equal("pwdman_session=abc", NetworkCall.cookie);
                await serve;
            }
        }
    }
}
