/*
 * Copies the content folder built beside the tests into a fresh temporary directory, so a test can
 * change the served files without touching other tests. It then runs that copy's serve script
 * under bash on a free loopback port, found by binding a listener to port 0 and releasing it. The
 * constructor polls the port up to 100 times, 50 ms apart, and throws TimeoutException if nothing
 * answers. Dispose kills the script's whole process tree and deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>The local replacement of the content server (stubs/content/serve), on a copy of its files that a test may change.</summary>
public sealed class ContentServer : IDisposable
{
    readonly Process process;
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));
    public string Url { get; }
    public string Folder { get { return Path.Combine(Root, "streaker", "Google", "1.0.0", "A"); } }

    public ContentServer()
    {
        string source = Path.Combine(AppContext.BaseDirectory, "content");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(Root, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port;
        process = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "serve") + " " + port) { RedirectStandardError = true, RedirectStandardOutput = true });
        for (int i = 0; i < 100; i++)
        {
            try { using (var c = new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(50); }
        }
        throw new TimeoutException("content server did not start");
    }

    public void Dispose()
    {
        try { process.Kill(true); } catch (InvalidOperationException) { }
        process.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
