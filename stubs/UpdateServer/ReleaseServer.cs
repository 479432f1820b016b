// Stand-in for the AlveDex update server, which can't be had here: serves one
// release folder on 127.0.0.1 under /downloads/ the way the launcher reads it.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace UpdateServer;

public sealed class ReleaseServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string folder;

    public ReleaseServer(string folder, string version, int port = 0)
    {
        this.folder = Path.GetFullPath(folder);
        Version = version;
        DownloadsUrl = $"http://127.0.0.1:{(port == 0 ? FreePort() : port)}/downloads";
        listener.Prefixes.Add(DownloadsUrl + "/");
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>The version that latest.txt names; the folder is served under it.</summary>
    public string Version { get; set; }

    public string DownloadsUrl { get; }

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
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            byte[]? body = Answer(Uri.UnescapeDataString(context.Request.Url!.AbsolutePath));
            if (body == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body);
            }
            context.Response.Close();
        }
    }

    private byte[]? Answer(string path)
    {
        string version = Version;
        string asked = path["/downloads/".Length..];
        if (asked == "latest.txt")
            return Encoding.UTF8.GetBytes(version);
        if (!asked.StartsWith(version + "/"))
            return null;

        var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            .ToDictionary(file => Path.GetRelativePath(folder, file).Replace('\\', '/'));
        return asked[(version.Length + 1)..] switch
        {
            "hashes.txt" => Lines(files.Select(file => file.Key + "|" + Hash(file.Value))),
            "manifest.txt" => Lines(files.Keys),
            var relativePath => files.TryGetValue(relativePath, out var file) ? File.ReadAllBytes(file) : null,
        };
    }

    private static byte[] Lines(IEnumerable<string> lines) =>
        Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\n")));

    private static string Hash(string file)
    {
        using var stream = File.OpenRead(file);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
