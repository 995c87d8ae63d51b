/*
 * Starts the example app as a separate dotnet process for every Run. Each process gets its own
 * temporary storage folder, any extra environment entries, and http_proxy pointed at one local web
 * service process. That service is shared lazily by every run in the test process. Commands are
 * written to standard input in one go, and the whole printed output is returned once the process
 * exits. LastScreen cuts that output down to its last screen dump. Dispose removes the storage
 * folder, so the same PhoneRun can serve several runs on one installation until then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace RennoTro.Tests
{
    /// <summary>
    /// Runs the app as the start command does, each run a new process: the example's host on the
    /// console, the web service replacement on 127.0.0.1 behind http_proxy, the commands as input.
    /// </summary>
    internal sealed class PhoneRun : IDisposable
    {
        /// <summary>
        /// The test output directory, which holds Example.dll and is the starting point for finding
        /// the web service build.
        /// </summary>
        private static readonly string Output = AppContext.BaseDirectory;
        /// <summary>
        /// The web service is started on first use only, then reused by all runs and tests in this
        /// process.
        /// </summary>
        private static readonly Lazy<Service> WebService = new Lazy<Service>(() => new Service());

        /// <summary>A fresh storage folder: the app as newly installed.</summary>
        public string Storage { get; } = Directory.CreateTempSubdirectory("rennotro-").FullName;

        /// <summary>
        /// Reading this starts the service if it is not running yet.
        /// </summary>
        public static string ServiceData { get { return WebService.Value.Data; } }

        /// <summary>More environment for the app's process (e.g. PHONE_GPS_TRACK).</summary>
        public Dictionary<string, string> Env { get; } = new Dictionary<string, string>();

        /// <summary>Runs the app once with these commands (one a line) and gives what it printed.</summary>
        public string Run(params string[] commands)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Output, "Example.dll"));
            start.Environment["PHONE_STORAGE"] = Storage;
            // All of the app's HTTP traffic goes through the local service on the probed port.
            start.Environment["http_proxy"] = "http://127.0.0.1:" + WebService.Value.Port;
            // Entries from Env are applied last, so they can override PHONE_STORAGE or http_proxy.
            foreach (KeyValuePair<string, string> pair in Env) start.Environment[pair.Key] = pair.Value;
            using (Process app = Process.Start(start))
            {
                // Both streams are read asynchronously before input is written, so a full output
                // pipe cannot stall the app while the test waits on it.
                var error = app.StandardError.ReadToEndAsync();
                var output = app.StandardOutput.ReadToEndAsync();
                // The trailing newline completes the last command, and closing stdin marks the end
                // of the commands.
                app.StandardInput.Write(string.Join("\n", commands) + "\n");
                app.StandardInput.Close();
                // After 180 s the whole process tree is killed; the second wait makes sure the
                // exit code is available.
                if (!app.WaitForExit(180000)) app.Kill(true);
                app.WaitForExit();
                // A non-zero exit throws, with both output and error text in the message.
                if (app.ExitCode != 0) throw new Exception("The app failed:\n" + output.Result + error.Result);
                return output.Result;
            }
        }

        /// <summary>The last screen the run printed.</summary>
        public static string LastScreen(string printed)
        {
            // Returns everything from the last "[screen" on; if there is none, LastIndexOf gives
            // -1 and Substring throws.
            return printed.Substring(printed.LastIndexOf("[screen", StringComparison.Ordinal));
        }

        public string StorageFile(string path) { return Path.Combine(Storage, path); }

        public void Dispose() { Directory.Delete(Storage, true); }

        private sealed class Service
        {
            public readonly int Port;
            public readonly string Data = Directory.CreateTempSubdirectory("webservice-").FullName;

            public Service()
            {
                // Binding to port 0 makes the OS pick a free port; the listener is stopped again
                // so the service can bind that port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // BaseDirectory ends with a separator, so the reversed segments are an empty one,
                // the framework folder and then the configuration folder (for example Debug),
                // which selects the matching service build.
                string dll = Path.GetFullPath(Path.Combine(Output, "../../../../../stubs/WebService/bin", Output.Split(Path.DirectorySeparatorChar).Reverse().ElementAt(2), "net10.0/WebService.dll"));
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                start.ArgumentList.Add(dll);
                start.ArgumentList.Add("--urls");
                start.ArgumentList.Add("http://127.0.0.1:" + Port);
                start.Environment["WEBSERVICE_DATA"] = Data;
                Process service = Process.Start(start);
                // The service is killed when the test process exits.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => service.Kill();
                string line;
                // Reads lines until one contains "Now listening"; end of output before that means
                // the service failed to start, and this throws.
                while (!(line = service.StandardOutput.ReadLine() ?? throw new Exception("The web service did not start: " + dll)).Contains("Now listening")) { }
                // Drains the rest of the service's output in the background so its pipe never
                // fills.
                service.StandardOutput.ReadToEndAsync();
            }
        }
    }
}
