using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace Velbera.Tests
{
    /// <summary>
    /// The server stand-in (stubs/Server), started once per test run from its built Server.dll
    /// on a free loopback port and killed when the run ends.
    /// </summary>
    public static class ServerFixture
    {
        static readonly object gate = new object();
        static readonly List<string> output = new List<string>();
        static Process process;

        // Global's links as the app has them: Use keeps their paths, so tests may change Global's links freely.
        static readonly string[] links = { Global.APILink, Global.APIDB, Global.APIPush };

        public static string BaseUrl { get; private set; }

        // The server's console lines so far.
        public static List<string> Output
        {
            get { lock (output) return output.ToList(); }
        }

        public static string Start()
        {
            lock (gate)
            {
                if (process != null)
                    return BaseUrl;

                var dll = Built("Server");

                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                BaseUrl = "http://127.0.0.1:" + port;

                var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
                info.ArgumentList.Add(dll);
                info.ArgumentList.Add("--urls");
                info.ArgumentList.Add(BaseUrl);
                info.Environment["VELBERA_DATA"] = Path.Combine(Path.GetTempPath(), "velbera-test-server-" + port);
                process = Process.Start(info);
                DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
                process.OutputDataReceived += add;
                process.ErrorDataReceived += add;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(true); } catch (Exception) { } };

                using (var client = new HttpClient())
                {
                    for (var i = 0; i < 300 && !process.HasExited; i++, Thread.Sleep(100))
                    {
                        try { client.GetAsync(BaseUrl + "/").Result.Dispose(); return BaseUrl; }
                        catch (Exception) { }
                    }
                }
                throw new InvalidOperationException("The server did not start:\n" + string.Join("\n", Output));
            }
        }

        /// <summary>
        /// Starts the server, points Global's API links at it (scheme, host and port replaced,
        /// paths kept) and makes a fresh client with Global.LoadData.
        /// </summary>
        public static void Use()
        {
            var server = new Uri(Start());
            Global.APILink = Rebase(links[0], server);
            Global.APIDB = Rebase(links[1], server);
            Global.APIPush = Rebase(links[2], server);
            Global.LoadData("mobileDevice");
        }

        /// <summary>The built dll of a stand-in in stubs/, in the tests' own configuration.</summary>
        public static string Built(string name)
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Velbera.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new FileNotFoundException("Velbera.sln");
            var configuration = typeof(ServerFixture).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
            return Path.Combine(root, "stubs", name, "bin", configuration, "net10.0", name + ".dll");
        }

        static string Rebase(string link, Uri server)
        {
            return new UriBuilder(link) { Scheme = server.Scheme, Host = server.Host, Port = server.Port }.Uri.AbsoluteUri;
        }

        // Waits up to a few seconds for a console line containing text.
        public static bool WaitForOutput(string text, int seconds = 5)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                if (Output.Any(x => x.Contains(text)))
                    return true;
            }
            return Output.Any(x => x.Contains(text));
        }
    }
}
