/*
 * Runs the program under test as a child dotnet process with its own HOME and http_proxy, sends
 * host commands on its standard input, and gathers its standard output lines into one list shared
 * with the output handler's thread under a lock. The handler pulses the list on each line, and
 * WaitFor waits on those pulses until a line with the wanted text appears, failing with the whole
 * output on timeout or exit. Line, AnswerPanel and Show build on WaitFor. Show sends "show" and
 * parses the printed block into a dictionary, and ShowUntil repeats Show until a check passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace MelnoDor.Tests
{
    // The program as a user starts it: MelnoDor [link...] with its own home folder, pointed at the stand-in server.
    sealed class App : IDisposable
    {
        readonly Process _process;
        readonly List<string> _lines = new List<string>();

        public App(string home, int proxyPort, params string[] links)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                UseShellExecute = false
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MelnoDor.dll"));
            foreach (string link in links)
            {
                psi.ArgumentList.Add(link);
            }
            psi.Environment["HOME"] = home;
            psi.Environment["http_proxy"] = "http://127.0.0.1:" + proxyPort;
            _process = Process.Start(psi);
            // A null Data marks the end of output. It adds no line but still pulses, so a waiting
            // WaitFor wakes at once and sees the exited process.
            _process.OutputDataReceived += (s, e) =>
            {
                lock (_lines)
                {
                    if (e.Data != null)
                    {
                        _lines.Add(e.Data);
                    }
                    Monitor.PulseAll(_lines);
                }
            };
            _process.BeginOutputReadLine();
        }

        // link parameter: Base64 of the comma-separated character codes of the text written back to front
        public static string Link(string text)
        {
            // Example: for "ab" the reversed text "ba" gives "98,97", whose Base64 "OTgsOTc="
            // becomes "OTgsOTc%3D". Only '=' is escaped; '+' and '/' stay as they are.
            string codes = string.Join(",", text.Reverse().Select(c => ((int)c).ToString()));
            return "melnodor://download?param=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(codes)).Replace("=", "%3D");
        }

        public int Count
        {
            get { lock (_lines) { return _lines.Count; } }
        }

        public string Output
        {
            get { lock (_lines) { return string.Join("\n", _lines); } }
        }

        public void Send(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        // index of the first line at or after 'from' that contains text
        public int WaitFor(string text, int from = 0, int seconds = 60)
        {
            // Each round rescans from 'from', so a line already present is found even after the
            // process has exited. Monitor.Wait releases the lock so the handler can add lines. It
            // waits at most 200 ms, so the deadline and the exit are checked even when no output
            // comes.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (_lines)
            {
                while (true)
                {
                    for (int i = from; i < _lines.Count; i++)
                    {
                        if (_lines[i].Contains(text))
                        {
                            return i;
                        }
                    }
                    TimeSpan left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero && !_process.HasExited, "no line with \"" + text + "\" in:\n" + string.Join("\n", _lines));
                    Monitor.Wait(_lines, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
                }
            }
        }

        // the first line at or after 'from' that contains text
        public string Line(string text, int from = 0)
        {
            // Lines are only ever appended, so the index from WaitFor stays valid.
            int index = WaitFor(text, from);
            lock (_lines)
            {
                return _lines[index];
            }
        }

        // answers the open panel that appears next (empty: cancel)
        public void AnswerPanel(string folder = "", int from = 0)
        {
            // Without 'from', an earlier "[open panel]" line would match and the answer would go
            // out before the new panel opens.
            WaitFor("[open panel]", from);
            Send(folder);
        }

        // the main window as `show` prints it: outlet name => text, table rows under "row N"
        public Dictionary<string, string> Show()
        {
            // Starting at the current count keeps an earlier "show" block from matching. The block
            // is taken to end at the TotalProgressBar line, which sorts after ListCtrl, so the
            // table's row lines fall inside it.
            int from = Count;
            Send("show");
            int start = WaitFor("== ViewController", from);
            int last = WaitFor("TotalProgressBar:", start);
            Dictionary<string, string> shown = new Dictionary<string, string>();
            lock (_lines)
            {
                foreach (string line in _lines.Skip(start + 1).Take(last - start))
                {
                    int colon = line.IndexOf(':');
                    string key = line.StartsWith("  ") ? "row " + line.Substring(0, colon).Trim() : line.Substring(0, colon);
                    shown[key] = line.Substring(colon + 1).Trim();
                }
            }
            return shown;
        }

        // waits until `show` gives a window that passes the check
        public Dictionary<string, string> ShowUntil(Func<Dictionary<string, string>, bool> check, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Dictionary<string, string> shown = Show();
            while (!check(shown))
            {
                // Show itself waits up to 60 s for its block, so the total time can exceed
                // 'seconds'.
                Assert.True(DateTime.Now < end, "window never as expected:\n" + string.Join("\n", shown.Select(x => x.Key + ": " + x.Value)));
                Thread.Sleep(200);
                shown = Show();
            }
            return shown;
        }

        public bool WaitExit(int seconds = 30)
        {
            return _process.WaitForExit(seconds * 1000);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Kill(true) also ends the child's own child processes.
                _process.Kill(true);
                _process.WaitForExit();
            }
        }
    }
}
