using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs a stand-in from stubs/ as its own process for one test and ends it on Dispose.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        /// <summary>Starts stubs/<paramref name="script"/> with python3 in its own folder and waits for its "ready" line.</summary>
        public StandIn(string script, string arguments)
        {
            Directory.CreateDirectory(Folder);
            ProcessStartInfo info = new ProcessStartInfo("python3", "-u " + Path.Combine(RepoRoot, "stubs", script) + " " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = Folder;
            process = Process.Start(info);
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("ready"))
                throw new InvalidOperationException(script + " did not start: " + line);
        }

        public string File(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>Waits until the condition holds, at most the given seconds.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
                if (condition())
                    return true;
            return condition();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
