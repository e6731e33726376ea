// A small HTTP server on 127.0.0.1 (a free port) for the calendar stand-ins: it checks the bearer
// token and answers each GET with the JSON its handler gives.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace CalendarServers;

public abstract class StubHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();

    protected StubHttpServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    /// <summary>The server's address, ending with a slash.</summary>
    public string BaseAddress { get; }

    /// <summary>The bearer token the server accepts.</summary>
    public string Token { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>The answer to a GET of a path (without the leading slash), or null for 404.</summary>
    protected abstract JsonNode Answer(string path, System.Collections.Specialized.NameValueCollection query);

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            var response = context.Response;
            try
            {
                JsonNode answer = null;
                if (context.Request.Headers["Authorization"] != "Bearer " + Token)
                    response.StatusCode = 401;
                else if ((answer = Answer(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.QueryString)) == null)
                    response.StatusCode = 404;
                var body = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "{\"error\":" + response.StatusCode + "}");
                response.ContentType = "application/json";
                await response.OutputStream.WriteAsync(body);
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine("stand-in server: " + e.Message);
            }
            finally
            {
                response.Close();
            }
        }
    }

    public void Dispose() => _listener.Close();
}
