/*
 * Serves files from the stubs/sheets folder over HTTP on a loopback port chosen at construction,
 * and records the path of every request in Requests so a test can check what was fetched; Dispose
 * ends the serving loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GalaxyMerge.Tests
{
    // The sheet service: stubs/sheets on a free loopback port, noting each path asked for.
    internal sealed class SheetServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly string Url;

        public SheetServer([CallerFilePath] string thisFile = "")
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once so the
            // HttpListener can take that port for Url.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // CallerFilePath fills thisFile with this source file's path at compile time, so the
            // folder is found two levels above the file's directory, whatever the working
            // directory is.
            var folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "stubs", "sheets"));
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext blocks until a request arrives; once Dispose closes the listener
                    // it throws, and the catch ends the loop and the task.
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    Requests.Enqueue(context.Request.Url.AbsolutePath);
                    // Only the last segment of the request path names the file, so /a/b/x and /x
                    // both serve stubs/sheets/x; no such file gives a 404 with an empty body.
                    var file = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                    if (File.Exists(file)) context.Response.OutputStream.Write(File.ReadAllBytes(file));
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }
}
