/*
 * Drives the game through scripted player steps and checks what it prints and records. ShopTests
 * starts a fresh GameRun per test, feeds it commands (clicks by object path, direct method calls,
 * key presses, waits, screen dumps) and searches the collected Output and Errors text.
 * ShopPurchaseTests instead shares one InProcessGame through an xUnit collection and reads game
 * state straight from the static controls, so money, prefs, ink and timer left by one of its tests
 * are seen by the next.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.GameObjects.Shop;
using Assets.Resources.Scripts.SaveLoad;
using EasyMobile;
using Resources.Scripts.Controls;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.GameObjects.InterfaceObjects;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shop, in-app purchases and ads, through the start program as a player uses them.
    public class ShopTests
    {
        /// <summary>
        /// Opening steps for a fresh player: skip the learning, then answer no to the prompt that
        /// follows; each ShopTests test puts these before its own commands.
        /// </summary>
        private static readonly string[] NewPlayer = { "click SkipLearningButton", "click ButtonNo/Text" };

        /// <summary>
        /// Counts literal occurrences; Regex.Escape keeps dots, brackets and parentheses in object
        /// paths from acting as pattern syntax.
        /// </summary>
        internal static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void InkIsBoughtForEssenceOnlyWhenThereIsEnoughAndTheTutorialRunsOnTheFirstVisitOnly()
        {
            // The tutorial gives 150 and buys 6 ink for 120: 30 is left, too little for 3 ink at 60.
            var game = new GameRun().Play(NewPlayer.Concat(new[] {
                "call InterfaceControl.openShop 2", "screen", "click Shop/TipsPanel(Clone)/SkipLearningButton",
                "click InkPanel/ShopItem(Clone)#6", "click ButtonYes/Text", "screen",
                "call ShopControl.buttonBackClicked", "call InterfaceControl.showLoveMessage",
                "call InterfaceControl.openShop 2", "click InkPanel/ShopItem(Clone)#6/BuyButton", "click ButtonYes/Text", "screen",
                "key Escape", "screen" }).ToArray());
            // Any exception text in the log fails the test even if every screen looks right.
            Assert.DoesNotContain("Exception", game.Errors);
            // Counted rather than checked with Contains: the welcome tip must appear exactly once
            // although the shop is opened twice, so the second visit skips the tutorial.
            Assert.Equal(1, Count(game.Output, "TipsPanel(Clone)/Text: Приветствуем Вас в нашем скромном магазине!"));
            Assert.Contains("Shop/Award(Clone)/Panel/TextNumber: x 150", game.Output);
            Assert.Contains("Shop/InkControl/Panel/InkPanel/ShopItem(Clone)#6/MainText: Чернила", game.Output);
            Assert.Contains("InkPanel/ShopItem(Clone)#6/BuyButton/Text: 60", game.Output);
            Assert.Contains("MessageText: Недостаточно эссенции для покупки", game.Output);
            Assert.Contains("[button] Shop/MoneyControl/Panel/MoneyPanel/ShopItem(Clone)#1", game.Output);
            Assert.Contains("MessageText: Поздравляем с покупкой!", game.Output);
            Assert.Contains("Shop/ShopMoneyText: x 0", game.Output);
            Assert.Contains("CanvasMain/IncText: 14/5", game.Output);

            // A further dump after Escape closed the shop checks that the main canvas still shows
            // the ink and essence reached in the shop.
            game.Play("screen");
            Assert.Contains("CanvasMain/IncText: 14/5", game.Output);
            Assert.Contains("CanvasMain/MoneyText: x 0", game.Output);
        }

        [Fact]
        public void RewardedAdGivesTenEssenceOnceThenTellsHowLongToWait()
        {
            // The ad is watched once, then a second attempt is made after reopening the award; one
            // second of waiting lets the countdown message tick.
            var game = new GameRun().Play(NewPlayer.Concat(new[] {
                "call InterfaceControl.openShop 1", "click Shop/TipsPanel(Clone)/SkipLearningButton", "click Award(Clone)",
                "click AdPanel/ShopItem(Clone)#1", "click ButtonYes/Text", "click ButtonYes/Text", "screen", "click Award(Clone)",
                "click AdPanel/ShopItem(Clone)#1/BuyButton", "click ButtonYes/Text", "wait 1", "screen" }).ToArray());
            Assert.DoesNotContain("Exception", game.Errors);
            Assert.Contains("Shop/AdControl/Panel/AdPanel/ShopItem(Clone)#1/BuyButton/Text: FREE", game.Output);
            Assert.Contains("Shop/Award(Clone)/Panel/TextDescription: За просмотр рекламы", game.Output);
            // Newlines appear escaped in Output, hence the doubled backslash; the alternatives
            // accept the countdown before or after the one-second wait moved it below 20 minutes.
            Assert.Matches(@"MessageText: Рекламу можно будет посмотреть через:\\n(20 мин 00|19 мин \d\d) сек", game.Output);
            // 30 essence on hand plus 10 for the single ad gives 40 on both dumps; a second reward
            // would have made the later one 50.
            Assert.Equal(2, Count(game.Output, "Shop/ShopMoneyText: x 40"));
        }

        [Fact]
        public void InAppPurchaseFailsAndGivesNothing()
        {
            // After the failed purchase, focus false and a wait let the game react to losing focus
            // before the test ends.
            var game = new GameRun().Play(NewPlayer.Concat(new[] {
                "call InterfaceControl.openShop 3", "click Shop/TipsPanel(Clone)/SkipLearningButton", "click Award(Clone)", "screen",
                "click MoneyPanel/ShopItem(Clone)#1/BuyButton", "wait 1", "screen",
                "focus false", "wait 1" }).ToArray());
            Assert.DoesNotContain("Exception", game.Errors);
            Assert.Contains("MoneyPanel/ShopItem(Clone)#1/MainText: 100 эссенций", game.Output);
            Assert.Contains("MoneyPanel/ShopItem(Clone)#6/BuyButton/Text: 1990 ₽", game.Output);
            Assert.DoesNotContain("25 эссенций", game.Output);
            // Essence stays at 30 on the dumps before and after the purchase attempt.
            Assert.Equal(2, Count(game.Output, "Shop/ShopMoneyText: x 30"));
            Assert.DoesNotContain("Award(Clone)", game.Output);
            // The failure reaches the error log with this tag, while the screens show no award and
            // unchanged essence.
            Assert.Contains("purchase_error;", game.Errors);
        }
    }

    // A completed purchase, the ad's waiting time and the ink refill after the clock moved back, in the game started in this process.
    [Collection("in-process game")]
    public class ShopPurchaseTests
    {
        /// <summary>
        /// Supplied by the collection fixture to every test class instance, so tests here share one
        /// running game.
        /// </summary>
        private readonly InProcessGame game;

        public ShopPurchaseTests(InProcessGame game) => this.game = game;

        [Fact]
        public void CompletedPurchaseAfterTheFirstPurchaseOfferGivesDoubleEssenceAndEndsTheOffer()
        {
            game.Play("click SkipLearningButton", "click ButtonNo/Text");
            // Shows the first-purchase offer directly instead of waiting for whatever would
            // trigger it.
            PlayerLoop.Invoke(null, FirstPurchaseBonusControl.showOffer);
            game.Play("click FirstPurchaseOffer(Clone)/Panel/PanelButtons/ButtonYes/Text", "click Shop/TipsPanel(Clone)/SkipLearningButton",
                "click Shop/Award(Clone)");
            // Read before buying so the reward is checked as a difference, since earlier tests in
            // this shared game may have changed the amount.
            int before = GameControl.getValue(ValueTypeEnum.MONEY);
            // The double-bonus badge on the money item marks the offer as active.
            Assert.True(GameObject.Find("MoneyPanel/ShopItem(Clone)/DoubleBonusImage").activeSelf);

            // The store answers paid before the stand-in's unpaid answer of the next frame, while the shop is open.
            PlayerLoop.Click(GameObject.Find("MoneyPanel/ShopItem(Clone)/BuyButton"), Vector3.zero);
            // Completes product money1 through the open ShopControl; the money item's base of 100
            // essence doubled by the offer gives the 200 expected below.
            PlayerLoop.Invoke(UnityEngine.Object.FindObjectOfType<ShopControl>(), () => InAppPurchasing.CompletePurchaseForTest("money1"));
            string screen = game.Play("wait 1", "screen");

            Assert.Equal(before + 200, GameControl.getValue(ValueTypeEnum.MONEY));
            Assert.Contains("Shop/Award(Clone)/Panel/TextDescription: Поздравляем с покупкой! Вы получили удвоенную эссенцию!", screen);
            Assert.Contains("Shop/ShopMoneyText: x " + (before + 200), screen);
            // Exactly six item titles on the dump, matching the six money items the shop lists.
            Assert.Equal(6, ShopTests.Count(screen, "/MainText: "));
            Assert.False(GameObject.Find("MoneyPanel/ShopItem(Clone)/DoubleBonusImage").activeSelf);
            // The offer must be over in all three places: the static flag, the saved
            // purchasing-player pref and the schedule check.
            Assert.False(ShopControl.firstPurchaseBonusEnabled);
            Assert.True(PrefsControl.getPlayerPrefBool(PrefsEnum.PURCHASING_PLAYER));
            Assert.False(FirstPurchaseBonusControl.isTimeToShowFirstPurchaseOffer(true));
            // Leaves the shop so the next test in the shared game starts from the main screen.
            game.Play("call ShopControl.buttonBackClicked");
        }

        [Theory]
        [InlineData(-21, true)]
        public void RewardedAdIsAllowedAgainTwentyMinutesAfterTheLast(int minutes, bool allowed)
        {
            PrefsControl.savePlayerPref(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME, DateTime.Now.AddMinutes(minutes).ToString());
            Assert.Equal(allowed, AdsControl.rewardedAdIsAllowed(false));
        }

        [Fact]
        public void ClockMovedBackAnHourTakesNoInkAndKeepsTheTimer()
        {
            // Brings ink to a known amount so the expected count below is exactly 2.
            GameControl.releaseInk();
            GameControl.addInk(2, false);
            // A timer saved an hour ahead, as if the clock moved back: loading it must grant no
            // ink for elapsed time and keep the 600 seconds left.
            GameControl.loadTimer(DateTime.Now.AddHours(1).ToString(), 600);
            Assert.Equal(2, GameControl.getValue(ValueTypeEnum.INK));
            Assert.Equal(600, Timer.getSecondsLeftInt());
        }
    }
}
