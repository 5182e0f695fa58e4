using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ObdaRix.Tests.Infrastructure;

/// <summary>An HTTP listener on 127.0.0.1 that answers each request with the next canned answer and keeps what it was sent.</summary>
internal sealed class LocalServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly Queue<(int Status, string Body)> answers;

    public LocalServer(params (int Status, string Body)[] answers)
    {
        this.answers = new(answers);
        // Port 0 lets the system pick a free port. The probe is stopped so the HTTP listener can
        // bind that port.
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Address = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
        probe.Stop();
        listener.Prefixes.Add(Address.AbsoluteUri);
        listener.Start();
        // Requests are served in the background until Dispose closes the listener.
        _ = Task.Run(ServeAsync);
    }

    public Uri Address { get; }

    public List<(string Method, string Path, string Body)> Requests { get; } = [];

    public void Dispose() => listener.Close();

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception failure) when (failure is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                var body = await reader.ReadToEndAsync();
                // Requests is filled on the serving thread while the test reads it from its own
                // thread.
                lock (Requests)
                {
                    Requests.Add((context.Request.HttpMethod, context.Request.Url!.AbsolutePath, body));
                }
            }

            // Once the canned answers run out, each request gets 204 with an empty body.
            var (status, answer) = answers.Count > 0 ? answers.Dequeue() : (204, "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(answer);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }
}
