using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Tests.Harness
{
    /// <summary>
    /// Stands between the device and the web service on its own loopback port and passes every
    /// request on; the body of each remarks file it serves goes through <see cref="Tamper"/> first.
    /// Point the device at <see cref="Url"/> + "/api/v2/": the service then names the proxy as the
    /// remarks file's host, so the file comes through here as well.
    /// </summary>
    public sealed class TamperingProxy : IDisposable
    {
        private static readonly byte[] PlaceholderKey = new byte[32];
        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        private readonly string _target;
        private int _remarksFilesServed;

        public string Url { get; }
        /// <summary>Changes the text of a remarks file on its way to the device; null passes it as it is.</summary>
        public Func<string, string> Tamper { get; set; }
        public int RemarksFilesServed => Volatile.Read(ref _remarksFilesServed);

        public TamperingProxy(string target)
        {
            _target = target.TrimEnd('/');
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Edits a signed remarks file and signs the result again as the web service does (SHA-1 of
        /// the UTF-16 text without its checksum, encrypted with the client's placeholder key and the
        /// file's sec as IV).
        /// </summary>
        public static string Resign(string file, Func<string, string> edit)
        {
            var match = Regex.Match(file, "sec=\"(?<sec>[^\"]+)\" checksum=\"(?<checksum>[^\"]+)\"");
            var text = edit(file.Replace($" checksum=\"{match.Groups["checksum"].Value}\"", string.Empty));
            var iv = Convert.FromBase64String(match.Groups["sec"].Value);
            var hash = Convert.ToBase64String(SHA1.HashData(Encoding.Unicode.GetBytes(text)));
            using var aes = Aes.Create();
            aes.Key = PlaceholderKey;
            var checksum = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(hash), iv, PaddingMode.PKCS7));
            var sec = $"sec=\"{match.Groups["sec"].Value}\"";
            return text.Insert(text.IndexOf(sec, StringComparison.Ordinal) + sec.Length, $" checksum=\"{checksum}\"");
        }

        public void Dispose()
        {
            _listener.Close();
            _client.Dispose();
        }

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
                _ = Task.Run(() => Forward(context));
            }
        }

        private async Task Forward(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), _target + request.RawUrl);
                if (request.HasEntityBody)
                {
                    using var body = new System.IO.MemoryStream();
                    await request.InputStream.CopyToAsync(body);
                    message.Content = new ByteArrayContent(body.ToArray());
                }
                foreach (var name in request.Headers.AllKeys.Where(name => name != "Host" && name != "Content-Length"))
                {
                    if (!message.Headers.TryAddWithoutValidation(name, request.Headers[name]))
                        message.Content?.Headers.TryAddWithoutValidation(name, request.Headers[name]);
                }
                message.Headers.Host = new Uri(Url).Authority;

                using var answer = await _client.SendAsync(message);
                var bytes = await answer.Content.ReadAsByteArrayAsync();
                var isRemarksFile = request.HttpMethod == "GET" && request.Url.AbsolutePath.Contains("/remarkfiles/");
                if (isRemarksFile && Tamper != null)
                    bytes = Encoding.UTF8.GetBytes(Tamper(Encoding.UTF8.GetString(bytes)));

                response.StatusCode = (int)answer.StatusCode;
                foreach (var header in answer.Headers.Concat(answer.Content.Headers).Where(header => header.Key != "Content-Length" && header.Key != "Transfer-Encoding"))
                    response.Headers[header.Key] = string.Join(", ", header.Value);
                if (request.HttpMethod != "HEAD")
                {
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes);
                }
                if (isRemarksFile)
                    Interlocked.Increment(ref _remarksFilesServed);
            }
            catch (Exception)
            {
                response.StatusCode = 502;
            }
            finally
            {
                response.Close();
            }
        }
    }
}
