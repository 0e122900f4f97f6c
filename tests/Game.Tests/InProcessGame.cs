using System;
using System.IO;
using Example;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game started once in the test process, for the tests that must call into it themselves; the engine's
    /// state is static, so there is one such game per process, shared by the tests of this collection in turn.
    /// </summary>
    public sealed class InProcessGame
    {
        private readonly StringWriter output = new StringWriter();
        public readonly Host Host;

        public InProcessGame()
        {
            Environment.SetEnvironmentVariable("QUEST_DATA_DIR", Directory.CreateTempSubdirectory("quest-game-").FullName);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameRun.NoServer);
            Host = new Host(output);
        }

        /// <summary>Runs the commands and gives back what they printed.</summary>
        public string Play(params string[] commands)
        {
            output.GetStringBuilder().Clear();
            foreach (var command in commands)
                Host.Execute(command);
            return output.ToString();
        }
    }

    [CollectionDefinition("in-process game")]
    public class InProcessGameCollection : ICollectionFixture<InProcessGame>
    {
    }
}
