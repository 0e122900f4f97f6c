/*
 * Starts a fresh game, checks the first screens and scenario names a new player sees, then plays
 * the same GameRun again after quit to check the saved game loads.
 */
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewPlayerSeesMainScreenAndTheSavedGameLoadsOnNextStart()
        {
            var game = new GameRun().Play("screen", "wait 2", "screen", "call InterfaceControl.switchScenario 1", "screen",
                "call InterfaceControl.showLoveMessage", "quit");
            Assert.DoesNotContain("Exception", game.Errors);
            Assert.Contains("CanvasMain/PanelChoose/ScenarioName: ПОСЛЕДНИЙ КОНФЕДЕРАТ", game.Output);
            Assert.Contains("CanvasMain/PanelChoose/AutorName: автор: Виктор (Север)", game.Output);
            Assert.Contains("CanvasMain/IncText: 5/5", game.Output);
            Assert.Contains("CanvasMain/MoneyText: x 0", game.Output);
            Assert.Contains("TipsPanel(Clone)/Text: Добро пожаловать", game.Output);
            Assert.Contains("ScenarioName: ПЛАНЕТА АНУНАК", game.Output);

            // After quit this run reads the save, which now shows 30 essence where the first run's
            // screens showed 0.
            game.Play("screen", "quit");
            Assert.Contains("CanvasMain/MoneyText: x 30", game.Output);
        }
    }
}
