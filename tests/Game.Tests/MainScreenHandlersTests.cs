/*
 * Drives the main screen as a new player. The first class starts a separate game process per test
 * through GameRun, each with a fresh data folder. It splits the printed screen dumps at the game's
 * answer to "--" and checks each part. The other classes share the one in-process game of the
 * "in-process game" collection and call engine types directly. Their state carries over between
 * tests, so each first gets back to a known screen.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.SaveLoad;
using EasyMobile;
using Resources.Scripts.Server.Analytics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The main screen's own handlers (story picker, story pass, priced quest, settings, help, bonuses, tutorial, Back),
    /// run from the start as a new player does. "--" is no command: its answer splits the output into parts.
    /// </summary>
    public class MainScreenHandlersTests
    {
        /// <summary>
        /// Skips the tutorial and answers No to the first question; every test here starts with
        /// these two commands.
        /// </summary>
        private static readonly string[] NewPlayer = { "click SkipLearningButton", "click ButtonNo/Text" };

        /// <summary>
        /// parts[0] is everything before the first "--", and each later part holds what followed
        /// the next marker.
        /// </summary>
        private static string[] Parts(GameRun game) => game.Output.Split("unknown command: --");

        /// <summary>
        /// Each call makes a new GameRun, so a new empty data folder; any "Exception" the game
        /// writes to stderr fails the test.
        /// </summary>
        private static GameRun Play(params string[] commands)
        {
            var game = new GameRun().Play(NewPlayer.Concat(commands).ToArray());
            Assert.DoesNotContain("Exception", game.Errors);
            return game;
        }

        [Fact]
        public void PickerShowsARegionPerGenreAndATileShowsItsStoryAndClosesThePicker()
        {
            // A single process: the picker is dumped, then one tile of the second region is
            // clicked and the screen is dumped again.
            var parts = Parts(Play("click ButtonScenarioPicker", "screen", "--",
                "click ScenarioRegion(Clone)#2/Body/PickScenarioElement(Clone)/Image", "screen"));
            foreach (var genre in new[] { "Приключения", "Фантастика", "История", "Мистика и ужасы" })
                Assert.Contains("/Header/Text: " + genre, parts[0]);
            // Counts tile image lines: the name, an optional "#" with one digit, then "/Image" and
            // a newline, 8 in all across the regions.
            Assert.Equal(8, Regex.Matches(parts[0], @"PickScenarioElement\(Clone\)(#\d)?/Image\n").Count);
            Assert.Contains("ScenarioName: ПЛАНЕТА АНУНАК", parts[1]);
            // Picking a tile must also close the picker.
            Assert.DoesNotContain("ScenarioPicker(Clone)", parts[1]);
        }

        [Fact]
        public void LockedStoryOpensItsInfoAndItsPassIsRefusedWithTooLittleEssence()
        {
            // The default story is locked for a new player; opening its pass and confirming is
            // refused.
            var parts = Parts(Play("click BackgroundImage", "screen", "--", "click ButtonOpenScenario", "click ButtonYes/Text", "screen"));
            Assert.Contains("CanvasInfo/PanelInfo/Panel/TextInfo: Жанр - <b>приключения, вестерн</b>", parts[0]);
            Assert.Contains("ButtonOpenScenario/Text: Получить пропуск за 350", parts[0]);
            // With a balance of 0 the 350 pass cannot be paid, so the lock panel keeps showing
            // 350.
            Assert.Contains("MessageText: Недостаточно эссенции", parts[1]);
            Assert.Contains("CanvasMain/ScenarioLockPanel/Panel/Text: 350", parts[1]);
            Assert.Contains("MoneyText: x 0", parts[1]);
        }

        [Fact]
        public void BonusesGiveOnceAndPayForAPricedQuestThatStaysBoughtAfterRestart()
        {
            // Story -1's quest list, then quest #7 is priced at 50 and refused. The two bonus
            // flows follow, then the purchase question and its Yes, then one more click on the
            // bought quest.
            var game = Play("call InterfaceControl.switchScenario -1", "click BackgroundImage", "click Quest(Clone)#7", "screen", "--",
                "call InterfaceControl.showLoveMessage", "click PanelText/Text 0", "click ButtonYes/Text", "click Award(Clone)",
                "click ButtonNewYearBonus", "click ButtonYes/Text", "screen", "--", "click Award(Clone)",
                "click Quest(Clone)#7", "screen", "--", "click ButtonYes/Text", "click Quest(Clone)#7", "screen");
            var parts = Parts(game);
            Assert.Contains("Quest(Clone)#7/MainPart/PaymentLockPanel/Text: 50", parts[0]);
            Assert.Contains("MessageText: Недостаточно эссенции для разблокировки квеста", parts[0]);
            Assert.Contains("OpenURL: https://vk.example/gamestudio", parts[1]);
            Assert.Contains("Award(Clone)/Panel/TextDescription: С новым годом! :)", parts[1]);
            // The balance before buying; after paying 50 it must read 60 (110 − 50).
            Assert.Contains("MoneyText: x 110", parts[1]);
            Assert.Contains("PanelText/Text: Вы хотите купить квест за 50 эссенций?", parts[2]);
            Assert.DoesNotContain("PaymentLockPanel", parts[3]);
            Assert.Contains("MoneyText: x 60", parts[3]);
            // Bought but still refused at this point, so a bought quest can still show this
            // message.
            Assert.Contains("MessageText: Квест заблокирован", parts[3]);

            // The same GameRun, so a restart on the saved data; repeating the bonus steps must not
            // give anything again.
            game.Play("call InterfaceControl.showLoveMessage", "click ButtonYes/Text", "call InterfaceControl.switchScenario -1",
                "click BackgroundImage", "screen");
            // The balance is still 60 after the restart, so the purchase and both bonuses were
            // saved.
            Assert.Contains("MoneyText: x 60", game.Output);
            Assert.Contains("Quest(Clone)#7/MainPart/TextName: Кира в тот день (Бонус)", game.Output);
            Assert.DoesNotContain("PaymentLockPanel", game.Output);
            Assert.DoesNotContain("Award(Clone)", game.Output);
            Assert.DoesNotContain("ButtonNewYearBonus", game.Output);
        }

        [Fact]
        public void SettingsAreSavedFromTheSlidersAndToggleAndRestoredAtTheNextStart()
        {
            // One click on the toggle turns it off; the second Play below is a restart that reads
            // the saved values.
            var game = Play("click Settings", "drag SliderMusicVolume 0.8", "drag SliderSoundsVolume 0.15", "click ToggleShowRatingChanges");
            game.Play("click Settings", "screen", "call MusicControl.getMusicVolume", "call MusicControl.getEffectsVolume");
            // Slider values are dumped with two decimals.
            Assert.Contains("[slider] CanvasMain/PanelSettings/SliderMusicVolume: 0.80", game.Output);
            Assert.Contains("[slider] CanvasMain/PanelSettings/SliderSoundsVolume: 0.15", game.Output);
            Assert.Contains("[toggle] CanvasMain/PanelSettings/ToggleShowRatingChanges: off", game.Output);
            // The two getter calls are the last commands, so their printed values end the output;
            // \r is removed so Windows line endings still match.
            Assert.EndsWith("\n0.8\n0.15\n", game.Output.Replace("\r", ""));
        }

        [Fact]
        public void HelpToastsShowAndTheTutorialReplaysThroughAllItsTips()
        {
            // The tutorial's buttons in turn: "Next", or the highlighted element when the tip waits for it.
            var tips = "N T N T T N N N N N N N T N N".Split(' ').Select(b => b == "N" ? "click ButtonNextTip" : "click ButtonTip");
            // parts[0] holds help toast 2, parts[1] the tutorial started from help 5, parts[2] the
            // last tip before its click, parts[3] the screen after it.
            var parts = Parts(Play(new[] { "call InterfaceControl.showHelpMessage 2", "screen", "--",
                "click Settings", "call InterfaceControl.showHelpMessage 5", "click ButtonYes/Text", "screen", "--" }
                .Concat(tips.Take(14)).Concat(new[] { "screen", "--", tips.Last(), "screen" }).ToArray()));
            Assert.Contains("MessageText: Общее количество очков", parts[0]);
            Assert.Contains("TipsPanel(Clone)/Text: Добро пожаловать", parts[1]);
            // Only the first 14 buttons have been clicked here, so the final tip's button shows.
            Assert.Contains("TipsPanel(Clone)/ButtonNextTip/Text: Начать свою историю!", parts[2]);
            // After the 15th button the tutorial is gone and the main screen of the default story
            // is back, with the authorization panel open.
            Assert.DoesNotContain("TipsPanel", parts[3]);
            Assert.Contains("ScenarioName: ПЛАНЕТА АНУНАК", parts[3]);
            Assert.Contains("PanelTitle/Text: Авторизация", parts[3]);
        }

        [Fact]
        public void BackClosesSettingsThenPickerThenInfoThenQuestListThenQuitsOnYes()
        {
            // Info, picker and settings are opened on top of each other. Then each Escape or
            // BackButton must close only the top one, until the exit question and its Yes.
            var parts = Parts(Play("call InterfaceControl.switchScenario 1", "click ButtonInfo", "click ButtonScenarioPicker", "click Settings",
                "key Escape", "screen", "--", "click BackButton", "screen", "--", "key Escape", "screen", "--", "click BackgroundImage",
                "key Escape", "screen", "--", "key Escape", "screen", "--", "click ButtonYes/Text", "screen"));
            // The first Escape closes only the settings.
            Assert.DoesNotContain("PanelSettings/PanelAccount", parts[0]);
            Assert.Contains("ScenarioPicker(Clone)", parts[0]);
            Assert.DoesNotContain("ScenarioPicker(Clone)", parts[1]);
            Assert.Contains("CanvasInfo/ButtonOpenScenario", parts[1]);
            Assert.DoesNotContain("CanvasInfo", parts[2]);
            // The quest list opened from the background closes on Escape.
            Assert.DoesNotContain("PanelQuest", parts[3]);
            Assert.Contains("ScenarioName: ПЛАНЕТА АНУНАК", parts[3]);
            Assert.Contains("PanelText/Text: Вы уверены, что хотите выйти?", parts[4]);
            // After Yes the game has quit, so the last "screen" prints nothing.
            Assert.Equal("", parts[5].Trim());
        }
    }

    // The Back key held for several frames, in the game started in this process: it goes back once.
    [Collection("in-process game")]
    public class BackHeldTests
    {
        private const string Exit = "Вы уверены, что хотите выйти?";
        private readonly InProcessGame game;

        /// <summary>
        /// xUnit passes in the collection's single InProcessGame.
        /// </summary>
        public BackHeldTests(InProcessGame game) => this.game = game;

        [Fact]
        public void BackHeldClosesTheSettingsOnly()
        {
            // From what the other tests left, single presses back to the exit question; "Отмена", then the settings.
            var screen = game.Play("click SkipLearningButton", "click ButtonNo/Text");
            // Up to six single presses, stopping at the exit question, whatever screen the other
            // tests left open.
            for (var i = 0; i < 6 && !screen.Contains(Exit); i++)
                screen = game.Play("key Escape", "screen");
            // No closes the question, then the settings open, so the held key has one panel to
            // close.
            game.Play("click ButtonNo/Text", "click Settings");
            // Three frames run directly with Escape held, instead of three separate key commands.
            for (var i = 0; i < 3; i++)
            {
                PlayerLoop.HoldKey(KeyCode.Escape);
                PlayerLoop.RunFrame();
            }
            screen = game.Play("screen");
            // Settings closed and no exit question: the held key counted as one press.
            Assert.DoesNotContain("PanelSettings/PanelAccount", screen);
            Assert.DoesNotContain(Exit, screen);
        }
    }

    [Collection("in-process game")]
    public class StoryPassTests
    {
        private readonly InProcessGame game;

        public StoryPassTests(InProcessGame game) => this.game = game;

        /// <summary>
        /// Reads the balance from a fresh screen dump; int.Parse throws if the MoneyText line is
        /// missing.
        /// </summary>
        private int Money() => int.Parse(Regex.Match(game.Play("screen"), @"CanvasMain/MoneyText: x (\d+)").Groups[1].Value);

        [Fact]
        public void PassBoughtForEssenceUnlocksTheStoryAndIsKeptAfterRestart()
        {
            game.Play("click SkipLearningButton", "click ButtonNo/Text");
            // Completes an in-app purchase directly, without the store; the expected balance is
            // the one read after it minus the 350 pass price.
            InAppPurchasing.CompletePurchaseForTest("money3");
            var money = Money() - 350;
            // Picks the first tile of the first region, opens its info and buys the pass with
            // essence.
            var screen = game.Play("click Award(Clone)", "click ButtonScenarioPicker", "click ScenarioRegion(Clone)#1/Body/PickScenarioElement(Clone)#1/Image",
                "click ButtonInfo", "click ButtonOpenScenario", "click ButtonYes/Text", "screen");
            Assert.Contains("MessageText: Пропуск получен!", screen);
            Assert.Contains("CanvasInfo/ButtonOpenScenario/Text: Играть", screen);
            Assert.DoesNotContain("ScenarioLockPanel", screen);
            Assert.Equal(money, Money());

            // A separate process with its own folder, seeded with the in-process game's save and
            // prefs files, stands for a restart.
            var restart = new GameRun();
            foreach (var file in new[] { "QM_GAME_DATA.dat", "PlayerPrefs.json" })
                File.Copy(Path.Combine(System.Environment.GetEnvironmentVariable("QUEST_DATA_DIR"), file), Path.Combine(restart.DataDir, file));
            restart.Play("screen", "click ButtonInfo", "screen");
            // The story bought in the shared game is the current one after the restart, and its
            // pass is kept.
            Assert.Contains("ScenarioName: ПОСЛЕДНИЙ КОНФЕДЕРАТ", restart.Output);
            Assert.DoesNotContain("ScenarioLockPanel", restart.Output);
            Assert.Contains("CanvasInfo/ButtonOpenScenario/Text: Играть", restart.Output);
            Assert.Contains("MoneyText: x " + money, restart.Output);
        }
    }

    // The dialog box as the screens call it, in the game started in this process.
    [Collection("in-process game")]
    public class DialogBoxTests
    {
        /// <summary>
        /// Path prefix of the dialog box's Yes button; its Image child holds the icon.
        /// </summary>
        private const string Box = "CanvasDialogBox(Clone)/Panel/Panel/PanelButtons/ButtonYes/";
        private readonly InProcessGame game;

        public DialogBoxTests(InProcessGame game) => this.game = game;

        private void Show(DialogBoxImageEnum image)
        {
            // Runs showDialog through the player loop with no target object, then lets 0.1 s pass
            // so the dialog appears.
            PlayerLoop.Invoke(null, () => MessageControl.showDialog("Иконка", "", null, image));
            game.Play("wait 0.1");
        }

        [Fact]
        public void AGoldIconIsPlacedOnceAndLeavesWithItsDialogAndADialogOpenedFromOkStaysOpen()
        {
            // Gold ink is switched on for the two INK dialogs.
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_INK, true);
            Show(DialogBoxImageEnum.INK);
            Show(DialogBoxImageEnum.INK);
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_INK, false);
            var icon = GameObject.Find(Box + "Image").transform;
            // Two INK dialogs shown in turn still leave one icon on the button image, not two.
            Assert.Equal(1, icon.childCount);
            Show(DialogBoxImageEnum.MONEY);
            // A MONEY dialog with gold ink off removes the gold icon.
            Assert.Equal(0, icon.childCount);

            // The first box's OK callback opens a second box; after the click the second must be
            // showing.
            PlayerLoop.Invoke(null, () => MessageControl.showMessageBox("Первое", "", () => MessageControl.showMessageBox("Второе", "")));
            Assert.Contains("PanelTitle/Text: Второе", game.Play("click " + Box + "Text", "screen"));
            // Closes the second box so the shared game is not left with a dialog open.
            game.Play("click " + Box + "Text");
        }
    }
}
