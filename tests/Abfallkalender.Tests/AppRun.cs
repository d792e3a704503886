using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Abfallkalender.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, shared by the tests of a collection, and runs of the
    /// app on the launcher against it: a script of typed commands in, the printed screens out.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        readonly Process backend;
        readonly StringWriter backendLog = new StringWriter();
        readonly List<HttpListener> lines = new List<HttpListener>();

        public string Server { get; }

        /// <summary>The shared server; the app's own services in this process keep their data on a fresh phone and go to it.</summary>
        public AppRun() : this(null)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewPhone());
            Environment.SetEnvironmentVariable("ABFALLKALENDER_SERVER", Server);
            App.DataService.SettingsRepository = new Settings.Implementation.SettingsRepository();
        }

        /// <summary>A server stand-in answering from another data file (its --data), keeping the push registrations
        /// in the given file (its --registrations; a fresh one if null), as a restarted server finds them.</summary>
        internal AppRun(string data, string registrations = null)
        {
            int port = FreePort();
            Server = $"http://127.0.0.1:{port}/";
            registrations ??= Path.Combine(NewPhone(), "registrations.json");
            backend = Start("Backend", $"--urls http://127.0.0.1:{port} --registrations \"{registrations}\"" + (data != null ? $" --data \"{data}\"" : ""), null);
            backend.OutputDataReceived += (s, e) => { lock (backendLog) backendLog.WriteLine(e.Data); };
            backend.BeginOutputReadLine();
            for (int i = 0; i < 100 && !BackendLog.Contains("Now listening"); i++)
                Thread.Sleep(100);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A line to this server that holds back or fails the calls its rule names, as a slow or broken network does:
        /// the rule gets each call's path and query, unescaped, and answers a delay in ms, or -1 for a failed call (500).</summary>
        public string Line(Func<string, int> rule)
        {
            string line = $"http://127.0.0.1:{FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(line);
            listener.Start();
            lines.Add(listener);
            var client = new HttpClient();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var call = await listener.GetContextAsync();
                    _ = Task.Run(async () =>
                    {
                        int delay = rule(Uri.UnescapeDataString(call.Request.RawUrl));
                        if (delay < 0) call.Response.StatusCode = 500;
                        else
                        {
                            await Task.Delay(delay);
                            var request = new HttpRequestMessage(new HttpMethod(call.Request.HttpMethod), Server.TrimEnd('/') + call.Request.RawUrl);
                            if (call.Request.HasEntityBody)
                            {
                                request.Content = new StreamContent(call.Request.InputStream);
                                request.Content.Headers.TryAddWithoutValidation("Content-Type", call.Request.ContentType);
                            }
                            var response = await client.SendAsync(request);
                            call.Response.StatusCode = (int)response.StatusCode;
                            call.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                            await response.Content.CopyToAsync(call.Response.OutputStream);
                        }
                        call.Response.Close();
                    });
                }
            });
            return line;
        }

        /// <summary>What the server stand-in logged so far, one line a call.</summary>
        public string BackendLog { get { lock (backendLog) return backendLog.ToString(); } }

        /// <summary>A fresh phone: its own folder for secure storage, the database and the push token.</summary>
        public static string NewPhone() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "abfall-" + Guid.NewGuid())).FullName;

        /// <summary>Starts the app on the phone, types the script and returns all that the screen printed.</summary>
        public string Run(string phone, params string[] script) => Run(phone, null, script);

        /// <summary>The same, with further environment variables for the app (for example ABFALLKALENDER_LOCATION).</summary>
        public string Run(string phone, IDictionary<string, string> environment, params string[] script)
        {
            var launcher = Start("Launcher", "", phone, environment);
            launcher.StandardInput.Write(string.Join("\n", script) + "\nquit\n");
            launcher.StandardInput.Close();
            string output = launcher.StandardOutput.ReadToEnd();
            launcher.WaitForExit();
            return output;
        }

        /// <summary>The screen printed after the last typed command that starts with the given text.</summary>
        public static string After(string output, string command)
        {
            int start = output.LastIndexOf("> " + command);
            int end = output.IndexOf("\n> ", start + 2);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        Process Start(string project, string arguments, string phone, IDictionary<string, string> environment = null)
        {
            string dll = Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            info.Environment["ABFALLKALENDER_SERVER"] = Server;
            info.Environment["LANG"] = "de_DE.UTF-8";
            if (phone != null) info.Environment["XDG_DATA_HOME"] = phone;
            foreach (var variable in environment ?? new Dictionary<string, string>()) info.Environment[variable.Key] = variable.Value;
            var process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Abfallkalender.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            if (!backend.HasExited) backend.Kill();
            lines.ForEach(line => line.Close());
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppRun> { }
}
