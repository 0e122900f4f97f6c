/*
 * Holds the game's global state in static fields (the scenario list, which scenario is shown,
 * bought quests, and the money, ink, score, bookmark and eye counters) and drives the scenario
 * screens and their UI texts. Loading code fills this state through updateScenarios and the load*
 * methods. loadGame then checks the app version and shows either the tutorial scenario or the
 * first one. Counters are kept in HackSecureObject, which stores each number as an offset string
 * and calls SecurityUtil when that string's hash changes between writes. Ink refills over time:
 * loadTimer turns the seconds spent away into whole bottles plus the remaining countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.GameObjects.ScenarioPicker;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using EasyMobile;
using Resources.Scripts.GameObjects.Enums;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.Controls
{
    public class GameControl
    {
        private static List<Scenario> scenarios;
        private static List<string> boughtQuests;
        private static DateTime quitTime;
        /// <summary>
        /// Looked up once, when the class is first used, so an InterfaceControl must already exist
        /// in the scene by then; being static readonly, it is never looked up again.
        /// </summary>
        private static readonly InterfaceControl interfaceControl = UnityEngine.Object.FindObjectOfType<InterfaceControl>();
        /// <summary>
        /// -1 means no scenario has been shown yet; showScenario sets it, and the dispose, open and
        /// quest-screen methods index scenarios with it.
        /// </summary>
        private static int currentScenarioIdx = -1;

        private static string userId;

        private static readonly HackSecureObject money = new HackSecureObject();
        private static readonly HackSecureObject ink = new HackSecureObject();
        private static readonly HackSecureObject score = new HackSecureObject();
        private static readonly HackSecureObject bookmarks = new HackSecureObject();
        private static readonly HackSecureObject eyes = new HackSecureObject();

        /// <summary>
        /// The parameter hides the static field. Only ScenarioPickerControl receives it, while
        /// showScenario reads the field, so updateScenarios must already have stored the list. The
        /// tutorial opens on the named scenario until LEARNING_PASSED is set.
        /// </summary>
        public static void loadGame(List<Scenario> scenarios)
        {
            checkVersionAndUpdate();
            
            ScenarioPickerControl.init(GameObject.Find("ScenarioPickerPlaceholder"), scenarios);
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.LEARNING_PASSED))
            {
                startMainMenuLearning();
            }
            else
            {
                showScenario(0);
            }
        }

        public static void startMainMenuLearning()
        {
            showScenario("КАПИТАН КЛАРК");
            PlayerLearning.instance.startLearning();
        }

        /// <summary>
        /// The body runs only when the stored app version differs from Application.version, or
        /// still holds "false", which the code treats as unset. The new version is stored first, so
        /// the analytics event is sent once per version change. If an older LAST_PLAYED_VERSION
        /// entry exists, it is reported as the old version and then reset to "false" so it is used
        /// only once.
        /// </summary>
        private static void checkVersionAndUpdate()
        {
            var lastPlayedVersion = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_APP_VERSION);
            var currentAppVersion = Application.version;
            SimpleLogger.Log(LogType.TRACE_DEBUG, "App version: " + currentAppVersion);
            if (lastPlayedVersion != currentAppVersion || lastPlayedVersion == "false")
            {
                PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_APP_VERSION, currentAppVersion);
                var lastPlayedDataVesion = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_VERSION);
                if (lastPlayedDataVesion != "false")
                {
                    lastPlayedVersion = lastPlayedDataVesion;
                    PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_VERSION, "false");
                }

                AnalyticsClient.sendEvent(EventEnum.app_version_updated, new Dictionary<string, string>
                {
                    {"old", lastPlayedVersion},
                    {"new", currentAppVersion},
                    {"current_total_score", score.getValue().ToString()}
                });
            }
        }

        public static string getUserId()
        {
            return userId;
        }

        public static void loadUserId(string loadedUserId)
        {
            userId = loadedUserId;
            interfaceControl.updateUserId(loadedUserId);
        }

        /// <summary>
        /// Returns the first match; an unknown name yields 0, so callers fall back to the first
        /// scenario instead of failing.
        /// </summary>
        public static int getIndexOfScenarioByName(string name)
        {
            for (var i = 0; i < scenarios.Count; i++)
            {
                if (scenarios[i].getName() == name)
                {
                    return i;
                }
            }

            return 0;
        }

        public static void updateScenarios(List<Scenario> newScenarios)
        {
            scenarios = newScenarios;
        }

        public static void callDisposeQuests()
        {
            if (scenarios != null)
            {
                scenarios[currentScenarioIdx].dispose();
            }
        }

        public static void closeCurrentScenario()
        {
            callDisposeQuests();
            interfaceControl.showQuestsScreen(false);
        }

        public static void openCurrentScenario()
        {
            scenarios[currentScenarioIdx].tryToLoad();
        }

        /// <summary>
        /// Steps by number and wraps at both ends. With 5 scenarios at index 4, switchScenario(1)
        /// shows 0; at index 0, switchScenario(-1) shows 4.
        /// </summary>
        public static void switchScenario(int number)
        {
            if (currentScenarioIdx + number >= scenarios.Count)
            {
                showScenario(0);
            }
            else if (currentScenarioIdx + number < 0)
            {
                showScenario(scenarios.Count - 1);
            }
            else
            {
                showScenario(currentScenarioIdx + number);
            }
        }

        /// <summary>
        /// Linear search over every quest of every scenario; returns null when no quest has that
        /// name.
        /// </summary>
        public static Quest getQuestByName(string name)
        {
            foreach (var scenario in scenarios)
            {
                foreach (var quest in scenario.getQuests())
                {
                    if (quest.getName() == name)
                    {
                        return quest;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Called on focus changes. Losing focus records the time. Regaining it passes that time
        /// and the countdown's current seconds to loadTimer, so ink earned while away is added.
        /// Nothing happens before prefs are loaded or while GOLD_INK is set.
        /// </summary>
        public static void handleTimerOnDisplayChange(bool focusReturned)
        {
            if (!SaveLoader.prefsLoaded || PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK))
            {
                return;
            }

            if (focusReturned)
            {
                // на чем было таймер остановлен в прошлый раз
                var secondsLeft = Timer.getSecondsLeftInt();
                loadTimer(quitTime, secondsLeft);
            }
            else
            {
                quitTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Subtracting the whole balance brings money to 0, and addMoney's default then saves the
        /// game.
        /// </summary>
        public static void releaseMoney()
        {
            addMoney(-money.getValue());
        }

        /// <summary>
        /// Passes the negated amount; negative changes skip the bottle limit, and setValue floors
        /// anything below 0.
        /// </summary>
        public static void releaseInk()
        {
            addInk(-ink.getValue(), false);
        }

        private static void tryToForceMqrSave()
        {
            var mqr = UnityEngine.Object.FindObjectOfType<MQR>();
            if (mqr == null)
            {
                SimpleLogger.Error("MQR object not found during saving quest progress");
                return;
            }

            mqr.forceQuestProgressSave();
        }

        /// <summary>
        /// When the paused scene is the quest scene, MQR is asked to save quest progress before
        /// SaveLoader.save writes the scenarios. If MQR is missing, this is only logged and the
        /// save still runs.
        /// </summary>
        public static void saveGameDataWithCondition()
        {
            if (SceneControl.pausingScene == TScenes.QuestScene)
            {
                tryToForceMqrSave();
            }
            
            SaveLoader.save(scenarios);
        }

        /// <summary>
        /// Returns false when no scenario has been shown, when the list is absent, or when the
        /// lookup throws; the exception is logged, not rethrown.
        /// </summary>
        public static bool isCurrentScenarioFree()
        {
            if (currentScenarioIdx >= 0 && scenarios != null)
            {
                try
                {
                    return scenarios[currentScenarioIdx].isAccessFree();
                }
                catch (Exception e)
                {
                    SimpleLogger.Error(e);
                }
            }

            return false;
        }

        /// <summary>
        /// The quest screen is hidden before the scenario is shown, and the index is recorded only
        /// after show returns.
        /// </summary>
        public static void showScenario(int number)
        {
            interfaceControl.showQuestsScreen(false);
            scenarios[number].show();
            currentScenarioIdx = number;
        }

        /// <summary>
        /// Unknown names resolve to index 0 through getIndexOfScenarioByName.
        /// </summary>
        public static void showScenario(string name)
        {
            var number = getIndexOfScenarioByName(name);
            interfaceControl.showQuestsScreen(false);
            scenarios[number].show();
            currentScenarioIdx = number;
        }

        public static void showQuestsOfCurrentScenario()
        {
            interfaceControl.showQuestsScreen(true);
            scenarios[currentScenarioIdx].tryToLoad();
        }

        /// <summary>
        /// Uses the scenario's position in the list to make it current, then opens its quest screen
        /// and calls load rather than tryToLoad.
        /// </summary>
        private static void showQuestsOfScenario(Scenario scenario)
        {
            var number = scenarios.IndexOf(scenario);
            SimpleLogger.Log(LogType.TRACE_DEBUG, scenario.getName() + " scenario index: " + number);
            showScenario(number);
            interfaceControl.showQuestsScreen(true);
            scenario.load();
        }

        // загружается ТОЛЬКО во время первого игрового сеанса
        public static void loadScore(int newScore)
        {
            // Writes the counter and the ScoreText label together; addScore also goes through here
            // to refresh the label.
            score.setValue(newScore);

            var scoreObj = GameObject.Find("ScoreText");
            var scoreText = scoreObj.GetComponent<Text>();
            scoreText.text = newScore + string.Empty;
        }

        public static void addScore(int addScore)
        {
            // changeValue returns the same object, so the updated total is read back and passed to
            // loadScore for display.
            loadScore(score.changeValue(addScore).getValue());
        }
        
        // загружается ТОЛЬКО во время первого игрового сеанса
        public static void loadBoughtQuests(string[] quests)
        {
            // A null array from the save becomes an empty list. Adding and checking bought quests
            // need this to have run first.
            if (quests != null)
            {
                boughtQuests = quests.ToList();
            }
            else
            {
                boughtQuests = new List<string>();
            }
        }

        public static void addBoughtQuest(string name)
        {
            boughtQuests.Add(name);
        }

        public static string[] getBoughtQuestsAsArray()
        {
            // Returns null if loadBoughtQuests has not run yet.
            return boughtQuests?.ToArray();
        }

        public static bool isQuestAlreadyBought(string questName)
        {
            return boughtQuests.Exists(quest => quest == questName);
        }

        // загружается ТОЛЬКО во время первого игрового сеанса
        public static void loadInk(int newInc)
        {
            // The counter is reset to 0 and refilled through addInk with ignoreLimit true, so a
            // saved amount above the bottle limit is kept as is. With GOLD_INK set, only the UI
            // mode is updated and the counter stays 0.
            ink.setValue(0);
            var goldInk = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK);
            InterfaceControl.updateInkUi(goldInk);
            if (!goldInk)
            {
                addInk(newInc, true);
            }
        }

        // загружается ТОЛЬКО во время первого игрового сеанса
        public static void loadEyes(int amount)
        {
            // Same pattern as loadInk: with GOLD_EYE set, the count stays 0 and only the UI mode
            // changes.
            eyes.setValue(0);
            var goldEye = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE);
            InterfaceControl.updateEyeUi(goldEye);
            if (!goldEye)
            {
                addEyes(amount);
            }
        }

        public static void addEyes(int number)
        {
            eyes.changeValue(number);
            // если GOLD_EYE - то сами Утины подвинут значения для отображения
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE))
            {
                InterfaceControl.updateEyesAmount(eyes.getValue());
            }
        }

        public static void addBookmark(int number)
        {
            bookmarks.changeValue(number);
            // если GOLD_BOOKMARK - то сами Утины подвинут значения для отображения
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK))
            {
                InterfaceControl.updateBookmarksAmount(bookmarks.getValue());
            }
        }

        /// <summary>
        /// Negative changes always apply, floored at 0 by setValue. Positive ones apply in full
        /// when ignoreLimit is true. Otherwise they apply only while ink is at or under
        /// Settings.inkBottleNum, and the result is capped there. With a limit of 5: ink 3 plus 4
        /// gives 5, and ink 6 plus 1 stays 6.
        /// </summary>
        public static void addInk(int number, bool ignoreLimit)
        {
            if (number != 0)
            {
                if (number < 0)
                {
                    ink.changeValue(number);
                }
                else
                {
                    if (!ignoreLimit)
                    {
                        if (ink.getValue() <= Settings.inkBottleNum)
                        {
                            ink.changeValue(number);
                            if (ink.getValue() > Settings.inkBottleNum)
                            {
                                ink.setValue(Settings.inkBottleNum);
                            }
                        }
                    }
                    else
                    {
                        ink.changeValue(number);
                    }
                }

                // The timer is told whether the limit is reached after every non-zero change.
                Timer.inksReachedLimit(ink.getValue() >= Settings.inkBottleNum);
            }

            // The label is written even for a zero change, unless GOLD_INK is on after prefs have
            // loaded. The interpolation uses HackSecureObject.ToString, which reads the value.
            if (SaveLoader.prefsLoaded && PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK))
            {
                return;
            }

            GameObject.Find("IncText").GetComponent<Text>().text = $"{ink}/{Settings.inkBottleNum}";
        }

        /// <summary>
        /// Finds the first scenario containing the quest, shows its quest screen, then loads the
        /// quest. If the quest is missing, or has no progress, the loading screen is hidden; the
        /// no-progress case also resets LAST_PLAYED_QUEST. Any exception falls back to scenario 0.
        /// </summary>
        public static void loadLastQuest(string questName)
        {
            try
            {
                Quest foundQuest = null;
                foreach (var scenario in scenarios)
                {
                    foundQuest = scenario.getQuest(questName);
                    if (foundQuest != null)
                    {
                        SimpleLogger.Log(LogType.TRACE_DEBUG, "Found quest " + foundQuest.getName() + " in scenario " + scenario.getName() + " name");
                        showQuestsOfScenario(scenario);
                        break;
                    }
                }

                if (foundQuest == null)
                {
                    SimpleLogger.Error("Not found quest during loading of quest: " + questName);
                    LoadingScreen.hide();
                    return;
                }

                if (foundQuest.getQuestProgress() == null)
                {
                    PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_QUEST, "false");
                    LoadingScreen.hide();
                    return;
                }

                foundQuest.loadQuest(true, false, false);
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during quest loading.", e);
                LoadingScreen.hide();
                showScenario(0);
            }
        }

        public static void loadMoney(int count)
        {
            // Passes updateWithSave false, so filling in a loaded balance does not trigger a save.
            money.setValue(0);
            addMoney(count, false);
        }

        public static void loadBookmarks(int count)
        {
            // Unlike loadInk, the count is set directly with no limit and the label is updated
            // here; with GOLD_BOOKMARK set, the count stays 0.
            bookmarks.setValue(0);
            var goldBookmark = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK);
            InterfaceControl.updateBookmarkUi(goldBookmark);
            if (!goldBookmark)
            {
                bookmarks.setValue(count);
                InterfaceControl.updateBookmarksAmount(count);
            }
        }

        /// <summary>
        /// Every call refreshes the main money text and, when it exists in the scene, the shop's
        /// label; saving is on by default.
        /// </summary>
        public static void addMoney(int count, bool updateWithSave = true)
        {
            money.changeValue(count);
            InterfaceControl.setMoneyText(money.getValue());

            // для Shop - монеты пользователя
            var text = GameObject.Find("ShopMoneyText");
            if (text != null)
            {
                text.GetComponent<Text>().text = "x " + money;
            }

            if (updateWithSave)
            {
                saveGameDataWithCondition();
            }
        }

        /// <summary>
        /// Throws for any value type not listed in the switch.
        /// </summary>
        public static int getValue(ValueTypeEnum value)
        {
            switch (value)
            {
                case ValueTypeEnum.MONEY:
                {
                    return money.getValue();
                }
                case ValueTypeEnum.INK:
                {
                    return ink.getValue();
                }
                case ValueTypeEnum.SCORE:
                {
                    return score.getValue();
                }
                case ValueTypeEnum.BOOKMARKS:
                {
                    return bookmarks.getValue();
                }
                case ValueTypeEnum.EYES:
                {
                    return eyes.getValue();
                }
            }

            throw new Exception("Undefined value type: " + value);
        }

        // ДОЛЖНО ПРОИСХОДИТЬ ТОЛЬКО ВО ВРЕМЯ ПЕРВОГО ИГРОВОГО СЕАНСА  
        public static void loadTimer(string quitedDateTime, int secondsLeft)
        {
            // Convert.ToDateTime parses with the current culture's format. With GOLD_INK set, the
            // timer is not loaded at all.
            if (PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK))
            {
                return;
            }

            var quitedTime = Convert.ToDateTime(quitedDateTime);
            loadTimer(quitedTime, secondsLeft);
        }

        // ДОЛЖНО ПРОИСХОДИТЬ ТОЛЬКО ВО ВРЕМЯ ПЕРВОГО ИГРОВОГО СЕАНСА        
        private static void loadTimer(DateTime quitedTime, int secondsLeft)
        {
            // Time away becomes bottles only while ink is below the limit; at or above it, the
            // given countdown is set unchanged.
            if (ink.getValue() < Settings.inkBottleNum)
            {
                var secondsAway = Mathf.FloorToInt(HelpingUtil.doubleToFloat((DateTime.Now - quitedTime).TotalSeconds));
                // If the clock is more than ten hours behind the quit time, this is reported to
                // analytics and the player is warned. The countdown then restarts at a full reload
                // period and no ink is added.
                if (secondsAway < -10 * 3600)
                {
                    AnalyticsClient.sendEvent(EventEnum.hack_detected, new Dictionary<string, string>{{"reason", "3"}});
                    MessageControl.showMessageBox("Обнаружено нарушение", "Внимание, была замечена подозрительная активность в приложении - зафиксирована накрутка чернил. При повторном обнаружении подобной активности Вы будете исключены из рейтинга и будут предприняты меры ограничения доступа к игре.");
                    Timer.setSecondsLeft(Settings.inkReloadTimeSeconds);
                    return;
                }

                // A clock moved back by less than that counts as no time away.
                secondsAway = Math.Max(secondsAway, 0);

                // Example with a reload time of 300 s and 50 s left at quit. Being away 700 s
                // gives 2 whole periods and 100 s leftover. Since 100 ≥ 50, the pending bottle
                // also finished, so 3 bottles are added and the new countdown is 300 − 100 + 50 =
                // 250 s. Being away 620 s leaves 20 s over, so 2 bottles are added and 30 s
                // remain.
                var inkToAdd = secondsAway / Settings.inkReloadTimeSeconds;
                var leftoverSeconds = secondsAway % Settings.inkReloadTimeSeconds;
                
                if (leftoverSeconds >= secondsLeft)
                {
                    inkToAdd++;
                    secondsLeft = Settings.inkReloadTimeSeconds - leftoverSeconds + secondsLeft;
                }
                else
                {
                    secondsLeft -= leftoverSeconds;
                }

                // addInk without ignoreLimit caps the total at the bottle limit, so a long absence
                // cannot overfill.
                addInk(inkToAdd, false);
            }

            Timer.setSecondsLeft(secondsLeft);
        }
    }

    /// <summary>
    /// Keeps an int as a string: MAGIC_VALUE minus the number, wrapped in fixed noise substrings.
    /// For 5, the middle part is 999999995. getValue removes every noise substring, parses what
    /// remains and subtracts it from MAGIC_VALUE. The string's hash is saved after each write and
    /// compared before each read and write; on a mismatch, SecurityUtil.hackReaction is called.
    /// </summary>
    internal class HackSecureObject
    {
        private int lastValueHash;
        private string value;
        private const int MAGIC_VALUE = 1000000000;

        private string noiseValue1 = "1xyu";
        private string noiseValue2 = "#150$";
        private string noiseValue3 = "ˆ100*";

        /// <summary>
        /// The constructor does not clamp negative input the way setValue does.
        /// </summary>
        public HackSecureObject(int value = 0)
        {
            var hackValue = MAGIC_VALUE - value;
            this.value = noiseValue1 + noiseValue2 + noiseValue3 + noiseValue1 + hackValue + noiseValue2 + noiseValue2 + noiseValue3 + noiseValue1;
            lastValueHash = this.value.GetHashCode();
        }

        private void checkHash()
        {
            if (lastValueHash != value.GetHashCode())
            {
                SecurityUtil.hackReaction("2");
            }
        }

        public HackSecureObject setValue(int value)
        {
            // Negative values are stored as 0, which keeps every counter in GameControl
            // non-negative.
            if (value < 0)
            {
                value = 0;
            }

            checkHash();
            var hackValue = MAGIC_VALUE - value;
            this.value = noiseValue1 + noiseValue2 + noiseValue3 + noiseValue1 + hackValue + noiseValue2 + noiseValue2 + noiseValue3 + noiseValue1;
            lastValueHash = this.value.GetHashCode();
            return this;
        }

        public int getValue()
        {
            checkHash();
            return MAGIC_VALUE - int.Parse(value.Replace(noiseValue1, string.Empty).Replace(noiseValue2, string.Empty).Replace(noiseValue3, string.Empty));
        }

        /// <summary>
        /// Reads, adds and writes back, so the result passes through setValue's floor at 0 and the
        /// stored hash is refreshed.
        /// </summary>
        public HackSecureObject changeValue(int value)
        {
            checkHash();
            setValue(getValue() + value);
            return this;
        }

        public override string ToString()
        {
            return getValue().ToString();
        }
    }
}
