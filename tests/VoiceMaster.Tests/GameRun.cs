using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace VoiceMaster.Tests
{
    internal static class GameRun
    {
        public const string NoVoicemod = "VoicemodAutoConnect = false\n";

        public static string PreferencesFile(string folder) => Path.Combine(folder, "UserData", "MelonPreferences.cfg");

        // A folder for one run, its preferences file holding the lines given under [VoiceMaster]
        public static string NewFolder(string preferences = "")
        {
            // A random folder per run keeps each test's preferences and output separate.
            string folder = Path.Combine(Path.GetTempPath(), "voicemaster-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "UserData"));
            File.WriteAllText(PreferencesFile(folder), "[VoiceMaster]\n" + preferences);
            return folder;
        }

        // Starts a program of the build (the game stand-in, or the Voicemod one) in its own folder, reading what it prints.
        public static Process Start(string program, string arguments, string folder, DataReceivedEventHandler onLine)
        {
            // The program is a dll built next to the tests, so it runs through dotnet.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, program)}\" {arguments}")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            var process = Process.Start(start);
            process.OutputDataReceived += onLine;
            process.BeginOutputReadLine();
            return process;
        }

        // The key events that reached the user32 stand-in, in order
        public static string[] KeyEvents(string output) =>
            Array.FindAll(output.Split('\n'), line => line.StartsWith("[user32]"));

        // Starts the game in the folder, types the commands and returns what it printed.
        public static string Run(string folder, string commands)
        {
            var output = new System.Text.StringBuilder();
            // The output handler runs on another thread, hence the lock. The final null line,
            // which marks the end of output, adds an empty line.
            using var game = Start("Game.dll", "", folder, (_, e) => { lock (output) output.AppendLine(e.Data); });
            game.StandardInput.Write(commands);
            // Closing input marks the end of the command list.
            game.StandardInput.Close();
            // After 30 s the game is killed. The second WaitForExit with no argument also waits
            // for the redirected output to be fully read.
            if (!game.WaitForExit(30000)) game.Kill();
            game.WaitForExit();
            lock (output) return output.ToString();
        }
    }

    // The Voicemod stand-in on a free port, serving the voices of a file in the folder
    internal sealed class VoicemodRun : IDisposable
    {
        public readonly int Port;
        public readonly string VoicesFile;
        private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();
        private readonly Process _process;

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public VoicemodRun(string folder, string voicesJson, int port = 0)
        {
            Port = port == 0 ? FreePort() : port;
            VoicesFile = Path.Combine(folder, "voices.json");
            File.WriteAllText(VoicesFile, voicesJson);
            _process = GameRun.Start("Voicemod.dll", $"--port {Port} --voices \"{VoicesFile}\"", folder,
                (_, e) => { lock (_output) _output.AppendLine(e.Data); });
            Assert.True(WaitFor("listening on"));
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public bool WaitFor(string text)
        {
            // Polls every 100 ms, at most 100 times, then reports whether the text arrived.
            for (int i = 0; i < 100 && !Output.Contains(text); i++) Thread.Sleep(100);
            return Output.Contains(text);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
