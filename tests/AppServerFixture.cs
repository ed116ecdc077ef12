/*
 * Starts the application server under mono as a child process on a loopback port chosen once, and
 * queues each line it prints so tests can wait for or count messages. The constructor picks the
 * port and calls Start. Stop kills the process, and Start launches it again on the same port after
 * clearing the earlier output. Calling both drops every open session so a test can check how
 * clients recover.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace KBiEdfamBD.Tests
{
    /// <summary>Runs the stand-in application server under mono on a free port of localhost.</summary>
    public sealed class AppServerFixture : IDisposable
    {
        Process process;
        readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        public string Port { get; }

        public AppServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system choose a free port, which is read and then released so the
            // server can bind it.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            lines.Clear();
            // The server's executable path comes from the test assembly's AssemblyMetadata entry
            // keyed AppServer; Single throws unless exactly one such entry exists.
            string exe = typeof(AppServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppServer").Value;
            process = Process.Start(new ProcessStartInfo("mono", new[] { exe, Port }) { RedirectStandardOutput = true });
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            // Start returns only once the server has printed its listening line.
            if (!WaitForLine("listening"))
                throw new InvalidOperationException("the stand-in application server did not start");
        }

        /// <summary>Waits up to 20 seconds for the server's output to hold text on this many lines.</summary>
        public bool WaitForLine(string text, int times = 1)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(20); Thread.Sleep(50))
                if (LinesWith(text) >= times)
                    return true;
            return false;
        }

        public int LinesWith(string text) => lines.Count(l => l.Contains(text));

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose() => Stop();
    }
}
