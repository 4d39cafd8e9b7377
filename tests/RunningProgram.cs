using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PostureCheck.exe started as the README starts it (the test run brings the display), with
    /// its log lines kept.
    /// </summary>
    sealed class RunningProgram : IDisposable
    {
        /// <summary>
        /// The path to the program swaps tests/bin for src/PostureCheck/bin in this run's folder,
        /// e.g. .../tests/bin/Debug/ becomes .../src/PostureCheck/bin/Debug/PostureCheck.exe.
        /// </summary>
        internal static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory
            .Replace(Path.Combine("tests", "bin"), Path.Combine("src", "PostureCheck", "bin")), "PostureCheck.exe");

        private readonly List<string> lines = new List<string>();

        internal RunningProgram(bool display = true)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            // This makes mono map Windows-style paths, such as backslashes and differing case,
            // onto the file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (!display)
            {
                start.EnvironmentVariables.Remove("DISPLAY");
            }
            Process = Process.Start(start);
            // Lines arrive on another thread, hence the lock; the end of the stream adds a null,
            // which Join treats as empty.
            Process.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Data); };
            Process.BeginOutputReadLine();
        }

        internal Process Process { get; }

        internal string Log
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        internal void WaitForLog(string text)
        {
            Until(() => Log.Contains(text), text);
        }

        internal static void Until(Func<bool> condition, string what)
        {
            // About 10 seconds in all (200 × 50 ms); the condition is checked once more after the
            // loop, so it passes even if it turns true at the last moment.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), "timed out waiting for " + what);
        }

        /// <summary>
        /// Sends one request as a client does and reads the reply until the program disconnects.
        /// </summary>
        internal static string Request(string request)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "posture_check_pipe", PipeDirection.InOut))
            {
                pipe.Connect(10000);
                byte[] bytes = Encoding.UTF8.GetBytes(request);
                pipe.Write(bytes, 0, bytes.Length);
                // ReadToEnd returns only when the program disconnects, giving an empty string if
                // it sends no reply.
                return new StreamReader(pipe).ReadToEnd();
            }
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                // The process is killed only if it still runs, and the wait lets it finish before
                // the next test starts a program on the same pipe name.
                Process.Kill();
            }
            Process.WaitForExit();
        }
    }
}
