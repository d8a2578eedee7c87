/*
 * Runs stubs/backend.py as a child process on a port the system picked as free, then waits until
 * that port accepts connections before setting the variable. No test that takes the fixture can
 * reach an address that is not yet listening, and Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace postpromaker.Tests
{
    /// <summary>
    /// Starts the stand-in backend of stubs/ on a free loopback port and points
    /// POSTPROMAKER_BACKEND_URL at it.
    /// </summary>
    public sealed class StandInBackend : IDisposable
    {
        private readonly Process process;

        public string Url { get; }

        public StandInBackend()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it finds a directory holding
            // stubs/backend.py.
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "backend.py")))
            {
                root = root.Parent!;
            }
            int port = FreePort();
            process = Process.Start("python3", $"\"{Path.Combine(root.FullName, "stubs", "backend.py")}\" {port}");
            Url = $"http://127.0.0.1:{port}/";
            // Retries every 100 ms: attempts 0 to 99 swallow the refusal, and a failure at attempt
            // 100 lets the SocketException escape, so startup waits about 10 seconds at most.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    break;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
            Environment.SetEnvironmentVariable("POSTPROMAKER_BACKEND_URL", Url);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
