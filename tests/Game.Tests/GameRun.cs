using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as a user does, through the start program (example/), with its own data folder,
    /// feeds it commands and gives back what it printed.
    /// </summary>
    public sealed class GameRun
    {
        // A port of this machine that nothing listens on: the game's server is out of reach.
        public const string NoServer = "http://127.0.0.1:9";

        public readonly string DataDir = Directory.CreateTempSubdirectory("quest-game-").FullName;
        public string ServerUrl = NoServer;
        public string Output, Errors;

        public GameRun Play(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.Environment["QUEST_DATA_DIR"] = DataDir;
            start.Environment["GAME_SERVER_URL"] = ServerUrl;
            using (var process = Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                process.StandardInput.Close();
                Output = process.StandardOutput.ReadToEnd();
                Errors = errors.Result;
                process.WaitForExit();
            }
            return this;
        }
    }
}
