/*
 * Drives the game through GameRun command scripts (click, wait, screen, call, focus, notify, type,
 * quit) and checks the printed screens, the error output and the files left on disk. The tests
 * cover signing in with a cloud save, local notification gifts and the prequel quest. A second
 * Play on the same GameRun serves as a later start of the game on the same data directory, so it
 * sees what the earlier run saved or deleted.
 */
using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>Sign-in with cloud save, local notifications, the prequel quest.</summary>
    public class AccountNotificationsPrequelTests
    {
        // A new player skips the tutorial and answers the sign-in offer that follows it.
        private static readonly string[] SignedIn = { "click SkipLearningButton", "click ButtonYes/Text", "wait 1" };
        /// <summary>
        /// SignedIn ends with a wait so that the sign-in, which the game services stub answers a
        /// frame later, is done before the next steps; Local refuses the offer and has no such
        /// wait.
        /// </summary>
        private static readonly string[] Local = { "click SkipLearningButton", "click ButtonNo/Text" };

        /// <summary>
        /// Returns a new array, so the shared SignedIn and Local sequences stay unchanged between
        /// tests.
        /// </summary>
        private static string[] Then(string[] start, params string[] more) => [.. start, .. more];

        /// <summary>
        /// This is where the game services stub writes the save named QM_SAVE_DATA, under the run's
        /// data directory.
        /// </summary>
        private static string CloudSave(GameRun game) => Path.Combine(game.DataDir, "SavedGames", "QM_SAVE_DATA");

        [Fact]
        public void SigningInSavesToTheCloudWhichTheNextStartLoadsAndSigningOutWithDeleteRemovesIt()
        {
            // First run: sign in, take the New Year bonus and its award, then open the settings so
            // that the account panel shows the local user's name. By the time the run quits, the
            // save file must exist.
            var game = new GameRun().Play(Then(SignedIn, "click ButtonNewYearBonus", "click ButtonYes/Text", "click Award(Clone)",
                "click Settings", "screen", "call InterfaceControl.showLoveMessage", "quit"));
            Assert.Contains("PanelAccount/Text: " + Environment.UserName, game.Output);
            Assert.True(File.Exists(CloudSave(game)));

            // Second start: the cloud save must load without an error title, the bonus must not be
            // offered again, and the money must be the 110 earned before.
            game.Play("wait 1", "screen", "quit");
            Assert.DoesNotContain("PanelTitle/Text: Ошибка", game.Output);
            Assert.DoesNotContain("ButtonNewYearBonus", game.Output);
            Assert.Contains("CanvasMain/MoneyText: x 110", game.Output);

            // Third start: the account button followed by Yes and then No signs out with the save
            // deleted, as the test name says, so the panel shows no bound account and the file is
            // gone.
            game.Play("wait 1", "call AuthenticationControl.accountButtonClick",
                "click ButtonYes/Text", "click ButtonNo/Text", "wait 1", "click Settings", "screen", "quit");
            Assert.Contains("PanelAccount/Text: Аккаунт не привязан", game.Output);
            Assert.False(File.Exists(CloudSave(game)));
            Assert.DoesNotContain("Exception", game.Errors);
        }

        // With a local save loaded, signing in to an account that holds a save asks which one to keep.
        [Theory]
        [InlineData("ButtonYes/Text", "x 30")] // Загрузить: the account's save
        [InlineData("ButtonNo/Text", "x 0")] // Перезаписать: the local progress replaces it
        public void SigningInWithBothSavesKeepsTheChosenOne(string choice, string money)
        {
            var game = new GameRun().Play(Then(SignedIn, "call InterfaceControl.showLoveMessage",
                "call AuthenticationControl.accountButtonClick", "click ButtonYes/Text", "click ButtonYes/Text",
                "click SkipLearningButton", "click ButtonYes/Text", "wait 1", "screen", "click " + choice, "wait 1", "quit"));
            // The screen step runs while the keep-which-save question is still open, so the
            // loading title must be showing at that moment.
            Assert.Contains("Title/Text: Загрузка", game.Output);
            // A further start shows which save was kept, through the money it holds.
            game.Play("wait 1", "screen", "quit");
            Assert.Contains("CanvasMain/MoneyText: " + money, game.Output);
        }

        [Fact]
        public void LosingFocusSchedulesTheGiftsGainingFocusCancelsThemAndOpeningOneGivesItsEssence()
        {
            // The first focus loss schedules the gifts and the focus gain cancels them, so the
            // first notify finds nothing pending. A second focus loss schedules them again, and
            // the next notify opens the one due first, worth 50 essence.
            var game = new GameRun().Play(Then(Local, "focus false", "focus true", "notify", "focus false", "notify", "screen"));
            Assert.Contains("notify: no pending notification", game.Output);
            Assert.Contains("Award(Clone)/Panel/TextDescription: С возвращением!", game.Output);
            Assert.Contains("CanvasMain/MoneyText: x 50", game.Output);
        }

        // Opened while the account's (empty) save loads, the gift is stacked and given once loading ends.
        [Fact]
        public void AGiftOpenedWhileSigningInIsGivenAfterTheLoad()
        {
            // The notify comes after accepting the sign-in but before the wait in which the
            // account's save finishes loading. The gift must therefore be held until then, and the
            // cloud save file exists afterwards.
            var game = new GameRun().Play(Then(Local, "focus false", "call AuthenticationControl.accountButtonClick",
                "click ButtonYes/Text", "notify", "wait 1", "screen", "quit"));
            Assert.Contains("Award(Clone)/Panel/TextDescription: Приятной игры!", game.Output);
            Assert.Contains("CanvasMain/MoneyText: x 50", game.Output);
            Assert.True(File.Exists(CloudSave(game)));
        }

        [Fact]
        public void ThePrequelQuestIsRefusedWithoutEssenceAndOtherwiseRunsToItsEndAndSetsTheNick()
        {
            // The quest sends the player's info to this local test server, which is disposed at
            // the end of the test.
            using var server = new GameServerTests.Server();
            // The first offer is accepted while the player lacks essence and is refused.
            // showLoveMessage comes before the second offer, after which the quest starts, takes a
            // typed name and is clicked through to its end.
            var game = new GameRun { ServerUrl = server.Url }.Play(Then(Local, "call InterfaceControl.showOfferRepeatPreQuest", "click ButtonYes/Text", "screen",
                "call InterfaceControl.showLoveMessage", "call InterfaceControl.showOfferRepeatPreQuest", "click ButtonYes/Text",
                "wait 3", "call TextAnimationControl.blackPanelClicked", "wait 2", "screen",
                "click ActionButton_0(Clone)", "click ActionButton_0(Clone)", "type TextPlayerName Aragorn", "click Panel/Button", "screen",
                "click ActionButton_0(Clone)", "click ActionButton_0(Clone)", "click ActionButton_0(Clone)#1", "click ActionButton_0(Clone)#3",
                "click ActionButton_0(Clone)#2", "screen", "click ActionButton_0(Clone)", "wait 1", "screen", "quit"));
            Assert.Contains("MessageText: Недостаточно эссенции", game.Output);
            Assert.Contains("TextPanel/StartingText: Тьма.", game.Output);
            Assert.Contains("образуя собой надпись: \"Aragorn\"", game.Output);
            Assert.Contains("ActionButton_0(Clone)/Text: Закончить квест", game.Output);
            Assert.Contains("CanvasMain/PlayerNickText: Aragorn", game.Output); // the main screen is hidden during the quest
            Assert.Contains("[button] CanvasMain/IconAward(Clone)", game.Output);
            // server.Text is the failure message, so a failing check shows everything the server
            // printed.
            Assert.True(server.Printed("start_quest_userinfo username=Aragorn image_id=32 gender=2"), server.Text);
            Assert.DoesNotContain("click:", game.Output);
            Assert.DoesNotContain("Exception", game.Errors);

            // A fresh start must keep the nick that the quest set.
            game.Play("screen", "quit");
            Assert.Contains("CanvasMain/PlayerNickText: Aragorn", game.Output);
        }
    }
}
