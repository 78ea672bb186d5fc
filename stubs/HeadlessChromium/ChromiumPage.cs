// Part of the browser control stand-ins (CefSharp.WinForms, Microsoft.Web.WebView2.WinForms):
// the page behind each stand-in control is real, one headless Chromium from Debian per control,
// driven over the DevTools protocol. Replies are read on a background thread.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HeadlessChromium
{
    /// <summary>
    /// A script that threw in the page; the message is the exception's text.
    /// </summary>
    public class ScriptException : Exception
    {
        public ScriptException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One Chromium process showing one page; disposing it ends the process.
    /// </summary>
    public sealed class ChromiumPage : IDisposable
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        private readonly string _userDataDir = Path.Combine(Path.GetTempPath(), "chromium-" + Guid.NewGuid().ToString("N"));
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> _replies = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        // Completed by the "load" lifecycle event of each navigation, whichever arrives first.
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _loads = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();
        private readonly object _sendLock = new object();
        private Process _process;
        private Uri _socketUrl;
        private int _lastId;

        private ChromiumPage()
        {
        }

        /// <summary>
        /// Starts Chromium with a viewport of the given size and connects to its page.
        /// </summary>
        public static Task<ChromiumPage> StartAsync(int width, int height)
        {
            return Task.Run(async () =>
            {
                var page = new ChromiumPage();
                await page.Start(Math.Max(width, 1), Math.Max(height, 1));
                return page;
            });
        }

        private async Task Start(int width, int height)
        {
            Directory.CreateDirectory(_userDataDir);
            var startInfo = new ProcessStartInfo("chromium", string.Join(" ",
                "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
                "--disable-background-networking", "--disable-component-update", "--disable-sync",
                "--remote-debugging-port=0", $"--user-data-dir={_userDataDir}", $"--window-size={width},{height}",
                "about:blank"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            _process = Process.Start(startInfo);
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            _socketUrl = new Uri(FindPageSocketUrl(ReadPort()));
            await _socket.ConnectAsync(_socketUrl, CancellationToken.None);
            new Thread(ReadReplies) { IsBackground = true, Name = "ChromiumPage replies" }.Start();
            await Send("Page.enable", null);
            await Send("Page.setLifecycleEventsEnabled", new JObject { ["enabled"] = true });
            // Headless windows have a minimum width; the viewport takes the control's size exactly.
            await Send("Emulation.setDeviceMetricsOverride", new JObject { ["width"] = width, ["height"] = height, ["deviceScaleFactor"] = 1, ["mobile"] = false });
        }

        /// <summary>
        /// Chromium writes the port it chose in the first line of DevToolsActivePort.
        /// </summary>
        private int ReadPort()
        {
            string portFile = Path.Combine(_userDataDir, "DevToolsActivePort");
            var waited = Stopwatch.StartNew();
            while (waited.Elapsed < StartTimeout && !_process.HasExited)
            {
                string[] lines = File.Exists(portFile) ? File.ReadAllLines(portFile) : new string[0];
                if (lines.Length >= 2)
                {
                    return int.Parse(lines[0]);
                }
                Thread.Sleep(50);
            }
            throw new InvalidOperationException("Chromium did not open its DevTools port.");
        }

        private static string FindPageSocketUrl(int port)
        {
            var waited = Stopwatch.StartNew();
            using (var client = new WebClient())
            {
                while (waited.Elapsed < StartTimeout)
                {
                    var targets = JArray.Parse(client.DownloadString($"http://127.0.0.1:{port}/json/list"));
                    var page = targets.FirstOrDefault(t => (string)t["type"] == "page");
                    if (page != null)
                    {
                        return (string)page["webSocketDebuggerUrl"];
                    }
                    Thread.Sleep(50);
                }
            }
            throw new InvalidOperationException("Chromium has no page target.");
        }

        /// <summary>
        /// Navigates and completes once the new document has loaded.
        /// </summary>
        public async Task NavigateAsync(string url)
        {
            JObject reply = await Send("Page.navigate", new JObject { ["url"] = url });
            if (reply["errorText"] != null)
            {
                throw new InvalidOperationException($"Navigation to {url} failed: {reply["errorText"]}");
            }
            await LoadOf((string)reply["loaderId"]).Task;
        }

        /// <summary>
        /// Evaluates the expression in the page and answers its value, null for undefined.
        /// </summary>
        public async Task<JToken> EvaluateAsync(string expression)
        {
            JObject reply = await Send("Runtime.evaluate", new JObject { ["expression"] = expression, ["returnByValue"] = true });
            if (reply["exceptionDetails"] is JObject details)
            {
                throw new ScriptException((string)details["exception"]?["description"] ?? (string)details["text"]);
            }
            return reply["result"]?["value"];
        }

        /// <summary>
        /// Headless Chromium has no window to show developer tools in, but serves their front end
        /// for each page; opening them writes the page's address and that front end's to standard error.
        /// </summary>
        public async Task OpenDevToolsAsync()
        {
            string url = (string)await EvaluateAsync("location.href");
            Console.Error.WriteLine($"DevTools of {url}: http://{_socketUrl.Authority}/devtools/inspector.html?ws={_socketUrl.Authority}{_socketUrl.AbsolutePath}");
        }

        private TaskCompletionSource<bool> LoadOf(string loaderId)
        {
            return _loads.GetOrAdd(loaderId ?? "", _ => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
        }

        private Task<JObject> Send(string method, JObject parameters)
        {
            int id = Interlocked.Increment(ref _lastId);
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            _replies[id] = reply;
            var message = new JObject { ["id"] = id, ["method"] = method, ["params"] = parameters ?? new JObject() };
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            lock (_sendLock)
            {
                _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            return reply.Task;
        }

        private void ReadReplies()
        {
            var buffer = new byte[64 * 1024];
            try
            {
                while (true)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult received;
                    do
                    {
                        received = _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        if (received.MessageType == WebSocketMessageType.Close)
                        {
                            return;
                        }
                        message.Write(buffer, 0, received.Count);
                    }
                    while (!received.EndOfMessage);

                    Dispatch(JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
                }
            }
            catch (Exception e)
            {
                foreach (var reply in _replies.Values)
                {
                    reply.TrySetException(e);
                }
            }
        }

        private void Dispatch(JObject message)
        {
            if (message["id"] != null)
            {
                if (_replies.TryRemove((int)message["id"], out var reply))
                {
                    if (message["error"] != null)
                    {
                        reply.TrySetException(new InvalidOperationException((string)message["error"]["message"]));
                    }
                    else
                    {
                        reply.TrySetResult((JObject)message["result"]);
                    }
                }
            }
            else if ((string)message["method"] == "Page.lifecycleEvent" && (string)message["params"]["name"] == "load")
            {
                LoadOf((string)message["params"]["loaderId"]).TrySetResult(true);
            }
        }

        /// <summary>
        /// Asks Chromium to close, which ends its child processes too, before removing its folder.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Send("Browser.close", null);
                if (!_process.WaitForExit(5000))
                {
                    _process.Kill();
                    _process.WaitForExit(5000);
                }
                _socket.Abort();
                Directory.Delete(_userDataDir, true);
            }
            catch (Exception)
            {
                // The process may have ended already, and its last files may still be going away.
            }
        }
    }
}
