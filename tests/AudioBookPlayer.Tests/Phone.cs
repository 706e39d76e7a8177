using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AudioBookPlayer.Tests
{
    /// <summary>
    /// The device program run as the user runs it, with a home and a data folder of its own: sends
    /// screen commands and reads back the page it prints.
    /// </summary>
    sealed class Phone : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();

        public Phone(string home = null)
        {
            Home = home ?? NewHome();
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AndroidDevice.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["HOME"] = Home;
            start.Environment["XDG_DATA_HOME"] = DataFolder;
            _process = Process.Start(start);
            new Thread(() =>
            {
                int c;
                while ((c = _process.StandardOutput.Read()) >= 0)
                {
                    lock (_output)
                    {
                        _output.Append((char)c);
                        Monitor.PulseAll(_output);
                    }
                }
            }) { IsBackground = true }.Start();
            Page = waitForPage(0);
        }

        public string Home { get; }
        public string DataFolder => Path.Combine(Home, "data");
        public string Page { get; private set; }

        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        public static string NewHome() => Directory.CreateTempSubdirectory("phone").FullName;

        /// <summary>Writes the app's config.txt into a home before the phone starts.</summary>
        public static void Settings(string home, string mostRecent, params string[] records)
        {
            Directory.CreateDirectory(Path.Combine(home, "data"));
            File.WriteAllText(Path.Combine(home, "data", "config.txt"), $"MostRecentFile:{mostRecent}\n" + string.Concat(records));
        }

        /// <summary>One file's record in config.txt; with no time unit the record has no such line.</summary>
        public static string Record(string fullName, int lenBlock, int repeat, int position, int? timeUnits, int length = 12) =>
            $"[PlayDataMp3]\nMp3FullFileName:{fullName}\nLenBlockInSecs:{lenBlock}\nRepeatTimes:{repeat}\nCurrentPosition:{position}\n" +
            $"LastPosition:{position}\nLenMP3:{length}\nTimeToSync_ms:0\n" + (timeUnits == null ? "" : $"TimeUnits:{timeUnits}\n") + "[End]\n";

        /// <summary>Copies a test file into the phone's home and gives its path there.</summary>
        public string Copy(string name, string asName = null)
        {
            string path = Path.Combine(Home, asName ?? name);
            File.Copy(Data(name), path, true);
            return path;
        }

        /// <summary>Chooses a file through the picker on the select page and goes back to play it.</summary>
        public void Open(string path)
        {
            Send("tap currentMp3FileButton");
            Send("tap More files...", path);
            Send("back");
        }

        public string Send(params string[] lines)
        {
            int from;
            lock (_output)
            {
                from = _output.Length;
            }
            foreach (string line in lines)
            {
                _process.StandardInput.WriteLine(line);
            }
            return Page = waitForPage(from);
        }

        /// <summary>What the page shows for a view, by its x:Name.</summary>
        public string this[string name] =>
            Page.Split('\n').Select(line => line.TrimEnd('\r')).FirstOrDefault(line => line.StartsWith(name + ": "))?.Substring(name.Length + 2);

        /// <summary>Prints the page again until it shows what is asked for.</summary>
        public string WaitFor(string name, Func<string, bool> shows, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            Send("");
            while (!shows(this[name] ?? ""))
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, $"{name} never showed what was asked; last: {this[name]}");
                Thread.Sleep(200);
                Send("");
            }
            return this[name];
        }

        public static int Seconds(string shown) => (int)TimeSpan.ParseExact(shown, @"mm\:ss", null).TotalSeconds;

        /// <summary>The saved lines of one file in config.txt.</summary>
        public string Saved(string fileName)
        {
            string config = File.ReadAllText(Path.Combine(DataFolder, "config.txt"));
            int start = config.IndexOf("Mp3FullFileName:" + fileName);
            Assert.True(start >= 0, config);
            return config.Substring(start, config.IndexOf("[End]", start) - start);
        }

        /// <summary>
        /// Sends a command that should end the program, or with none ends the input; gives what the
        /// program printed and its exit code.
        /// </summary>
        public (string output, int exitCode) Exit(string command = null)
        {
            if (command == null)
            {
                _process.StandardInput.Close();
            }
            else
            {
                _process.StandardInput.WriteLine(command);
            }
            Assert.True(_process.WaitForExit(20000));
            Thread.Sleep(100);
            lock (_output)
            {
                return (_output.ToString(), _process.ExitCode);
            }
        }

        string waitForPage(int from)
        {
            lock (_output)
            {
                var clock = Stopwatch.StartNew();
                while (_output.Length <= from + 2 || !_output.ToString(from, _output.Length - from).EndsWith("\n> "))
                {
                    Assert.True(clock.Elapsed.TotalSeconds < 20 && !_process.HasExited, "no page: " + _output.ToString(from, _output.Length - from));
                    Monitor.Wait(_output, 200);
                }
                string text = _output.ToString(from, _output.Length - from);
                return text.Substring(text.LastIndexOf("=== "));
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
        }
    }
}
