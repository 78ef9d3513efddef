/*
 * Starts two dotnet processes from the solution's build output, the web service and the device,
 * and drives the device through its standard input and output. The constructor either reuses
 * another session's service or copies the sample data into a fresh temporary folder, starts the
 * service on a free loopback port and waits until it accepts connections. It then runs prepare and
 * starts the device with environment variables pointing at the phone's data folder and the service
 * URL. Do writes one command and reads lines until ok or an error line. The service's output is
 * collected in a locked buffer that ServiceConsole returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PRIRADEX.bellatia.MobileClient.Tests.Harness
{
    /// <summary>
    /// Runs the program as it is joined: the web service stand-in on a free loopback port and the
    /// device stand-in launching MainActivity, driven through the device's commands.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        /// <summary>
        /// Found once, by walking up from the test binaries to the folder that holds bellatia.sln.
        /// </summary>
        private static readonly string Root = FindRoot();
        /// <summary>
        /// The name of the base directory's parent serves as the build configuration in the dll
        /// paths: for bin/Debug/net10.0/ it gives Debug.
        /// </summary>
        private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        private readonly Process _device;
        /// <summary>
        /// Appended to from the service's output reader and read by tests, hence the lock on both
        /// sides.
        /// </summary>
        private readonly StringBuilder _serviceLog = new StringBuilder();

        public Process Service { get; }
        public string ServiceUrl { get; }
        public string DataFolder { get; }
        /// <summary>The web service's data folder: a copy of its sample data that a test may edit.</summary>
        public string ServiceData { get; }
        public string ServiceConsole { get { lock (_serviceLog) return _serviceLog.ToString(); } }

        /// <param name="dataFolder">The phone's data folder; a new empty one when null.</param>
        /// <param name="service">A running web service to share; a new one when null.</param>
        /// <param name="prepare">Runs once the web service is up and before the device starts (e.g. to fill the phone's data folder).</param>
        public DeviceSession(string dataFolder = null, DeviceSession service = null, IDictionary<string, string> environment = null, Action<DeviceSession> prepare = null)
        {
            // Passing an existing folder lets a new device session reopen what an earlier one
            // stored.
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("bellatia-phone").FullName;
            if (service == null)
            {
                var port = FreePort();
                ServiceUrl = $"http://127.0.0.1:{port}";
                ServiceData = Directory.CreateTempSubdirectory("bellatia-service").FullName;
                // The copies keep their relative paths, so tests can edit the service's files
                // without touching the sample data.
                foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs/MobileService/data"), "*", SearchOption.AllDirectories))
                {
                    var copy = Path.Combine(ServiceData, Path.GetRelativePath(Path.Combine(Root, "stubs/MobileService/data"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
                Service = Start("stubs/MobileService/bin/{0}/net10.0/MobileService.dll", $"--urls {ServiceUrl} --data \"{ServiceData}\"", null);
                Service.OutputDataReceived += (s, e) => { lock (_serviceLog) _serviceLog.AppendLine(e.Data); };
                // The handler is attached before reading begins, so no output line is lost.
                Service.BeginOutputReadLine();
                WaitForService();
            }
            else
            {
                // A shared service is not owned here: Service stays null, so Dispose leaves it
                // running.
                ServiceUrl = service.ServiceUrl;
                ServiceData = service.ServiceData;
            }

            // Prepare runs before the device launches, so files it writes into DataFolder or
            // ServiceData are present at start.
            prepare?.Invoke(this);
            var env = new Dictionary<string, string>
            {
                ["XDG_DATA_HOME"] = DataFolder,
                ["BELLATIA_WEBSERVICE_URL"] = ServiceUrl + "/api/v2/",
                ["BELLATIA_DIRECTORY_URL"] = ServiceUrl
            };
            // Caller entries replace defaults with the same key, as a proxy URL does for
            // BELLATIA_WEBSERVICE_URL.
            foreach (var pair in environment ?? new Dictionary<string, string>())
                env[pair.Key] = pair.Value;
            _device = Start("stubs/Device/bin/{0}/net10.0/Device.dll", string.Empty, env);
            // Startup ends at the line ready or at any line beginning with error, which makes the
            // constructor throw with everything read so far.
            var started = ReadUntil(line => line == "ready" || line.StartsWith("error"));
            if (!started.Contains("ready"))
                throw new InvalidOperationException("The device did not start: " + string.Join(Environment.NewLine, started));
        }

        /// <summary>Sends one command and returns its output lines; throws when the device answers with an error.</summary>
        public List<string> Do(string command)
        {
            _device.StandardInput.WriteLine(command);
            // An error: line ends the read and throws with every line read; on success the
            // trailing ok is dropped from the result.
            var lines = ReadUntil(line => line == "ok" || line.StartsWith("error:"));
            if (lines.LastOrDefault() != "ok")
                throw new InvalidOperationException($"{command}: {string.Join(Environment.NewLine, lines)}");
            return lines.Take(lines.Count - 1).ToList();
        }

        public List<string> Screen() => Do("screen");

        /// <summary>Ends the device as a phone is switched off; its data folder stays.</summary>
        public void Dispose()
        {
            // An InvalidOperationException while stopping the device is ignored, so the owned
            // service below is still killed.
            try
            {
                // Quit asks the device to end; if it has not exited within 10 s, it is killed
                // together with its child processes.
                _device.StandardInput.WriteLine("quit");
                if (!_device.WaitForExit(10000))
                    _device.Kill(true);
            }
            catch (InvalidOperationException)
            {
            }
            if (Service != null && !Service.HasExited)
                Service.Kill(true);
        }

        private List<string> ReadUntil(Func<string, bool> last)
        {
            var lines = new List<string>();
            var reader = _device.StandardOutput;
            // Each line is awaited for at most 60 s; a timeout or a null line, meaning the output
            // was closed, ends in a TimeoutException carrying the lines read.
            var read = reader.ReadLineAsync();
            while (read.Wait(TimeSpan.FromSeconds(60)) && read.Result != null)
            {
                lines.Add(read.Result);
                if (last(read.Result))
                    return lines;
                read = reader.ReadLineAsync();
            }
            throw new TimeoutException("The device stopped answering: " + string.Join(Environment.NewLine, lines));
        }

        private static Process Start(string dll, string arguments, IDictionary<string, string> environment)
        {
            // The dll path gets the build configuration put in for {0}, and the process runs with
            // the solution root as its working directory.
            var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, string.Format(dll, Configuration))}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Root
            };
            foreach (var pair in environment ?? new Dictionary<string, string>())
                info.Environment[pair.Key] = pair.Value;
            var process = Process.Start(info);
            // Standard error is redirected, so it is read and discarded here; an unread pipe that
            // fills up could block the child.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        private void WaitForService()
        {
            // Tries a TCP connection every 100 ms, at most 100 times or about 10 s; the first
            // connection that succeeds means the service is listening.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", new Uri(ServiceUrl).Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The web service did not start.");
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and then
            // released for the service to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up through parent folders until one contains bellatia.sln.
            while (!File.Exists(Path.Combine(folder.FullName, "bellatia.sln")))
                folder = folder.Parent;
            return folder.FullName;
        }
    }
}
