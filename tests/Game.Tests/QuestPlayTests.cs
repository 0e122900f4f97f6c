/*
 * Plays the first two quests of ПЛАНЕТА АНУНАК in separate game processes, each built from
 * concatenated command arrays and checked against the printed dumps. Run flattens the arrays,
 * starts a fresh GameRun and fails on any "Exception" in stderr. A second Play on the same run is
 * a restart on the saved data. ConditionChecker and ScoreCalculator are also called directly. The
 * last test adds a made-up step to the MQR of the shared in-process game.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.GameObjects.Rating;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.MiniQuest.Structure;
using Assets.Resources.Scripts.SaveLoad;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Playing a quest of the first free story, ПЛАНЕТА АНУНАК, as a new player does.</summary>
    public class QuestPlayTests
    {
        // From a new player's main screen to the first step of "Орбита".
        private static readonly string[] StartOrbita =
        {
            "click SkipLearningButton", "click ButtonNo/Text", "call InterfaceControl.switchScenario 1", "click BackgroundImage",
            "click Quest(Clone)#1", "click Quest(Clone)#1", "click ButtonYes/Text", "wait 1"
        };

        // Answers by button number on the screen (0: the only one); MQR ignores clicks for 0.25 s after a step loads.
        private static string[] Answer(params int[] buttons) =>
            buttons.SelectMany(b => new[] { "wait 0.3", b == 0 ? "click ActionButton_0(Clone)" : "click ActionButton_0(Clone)#" + b }).ToArray();

        /// <summary>
        /// Starts the second quest of the list, named Место крушения in the rating test; like
        /// Орбита it takes two clicks and a Yes.
        /// </summary>
        private static readonly string[] StartCrashSite = { "click Quest(Clone)#2", "click Quest(Clone)#2", "click ButtonYes/Text", "wait 1" };
        /// <summary>
        /// At a quest's end: Yes, a 5-star rating, then takes the award.
        /// </summary>
        private static readonly string[] RateAndTakeAward = { "wait 1", "click ButtonYes/Text", "wait 1", "click ButtonStar5", "wait 1", "click Award(Clone)" };

        private static string[] Play(params string[][] parts) => parts.SelectMany(p => p).ToArray();

        private static GameRun Run(params string[][] parts)
        {
            var game = new GameRun().Play(Play(parts));
            Assert.DoesNotContain("Exception", game.Errors);
            return game;
        }

        /// <summary>
        /// Text from the last occurrence of the marker to the end; throws if the marker is absent.
        /// </summary>
        private static string After(string output, string marker) => output.Substring(output.LastIndexOf(marker));

        [Fact]
        public void NewPlayerPassesOrbitaGetsScoreAndAwardAndTheNextQuestOpens()
        {
            // Answers 2, 0, 0, 2, 0 pass Орбита on the first try.
            var game = Run(StartOrbita, new[] { "screen" }, Answer(2), new[] { "screen" }, Answer(0, 0, 2, 0),
                new[] { "wait 1", "screen", "click ButtonYes/Text", "wait 1", "click ButtonStar5", "wait 1", "screen" }, StartCrashSite, new[] { "screen" });
            Assert.Contains("Лейтенант Zenbevo, срочно на мостик!", game.Output);
            Assert.Contains("Text: Сразу идти в ангар", game.Output);
            // An answer shown only on other paths is never offered here.
            Assert.DoesNotContain("Подключить к сканеру две батареи", game.Output);
            Assert.Contains("Вы прошли квест с первого раза и получаете 225 очков из 225", game.Output);
            Assert.Contains("Award(Clone)/Panel/TextDescription: За успешное прохождение квеста!", game.Output);
            // The expected counters after the pass: 225 score and a balance of 10.
            Assert.Contains("CanvasMain/IncText: 4/5", game.Output);
            Assert.Contains("CanvasMain/MoneyText: x 10", game.Output);
            Assert.Contains("CanvasMain/ScoreText: 225", game.Output);
            Assert.Contains("Quest(Clone)#1/MainPart/TextScore: 225", game.Output);
            // After the award, Место крушения has started with its opening text.
            Assert.Contains("Обломки «Селены» дымятся", After(game.Output, "Award(Clone)"));
        }

        [Fact]
        public void ItemsShowAndCarryOverAndTheEyeLooksAheadAndReturns()
        {
            // Answers 1, 1 lead to the step with items; Орбита is then passed by 1, 0, 0, 3, 0. In
            // Место крушения the eye of answer #1 is used and confirmed, then [Вернуться назад] is
            // clicked.
            var game = Run(StartOrbita, Answer(1, 1), new[] { "screen" }, Answer(1, 0, 0, 3, 0), RateAndTakeAward, StartCrashSite, Answer(1),
                new[] { "click ActionButton_0(Clone)#1/EyeImage", "click ButtonYes/Text", "wait 0.3", "screen", "click ActionButton_0(Clone)", "wait 0.3", "screen" });
            // Only the output before the first "Журнал оживает", that is Орбита's second step;
            // Substring throws if the text is missing.
            var orbitaStep2 = game.Output.Substring(0, game.Output.IndexOf("Журнал оживает"));
            Assert.Contains("PanelItems/Item_0(Clone)#1/Text: батарея 2 шт", orbitaStep2);
            Assert.Contains("PanelItems/Item_0(Clone)#2/Text: ключ-карта ", orbitaStep2);
            Assert.Contains("Text: Подключить к сканеру две батареи", orbitaStep2);
            Assert.Contains("Text: [Вернуться назад]", game.Output);
            var back = After(game.Output, "[Вернуться назад]");
            Assert.Contains("Бортовой журнал обесточен", back);
            // Items from Орбита carry over into Место крушения.
            Assert.Contains("Item_0(Clone)/Text: батарея 2 шт", back);
            Assert.Contains("Text: Подключить к журналу батарею", back);
            // The eye counter reads 4 after one use.
            Assert.Contains("CanvasMiniQuest/eyesText: 4", back);
            // Coming back from the preview shows no message.
            Assert.DoesNotContain("MessageText", back);
        }

        [Fact]
        public void FailedEndOffersToContinueFromTheLastFork()
        {
            // Not passed and no essence: an ad, free; passed: 2 essence.
            var game = Run(StartOrbita, Answer(2, 0, 0, 1, 0), new[] { "screen", "click ButtonYes/Text", "wait 0.3", "screen" }, Answer(2, 0), RateAndTakeAward,
                new[] { "click Quest(Clone)#1", "click ButtonYes/Text", "wait 1" }, Answer(2, 0, 0, 1, 0),
                new[] { "screen", "click ButtonYes/Text" }, Answer(2, 0), new[] { "wait 1", "screen" });
            // The first failure, with no essence, offers an ad to continue from the last fork.
            Assert.Contains("посмотреть рекламу, чтобы продолжить квест с последней развилки", game.Output);
            // After the ad choice, the fork's answer is offered again.
            Assert.Contains("Text: Прорываться сквозь грозу", After(game.Output, "Text: Посмотреть"));
            // The second failure, after a pass, offers the continue for 2 essence.
            Assert.Contains("с последней развилки за <color=#22179e><b>2</b></color> эссенции", game.Output);
            // The newline in the expected text requires the two lines to be adjacent in the final
            // dump.
            Assert.Contains("CanvasMain/ScoreText: 225\nCanvasMain/MoneyText: x 8", game.Output);
        }

        [Fact]
        public void BackPausesTheQuestAndItResumesAtTheSameStepAfterARestart()
        {
            // Back asks "В меню", Yes leaves to the main screen, then the game quits with the
            // quest paused.
            var game = Run(StartOrbita, Answer(1, 1), new[] { "click ButtonBack", "screen", "click ButtonYes/Text", "wait 1", "screen", "quit" });
            Assert.Contains("PanelTitle/Text: В меню", game.Output);
            Assert.Contains("CanvasMain/IncText: 4/5", game.Output);
            // The restart resumes at the paused step with its items; answer #2 moves on and the
            // game quits from inside the quest.
            game.Play("wait 1", "screen", "wait 0.3", "click ActionButton_0(Clone)#2", "wait 0.3", "quit");
            Assert.Contains("Мостик «Гермеса» залит синим светом", game.Output);
            Assert.Contains("Item_0(Clone)#1/Text: батарея 2 шт", game.Output);
            // Quitting inside the quest keeps its progress too.
            game.Play("wait 1", "screen");
            // The third run opens at the step reached before quitting.
            Assert.Contains("Посадочный бот стоит в ангаре", game.Output);
            Assert.Contains("Text: Открыть люк ключ-картой", game.Output);
        }

        [Fact]
        public void ABookmarkIsOfferedWhenTheQuestStartsAgain()
        {
            // Bookmarks the step after answer 2 and finishes the quest. No declines at the end,
            // then Орбита is opened again and the bookmark is taken.
            var game = Run(StartOrbita, Answer(2), new[] { "click panelBookmarkArea", "click ButtonYes/Text" }, Answer(0, 0, 1, 0),
                new[] { "click ButtonNo/Text", "wait 1", "click Quest(Clone)#1", "screen", "click ButtonYes/Text", "wait 1", "screen" });
            Assert.Contains("Вы хотите начать прохождение с нее?", game.Output);
            // Only the output after the bookmark dialog, so the step text comes from the resumed
            // quest.
            var resumed = After(game.Output, "PanelTitle/Text: Закладка");
            Assert.Contains("Мостик «Гермеса» залит синим светом", resumed);
            Assert.Contains("CanvasMiniQuest/bookmarksText: 2", resumed);
        }

        /// <summary>
        /// Four decreases take the size from 45 to 37, so each lowers it by 2.
        /// </summary>
        [Fact]
        public void TheQuestScreensPagesTextSizeAndStyleWork()
        {
            // Step 2 is three pages long at the new player's size 45, two at 37.
            var game = Run(StartOrbita, Answer(2), new[]
            {
                "click NextPage", "screen", "click PrevPage", "call QuestTextSizeSetting.fontSizeDecreased",
                "call QuestTextSizeSetting.fontSizeDecreased", "call QuestTextSizeSetting.fontSizeDecreased", "call QuestTextSizeSetting.fontSizeDecreased",
                "click NextPage", "screen", "click PrevPage", "click PrevPage", "screen",
                "call QuestStyleSetting.changeStyleClicked", "screen"
            });
            // One part per dump: screens[1] is page 2 of 3, screens[2] the last of two pages at
            // size 37, screens[3] page 1, screens[4] the changed style.
            var screens = game.Output.Split("Description Text: ");
            Assert.Contains("[button] CanvasMiniQuest/NextPage", screens[1]);
            // At size 37 the second page is the last, so NextPage is off.
            Assert.Contains("[button off] CanvasMiniQuest/NextPage", screens[2]);
            Assert.StartsWith("\tМостик «Гермеса»", screens[2]);
            // The second PrevPage has no earlier page, and the first page stays shown.
            Assert.StartsWith("\tСирена будит вас", screens[3]);
            Assert.Contains("buttonsScroll/ActionButton_1(Clone)/Text: Сразу идти в ангар", screens[4]);
        }

        [Fact]
        public void APassWithAHighScoreOffersToRateTheGame()
        {
            // A live server so the rating event can be checked.
            using var server = new GameServerTests.Server();
            // Passes Орбита by the same path as the first test, then Место крушения by 2, 1, 0.
            // The rate offer is accepted, its award taken and the quest rated 4.
            var game = new GameRun { ServerUrl = server.Url }.Play(Play(StartOrbita, Answer(2, 0, 0, 2, 0), RateAndTakeAward, StartCrashSite,
                Answer(2, 1, 0), new[] { "wait 1", "click ButtonYes/Text", "wait 1", "screen", "click RateUs(Clone)/Panel/PanelButtons/ButtonYes/Text", "screen",
                    "click Award(Clone)", "click ButtonStar4", "wait 1", "screen" }));
            // Орбита's 225 plus 325 from Место крушения.
            Assert.Contains("CanvasMain/ScoreText: 550", game.Output);
            Assert.Contains("[button] CanvasMain/RateUs(Clone)/Panel/PanelButtons/ButtonYes/Text", game.Output);
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details", game.Output);
            // The rate offer's award of 30, shown before the pass award.
            Assert.Contains("CanvasMain/Award(Clone)/Panel/TextNumber: x 30", game.Output);
            // The rating window opens with the offer, and the pass award follows the rating.
            Assert.Contains("CanvasMain/Award(Clone)/Panel/TextDescription: За успешное прохождение квеста!", After(game.Output, "x 30"));
            // The 4-star rating reaches the server under the second quest's name.
            Assert.True(server.Printed("quest_rated questName=Место крушения rating=4"), server.Text);
        }

        /// <summary>
        /// One fixed state: steps 0, 1 and 3 seen, two батарея and one мачете held. Each case gives
        /// a condition string and whether its answer is offered.
        /// </summary>
        [Theory]
        [InlineData("S3", true)]
        [InlineData("I2", false)]
        [InlineData("I1:3", false)]
        [InlineData("!I2", true)]
        public void AnswerConditionsReadStepsAndItems(string condition, bool offered)
        {
            // Three item descriptions; ключ-карта is described but absent from the held items.
            var descriptions = new List<ItemObj>
            {
                new ItemObj("шт", "батарея", 0, 1, "false", "true", "false"),
                new ItemObj("шт", "ключ-карта", 0, 2, "true", "false", "false"),
                new ItemObj("шт", "мачете", 0, 3, "true", "true", "false")
            };
            var items = new List<ChangedItemObj> { new ChangedItemObj("батарея", 2), new ChangedItemObj("мачете", 1) };
            Assert.Equal(offered, ConditionChecker.checkCondition(condition, new List<int> { 0, 1, 3 }, items, descriptions));
        }

        /// <summary>
        /// With difficulty 2, the score falls from 200 at one attempt to 160 at three; eleven
        /// attempts at difficulty 3 give 30.
        /// </summary>
        [Theory]
        [InlineData(1, 2, 200)]
        [InlineData(3, 2, 160)]
        [InlineData(11, 3, 30)]
        public void ThePassScoreFallsWithAttempts(int attempts, int difficulty, int score)
        {
            Assert.Equal(score, ScoreCalculator.getScore(attempts, difficulty));
        }
    }

    // No shipped quest takes the last item away, so a step made here does, in the game started in this process.
    [Collection("in-process game")]
    public class QuestItemsTests
    {
        private readonly InProcessGame game;

        /// <summary>
        /// xUnit passes in the collection's single InProcessGame.
        /// </summary>
        public QuestItemsTests(InProcessGame game) => this.game = game;

        [Fact]
        public void TheItemsPanelEmptiesWhenTheLastItemIsTaken()
        {
            // Story ПЛАНЕТА АНУНАК, its first quest, and answer #1 after the 0.25 s click guard.
            game.Play("click SkipLearningButton", "click ButtonNo/Text", "click ButtonScenarioPicker",
                "click ScenarioRegion(Clone)#2/Body/PickScenarioElement(Clone)/Image", "click BackgroundImage",
                "click Quest(Clone)#1", "click Quest(Clone)#1", "click ButtonYes/Text", "wait 1", "wait 0.3", "click ActionButton_0(Clone)#1");
            var mqr = UnityEngine.Object.FindObjectOfType<MQR>();
            // A step whose only answer clears the held items and redraws the panel with the same
            // step.
            var step = new MiniStep(1).setDescription("Интендант забирает батареи.");
            step.addAnswer(1, "Отдать", null, items => { items.Clear(); mqr.updatePanel(step); });
            // Shown through the player loop on the MQR.
            PlayerLoop.Invoke(mqr, () => mqr.updatePanel(step));
            // Before the answer, the panel still lists the battery.
            Assert.Contains("PanelItems/Item_0(Clone)/Text: батарея 2 шт", game.Play("wait 0.1", "screen"));
            // After the click guard the answer empties the list, and no item row remains.
            Assert.DoesNotContain("PanelItems/Item_0", game.Play("wait 0.3", "click ActionButton_0(Clone)", "wait 0.1", "screen"));
            // Ends the quest as failed and leaves it, so the shared game returns to the main
            // screen.
            PlayerLoop.Invoke(mqr, () => mqr.endQuest(QuestEndState.FAILED));
            game.Play("wait 1", "key Escape");
            // The shared game is left with LAST_PLAYED_QUEST set to "false".
            PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_QUEST, "false");
        }
    }
}
