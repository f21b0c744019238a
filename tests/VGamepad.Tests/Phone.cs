/*
 * Runs the launcher as a child `dotnet` process whose XDG data folder is a per-test directory, and
 * drives it by writing commands to its standard input. Every stdout and stderr line goes both into
 * `Output`, a full log kept for assertions and failure messages, and into a blocking queue that
 * `WaitFor`, `Screen` and `Drain` consume. `Screen` sends `screen` and then `tap -`, and takes the
 * lines that come before the next `[launcher]` line as the element listing. The static helpers
 * write and read the tab-separated settings file (name, type, value) under that folder before and
 * after a run. `PcServer` wraps `GamepadServer` in the same way, with a `Received` handler feeding
 * `Seen` and a queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VGamepadServer;
using Xunit;

namespace VGamepad.Tests
{
    // The phone as its user runs it: the launcher in its own process, with its own settings folder.
    sealed class Phone : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Consumed lines are gone from this queue but stay in `Output`, so a failed wait can still
        /// report everything printed.
        /// </summary>
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        /// <summary>
        /// The output handlers append to this list while tests read it, so both sides lock it.
        /// </summary>
        public readonly List<string> Output = new List<string>();

        public Phone(string dataDir, string culture = null)
        {
            DataDir = dataDir;
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Launcher.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // `Settings` and `SavedSettings` write and read under this same folder, in its
            // `VGamepad` subfolder.
            start.Environment["XDG_DATA_HOME"] = dataDir;
            // A POSIX locale name such as `de_DE.UTF-8` is expected here, not a .NET culture name.
            if (culture != null)
                start.Environment["LC_ALL"] = culture;
            process = Process.Start(start);
            // Both streams feed one queue from separate callbacks, so the order between a stdout
            // line and a stderr line is not fixed.
            process.OutputDataReceived += (s, e) => Add(e.Data);
            process.ErrorDataReceived += (s, e) => Add(e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string DataDir { get; }

        // A phone whose settings already hold the server's IP and password (and no first-start questions).
        public static Phone Connected(string ip, params string[] settings) => new Phone(ConnectedSettings(ip, settings));

        // The settings folder of such a phone.
        public static string ConnectedSettings(string ip, params string[] settings)
        {
            var dir = NewDataDir();
            // Each line is name, type and value joined by tabs, and the caller's extra lines are
            // appended after these defaults.
            Settings(dir, new[] { "ServerIPAddress\tstring\t" + ip, "ServerPass\tstring\tsecret", "Joy1MotionSwitch\tbool\tFalse",
                "AdvertizeContiousTouch\tbool\tTrue", "WarnLatestUpdate\tbool\tTrue", "ControllerTheme\tstring\tXboxOneSBlack.png" }.Concat(settings));
            return dir;
        }

        /// <summary>
        /// Each call makes a new uniquely named folder under the temp directory, so parallel tests
        /// never share settings.
        /// </summary>
        public static string NewDataDir() => Directory.CreateTempSubdirectory("vgamepad").FullName;

        public static void Settings(string dir, IEnumerable<string> lines)
        {
            Directory.CreateDirectory(Path.Combine(dir, "VGamepad"));
            File.WriteAllLines(Path.Combine(dir, "VGamepad", "PropertyStore.forms"), lines);
        }

        /// <summary>
        /// The value is the third tab field. A line with fewer than three fields, or two lines with
        /// the same name, makes this throw.
        /// </summary>
        public static Dictionary<string, string> SavedSettings(string dir) => File.ReadAllLines(Path.Combine(dir, "VGamepad", "PropertyStore.forms"))
            .Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[2]);

        void Add(string line)
        {
            // A null line marks the end of a stream, and dropping it keeps `Contains` in `WaitFor`
            // from failing on null.
            if (line == null)
                return;
            lock (Output)
                Output.Add(line);
            lines.Add(line);
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        // Waits for the next line holding the text; lines before it are passed over.
        public string WaitFor(string text, int seconds = 20)
        {
            // `TryTake` waits at most 200 ms, so the deadline is rechecked about five times a
            // second. Non-matching lines are consumed, and `WaitFor("")` matches whatever line
            // comes next.
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (lines.TryTake(out var line, 200) && line.Contains(text))
                    return line;
            }
            throw new TimeoutException("phone never printed '" + text + "'; it printed:\n" + string.Join("\n", Output.ToArray()));
        }

        // Sends `screen` and returns the line of the named element (null when it is not visible).
        public string Screen(string name)
        {
            // Clears queued output first, so that leftover lines are not read as part of this
            // listing.
            Drain();
            Send("screen");
            Send("tap -");
            var shown = new List<string>();
            string line;
            // Each listing line starts with an element name and a space. Matching on `name + " "`
            // keeps `A` from matching an `A_image` line.
            while (!(line = WaitFor("")).StartsWith("[launcher]"))
                shown.Add(line);
            return shown.FirstOrDefault(l => l.StartsWith(name + " "));
        }

        // Polls the screen until the named element is shown (or hidden); returns its last line.
        public string ScreenUntil(string name, bool shown = true, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            string line;
            // This reads as `(line != null) != shown`: the loop keeps polling while the element's
            // visibility differs from the one wanted, and looks at least once.
            while ((line = Screen(name)) != null != shown && DateTime.Now < end)
                Thread.Sleep(300);
            Assert.True(line != null == shown, name + (shown ? " never shown" : " never hidden"));
            return line;
        }

        public void Drain()
        {
            // A non-blocking `TryTake` empties the queue without touching `Output`.
            while (lines.TryTake(out _))
            {
            }
        }

        public void Dispose()
        {
            // Failures are swallowed, for example writing `quit` to a process that has already
            // exited, so `Dispose` may be called twice.
            try
            {
                Send("quit");
                if (!process.WaitForExit(5000))
                    process.Kill();
            }
            catch (Exception)
            {
            }
        }
    }

    // The PC server of the project (stubs/VGamepadServer) on a loopback address of the test's own.
    sealed class PcServer : IDisposable
    {
        readonly GamepadServer server;
        readonly BlockingCollection<string> received = new BlockingCollection<string>();
        public readonly List<string> Seen = new List<string>();

        public PcServer(string ip, string password = "secret")
        {
            server = new GamepadServer(password, 5000, ip);
            server.Received += message =>
            {
                // `Seen` is locked because tests may read it while messages arrive.
                lock (Seen)
                    Seen.Add(message);
                received.Add(message);
            };
            server.Start();
        }

        public void Send(string text) => server.Send(text);

        public string WaitFor(string text, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                // Works like `Phone.WaitFor`: non-matching messages are consumed, and `Seen` keeps
                // them all for the timeout message.
                if (received.TryTake(out var message, 200) && message.Contains(text))
                    return message;
            }
            throw new TimeoutException("server never received '" + text + "'; it received:\n" + string.Join("\n", Seen.ToArray()));
        }

        public void Drain()
        {
            while (received.TryTake(out _))
            {
            }
        }

        public void Dispose() => server.Stop();
    }
}
