/*
 * Checks what the game sends to its server. Each test runs the game as its own process through
 * GameRun and reads the lines a separately started GameServer process prints for each request and
 * event. Server picks a free local port, starts GameServer.dll on it, collects its output on a
 * background thread and lets tests poll it; disposing it kills the process. A second Play on the
 * same GameRun reuses its data folder, as a restart does.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>Registration, the user id and the analytics events, against the stand-in of the game's server.</summary>
    public class GameServerTests
    {
        /// <summary>
        /// A new player's way into the first quest of story 1 and then out of the game.
        /// </summary>
        private static readonly string[] StartQuestAndLeave = { "click SkipLearningButton", "click ButtonNo/Text", "wait 1", "screen",
            "call InterfaceControl.switchScenario 1", "click BackgroundImage", "click Quest(Clone)#1", "click Quest(Clone)#1",
            "click ButtonYes/Text", "focus false", "wait 1", "quit" };

        /// <summary>
        /// The line GameServer prints for this run's quest_started event, matched with Contains.
        /// </summary>
        private const string QuestStarted = "quest_started questName=Орбита author=Виктор (Север) inkUsed=True";

        [Fact]
        public void NewPlayerIsRegisteredShowsIdAndTheGameSendsItsEvents()
        {
            using var server = new Server();
            var game = new GameRun { ServerUrl = server.Url }.Play(StartQuestAndLeave);
            Assert.Contains("CanvasMain/UserIdText: id: 1", game.Output);
            // Passing server.Text as the message puts everything the server printed into a failed
            // assertion.
            Assert.True(server.Printed("GET /api/v1/register/"), server.Text);
            Assert.True(server.Printed(QuestStarted), server.Text);
        }

        [Fact]
        public void EventsAreKeptWhileTheServerIsOutOfReachAndSentOnTheNextStart()
        {
            var game = new GameRun().Play(StartQuestAndLeave);
            Assert.True(File.Exists(Path.Combine(game.DataDir, "SUSPENDED_EVENTS.dat")));

            using var server = new Server();
            game.ServerUrl = server.Url;
            // This second run only waits and quits, so the quest_started line can only come from
            // the events the first run saved.
            game.Play("wait 1", "quit");
            Assert.True(server.Printed(QuestStarted), server.Text);
        }

        // The event file cut short, as when the app is killed while writing it.
        [Fact]
        public void ACutShortEventFileIsReplacedAndNewEventsAreSent()
        {
            var game = new GameRun().Play(StartQuestAndLeave);
            var file = Path.Combine(game.DataDir, "SUSPENDED_EVENTS.dat");
            // Keeps the first 200 bytes; the slice throws if the saved file is shorter than that.
            File.WriteAllBytes(file, File.ReadAllBytes(file)[..200]);
            using var server = new Server();
            game.ServerUrl = server.Url;
            // Drops the first three commands because the player already exists in this data
            // folder.
            game.Play(StartQuestAndLeave[3..]);
            Assert.True(server.Printed("quest_started questName=Орбита"), server.Text);
        }

        [Fact]
        public void AValueWithABackslashReachesTheServerAsTyped()
        {
            using var server = new Server();
            // The verbatim string keeps the backslash in the typed name as one literal character,
            // and the assertion below expects it unchanged.
            new GameRun { ServerUrl = server.Url }.Play("click SkipLearningButton", "click ButtonNo/Text", "call InterfaceControl.showLoveMessage",
                "call InterfaceControl.showOfferRepeatPreQuest", "click ButtonYes/Text", "wait 3", "call TextAnimationControl.blackPanelClicked", "wait 2",
                "click ActionButton_0(Clone)", "click ActionButton_0(Clone)", @"type TextPlayerName ¯\_(ツ)_/¯", "click Panel/Button", "click ActionButton_0(Clone)",
                "click ActionButton_0(Clone)", "click ActionButton_0(Clone)#1", "click ActionButton_0(Clone)#3", "click ActionButton_0(Clone)#2", "quit");
            Assert.True(server.Printed(@"start_quest_userinfo username=¯\_(ツ)_/¯ image_id=32"), server.Text);
        }

        /// <summary>stubs/GameServer started on a free port, until disposed.</summary>
        internal sealed class Server : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Written from the output event thread and read from the test thread, so every access
            /// locks it.
            /// </summary>
            private readonly StringBuilder printed = new StringBuilder();
            public readonly string Url;

            public Server()
            {
                // Port 0 lets the system pick a free port; the listener is stopped first so
                // GameServer can bind that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + " " + port)
                {
                    RedirectStandardOutput = true
                });
                // Called once per printed line; e.Data is null at end of stream, which appends an
                // empty line.
                process.OutputDataReceived += (_, e) => { lock (printed) printed.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                // The constructor fails the test if GameServer does not report listening within
                // the Printed wait.
                Assert.True(Printed("listening on"), Text);
            }

            public string Text { get { lock (printed) return printed.ToString(); } }

            /// <summary>Whether the server prints the text within a few seconds.</summary>
            public bool Printed(string text)
            {
                // Up to 100 polls 100 ms apart, about 10 s; the check after the loop covers the
                // last sleep.
                for (int i = 0; i < 100 && !Text.Contains(text); i++) Thread.Sleep(100);
                return Text.Contains(text);
            }

            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}
