/*
 * Turns a deserialized save object into live game state, and turns live state back into a save
 * object. Loading starts at initGameLoading, which sets InterfaceControl.loading and runs a
 * local-pref migration before handing off to Loader.initLoading. load then rebuilds the scenario
 * list from static data, overlays saved quest progress, and restores, migrates or defaults the
 * player prefs. After that it pushes everything into GameControl, InterfaceControl and Settings in
 * a fixed order. save walks the same structures the other way and writes only scenarios and quests
 * that have attempts. The shared flags coordinate the two directions: save refuses to run while
 * InterfaceControl.loading is set, and load clears that flag only at its very end.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Updates.UpdateGame;
using Resources.Scripts.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LogType = Assets.Resources.Scripts.Utils.LogType;
using Object = System.Object;

namespace Assets.Resources.Scripts.SaveLoad
{
    /// <summary>
    /// Holds only static members, so the flags and file names below are shared by every caller in
    /// the process.
    /// </summary>
    public class SaveLoader
    {
        /// <summary>
        /// Name of the remote save entry, kept as a compile-time constant.
        /// </summary>
        public const string REMOTE_SAVE_NAME = "QM_SAVE_DATA";


        public static bool localSaveLoaded = false;
        /// <summary>
        /// Reset to false by initGameLoading and set to true by load once the player prefs have
        /// been written, whether from defaults, from old local prefs or from the save.
        /// </summary>
        public static bool prefsLoaded = false;

        /// <summary>
        /// One-time move of LAST_PLAYED_APP_VERSION from a local pref into a player pref stored as
        /// an integer. A local value of "false" means there is nothing to move; otherwise dots are
        /// stripped, so "2.5.6" becomes 256. Afterwards the local pref is reset to "false", so
        /// later calls skip the block. START_DATA_CREATED is marked locally so load treats the
        /// player as existing, and USER_GUID is taken from the device identifier.
        /// </summary>
        private static void migrateLastPlayedAppVersionPrefTo257()
        {
            try
            {
                var lastPlayedAppVersion = PrefsControl.getLocalPlayerPrefString(PrefsEnum.LAST_PLAYED_APP_VERSION);
                if (lastPlayedAppVersion != "false")
                {
                    lastPlayedAppVersion = lastPlayedAppVersion.Replace(".", string.Empty);
                    // Int32.Parse runs before any pref is written, so a value that does not parse
                    // throws into the catch below and leaves all four prefs untouched.
                    var lastPlayedAppVersionInt = Int32.Parse(lastPlayedAppVersion);
                    PrefsControl.saveLocalPlayerPref(PrefsEnum.START_DATA_CREATED, true);
                    PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_APP_VERSION, lastPlayedAppVersionInt);
                    PrefsControl.saveLocalPlayerPref(PrefsEnum.LAST_PLAYED_APP_VERSION, "false");
                    PrefsControl.savePlayerPref(PrefsEnum.USER_GUID, SystemInfo.deviceUniqueIdentifier);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed so loading continues; the local pref keeps its
                // value, so the migration is tried again on the next load.
                SimpleLogger.Error("Error during migrationg first start pref", e);
            }
        }

        /// <summary>
        /// Copies the three string-keyed flags from local prefs into player prefs when the last
        /// played version, with dots removed, is below 269. For example, "2.6.8" becomes 268 and is
        /// copied, while 270 is skipped. It reads the player pref, so load calls it only after the
        /// player prefs have been restored.
        /// </summary>
        private static void migrateScenariosProgressTo269()
        {
            try
            {
                var lastPlayedAppVersion =
                    PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_APP_VERSION).Replace(".", string.Empty);
                // The "false" test comes first, so short-circuit evaluation keeps int.Parse from
                // ever seeing the unset marker.
                if (lastPlayedAppVersion != "false" && int.Parse(lastPlayedAppVersion) < 269)
                {
                    PrefsControl.savePlayerPref("ПОСЛЕДНИЙ КОНФЕДЕРАТ",
                        PrefsControl.getLocalPlayerPrefBool("ПОСЛЕДНИЙ КОНФЕДЕРАТ"));
                    PrefsControl.savePlayerPref("ЭНДРЮ ГЕРРА",
                        PrefsControl.getLocalPlayerPrefBool("ЭНДРЮ ГЕРРА"));
                    PrefsControl.savePlayerPref("КОЛЫБЕЛЬ РЕВОЛЮЦИИ",
                        PrefsControl.getLocalPlayerPrefBool("КОЛЫБЕЛЬ РЕВОЛЮЦИИ"));
                }
            }
            catch (Exception e)
            {
                // As with the other migration, errors are logged and loading goes on.
                SimpleLogger.Error("Error during migration local scenario pass prefs", e);
            }
        }

        /// <summary>
        /// Entry point for a full load, also reached from dropAllProgressAndLoad and from the
        /// failure path of save. Setting InterfaceControl.loading first makes save return early
        /// until load finishes. prefsLoaded is cleared so it stays false until load writes the
        /// prefs again.
        /// </summary>
        public static void initGameLoading()
        {
            InterfaceControl.loading = true;
            prefsLoaded = false;
            migrateLastPlayedAppVersionPrefTo257();
            Loader.initLoading();
        }

        /// <summary>
        /// Rebuilds the whole game state from a deserialized save, and the order of steps matters.
        /// Scenarios are built first, which also pushes the total score, and the prefs are restored
        /// next. Everything that reads player prefs comes after prefsLoaded is set: the 269
        /// migration, the start-quest check, loadChangingItems and loadPlayerResources.
        /// Version-based updates run after the scenarios are in GameControl and before the game is
        /// shown.
        /// </summary>
        public static void load(GameDataFrom213 gd)
        {
            SimpleLogger.Log(LogType.DEBUG, "Loading game data: \n" + gd.ToString());
            // This flag is true when START_DATA_CREATED is not yet set, meaning a
            // fresh install or a progress drop; it then selects defaults here and an immediate
            // save further down.
            bool startDataMissing = !PrefsControl.getLocalPlayerPrefBool(PrefsEnum.START_DATA_CREATED);
            // Runs before the prefs branch because it depends only on the save and the static
            // data; a null scenario array yields all-zero progress.
            List<Scenario> curScenarios = loadScenariosAndScore(gd.scenarios);

            if (startDataMissing)
            {
                // Set before setDefaultPrefs because it writes Settings.inkReloadTimeSeconds into
                // TIME_RELOAD, so a fresh install stores 45 * 60 = 2700 seconds. loadChangingItems
                // later reads 5 and 2700 back into Settings.
                Settings.inkBottleNum = 5;
                Settings.inkReloadTimeSeconds = 45 * 60;
                setDefaultPrefs();
            }
            else
            {
                // When the save carries no user_prefs_data, the values are copied from the
                // device's local prefs instead of from the save.
                if (gd.user_prefs_data == null)
                {
                    migrateFromOldPrefs();
                }
                else
                {
                    loadPlayerPrefs(gd.user_prefs_data);
                }
            }

            prefsLoaded = true;


            AnalyticsClient.instance.checkRegisterAndSendUnsendedEventsAndSaveIfFail();

            migrateScenariosProgressTo269();

            // setDefaultPrefs clears the prefs without writing START_QUEST_PASSED; passStartQuest
            // is what writes it, together with the default profile values.
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.START_QUEST_PASSED))
            {
                passStartQuest();
            }

            // Must follow the prefs restore: it copies ADD_BLOCK, BOTTLE_SIZE and TIME_RELOAD from
            // player prefs into Settings, replacing the fresh-install values set above.
            loadChangingItems();

            loadPlayerResources(gd);


            // Hands the merged scenario list to GameControl before the fresh-install save call and
            // the version-based update below.
            GameControl.updateScenarios(curScenarios);
            if (startDataMissing)
            {
                // Only the fresh-install path calls saveGameDataWithCondition here; an existing
                // player instead has the user id from the save passed to AnalyticsClient.
                GameControl.saveGameDataWithCondition();
            }
            else
            {
                AnalyticsClient.loadUserId(gd.user_id);
            }

            // Resolved after the prefs restore, so for an existing player it reflects the version
            // stored in the save or written by the local migration.
            int lastPlayedVersion = getLastPlayedVersion();
            GameLogicUpdater.runGameLogicUpdate(lastPlayedVersion, curScenarios);
            GameControl.loadBoughtQuests(gd.bought_quests);
            GameControl.loadGame(curScenarios);

            var lastPlayedQuestName = getLastPlayedQuest();
            // Players whose last version is below 281, e.g. "2.7.9" parsed as 279, get the update
            // info screen instead of being returned to their last quest.
            if (lastPlayedVersion < 281)
            {
                GameLogicUpdater.show282UpdateInfo();
                LoadingScreen.hide();
            }
            else if (lastPlayedQuestName != null)
            {
                // Resumes the quest named in LAST_PLAYED_QUEST; getLastPlayedQuest returns null
                // when that pref reads "false", and the loading screen is then simply hidden.
                GameControl.loadLastQuest(lastPlayedQuestName);
            }
            else
            {
                LoadingScreen.hide();
            }
            // Cleared only here, so save is refused for the whole load, including any save
            // attempted by the steps above.
            InterfaceControl.loading = false;
            AwardControl.giveStackedAward();
            Saver.tryOpenSave();
        }

        /// <summary>
        /// Pushes the volume and profile prefs into the interface, and the saved counters into
        /// GameControl. The timer gets both the saved quit-time string and the seconds left, the
        /// same pair that save writes from DateTime.Now and Timer.getSecondsLeftInt.
        /// </summary>
        private static void loadPlayerResources(GameDataFrom213 gd)
        {
            InterfaceControl.loadVolumeSettings(PrefsControl.getPlayerPrefFloat(PrefsEnum.MUSIC_VOLUME),
                PrefsControl.getPlayerPrefFloat(PrefsEnum.SOUNDS_VOLUME));
            InterfaceControl.loadPlayerPicture();
            InterfaceControl.setPlayerNick();
            InterfaceControl.loadShowRatingUpdatesFlag();
            GameControl.loadInk(gd.inc);
            GameControl.loadTimer(gd.quit_time, gd.timer);
            GameControl.loadMoney(gd.money);
            GameControl.loadBookmarks(gd.bookmarks);
            GameControl.loadEyes(gd.eyes);
        }

        /// <summary>
        /// Fills in a default profile for a player who has not passed the start quest: gender "1",
        /// genre "6" and the default nick. It then marks START_QUEST_PASSED so load does not repeat
        /// it. The same nick and gender go out in a force_update_userinfo event, and
        /// USER_INFO_ALREADY_FORCED records that the event was sent.
        /// </summary>
        private static void passStartQuest()
        {
            // Held in a local so the pref and the analytics event carry the same value.
            string genderStr = "1";
            PrefsControl.savePlayerPref(PrefsEnum.GENDER, genderStr);
            PrefsControl.savePlayerPref(PrefsEnum.PREFERRED_GENRE, "6");
            PrefsControl.savePlayerPref(PrefsEnum.NICK, PlayerNickSaver.DEFAUL_PLAYER_NICK);
            PrefsControl.savePlayerPref(PrefsEnum.START_QUEST_PASSED, true);
            AnalyticsClient.sendEvent(EventEnum.force_update_userinfo, new Dictionary<string, string>()
            {
                {"username", PrefsControl.getPlayerPrefString(PrefsEnum.NICK)},
                {"image_id", "61"},
                {"gender", genderStr},
            }, false);
            PrefsControl.savePlayerPref(PrefsEnum.USER_INFO_ALREADY_FORCED, true);
            // Refreshes the player picture now that gender and nick have been written.
            InterfaceControl.loadPlayerPicture();
            MusicControl.playMusic("wild_west");
            LoadingScreen.hide();
        }

        /// <summary>
        /// Used when the save has no user_prefs_data; it copies each listed pref from the device's
        /// local store into player prefs, one key at a time. It writes a subset of the keys that
        /// loadPlayerPrefs writes. LAST_PLAYED_APP_VERSION and USER_GUID are not copied here, so
        /// they keep whatever migrateLastPlayedAppVersionPrefTo257 wrote. The fourth string-keyed
        /// flag is not copied either.
        /// </summary>
        private static void migrateFromOldPrefs()
        {
            PrefsControl.savePlayerPref(PrefsEnum.USER_REGISTRATED,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.USER_REGISTRATED));
            PrefsControl.savePlayerPref(PrefsEnum.ADS_COUNTER,
                PrefsControl.getLocalPlayerPrefInt(PrefsEnum.ADS_COUNTER));
            PrefsControl.savePlayerPref(PrefsEnum.START_QUEST_PASSED,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.START_QUEST_PASSED));
            PrefsControl.savePlayerPref(PrefsEnum.LEARNING_PASSED,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.LEARNING_PASSED));
            PrefsControl.savePlayerPref(PrefsEnum.NEED_SHOP_LEARNING,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.NEED_SHOP_LEARNING));
            PrefsControl.savePlayerPref(PrefsEnum.PREFERRED_GENRE,
                PrefsControl.getLocalPlayerPrefString(PrefsEnum.PREFERRED_GENRE));
            PrefsControl.savePlayerPref(PrefsEnum.GENDER, PrefsControl.getLocalPlayerPrefString(PrefsEnum.GENDER));
            PrefsControl.savePlayerPref(PrefsEnum.PURCHASING_PLAYER,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.PURCHASING_PLAYER));
            PrefsControl.savePlayerPref(PrefsEnum.BOTTLE_SIZE,
                PrefsControl.getLocalPlayerPrefInt(PrefsEnum.BOTTLE_SIZE));
            PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD,
                PrefsControl.getLocalPlayerPrefInt(PrefsEnum.TIME_RELOAD));
            PrefsControl.savePlayerPref(PrefsEnum.ADD_BLOCK,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.ADD_BLOCK));
            PrefsControl.savePlayerPref(PrefsEnum.PLAYER_POSITION,
                PrefsControl.getLocalPlayerPrefInt(PrefsEnum.PLAYER_POSITION));
            PrefsControl.savePlayerPref(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES));
            PrefsControl.savePlayerPref(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME,
                PrefsControl.getLocalPlayerPrefString(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME));
            PrefsControl.savePlayerPref(PrefsEnum.PLAYER_ALREADY_RATE,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.PLAYER_ALREADY_RATE));
            PrefsControl.savePlayerPref(PrefsEnum.GOT_LOVE_BONUS,
                PrefsControl.getLocalPlayerPrefBool(PrefsEnum.GOT_LOVE_BONUS));
            PrefsControl.savePlayerPref(PrefsEnum.LAST_TIME_APPERATE_AD_SHOWN,
                PrefsControl.getLocalPlayerPrefInt(PrefsEnum.LAST_TIME_APPERATE_AD_SHOWN));
            PrefsControl.savePlayerPref(PrefsEnum.QUEST_STYLE,
                PrefsControl.getLocalPlayerPrefInt(PrefsEnum.QUEST_STYLE));
            PrefsControl.savePlayerPref(PrefsEnum.TEXT_SIZE, PrefsControl.getLocalPlayerPrefInt(PrefsEnum.TEXT_SIZE));
            PrefsControl.savePlayerPref(PrefsEnum.MUSIC_VOLUME,
                PrefsControl.getLocalPlayerPrefFloat(PrefsEnum.MUSIC_VOLUME));
            PrefsControl.savePlayerPref(PrefsEnum.SOUNDS_VOLUME,
                PrefsControl.getLocalPlayerPrefFloat(PrefsEnum.SOUNDS_VOLUME));
            PrefsControl.savePlayerPref(PrefsEnum.NICK, PrefsControl.getLocalPlayerPrefString(PrefsEnum.NICK));
            PrefsControl.savePlayerPref("ПОСЛЕДНИЙ КОНФЕДЕРАТ",
                PrefsControl.getLocalPlayerPrefBool("ПОСЛЕДНИЙ КОНФЕДЕРАТ"));
            PrefsControl.savePlayerPref("ЭНДРЮ ГЕРРА",
                PrefsControl.getLocalPlayerPrefBool("ЭНДРЮ ГЕРРА"));
            PrefsControl.savePlayerPref("КОЛЫБЕЛЬ РЕВОЛЮЦИИ",
                PrefsControl.getLocalPlayerPrefBool("КОЛЫБЕЛЬ РЕВОЛЮЦИИ"));
        }

        /// <summary>
        /// Writes each field of the saved UserPrefsData into player prefs. It mirrors
        /// makeUserPrefsData field for field, so a pref added to one has to be added to the other
        /// to survive a save and load round trip.
        /// </summary>
        private static void loadPlayerPrefs(UserPrefsData userPrefsData)
        {
            PrefsControl.savePlayerPref(PrefsEnum.USER_REGISTRATED, userPrefsData.USER_REGISTRATED);
            PrefsControl.savePlayerPref(PrefsEnum.ADS_COUNTER, userPrefsData.ADS_COUNTER);
            PrefsControl.savePlayerPref(PrefsEnum.START_QUEST_PASSED, userPrefsData.START_QUEST_PASSED);
            PrefsControl.savePlayerPref(PrefsEnum.LEARNING_PASSED, userPrefsData.LEARNING_PASSED);
            PrefsControl.savePlayerPref(PrefsEnum.NEED_SHOP_LEARNING, userPrefsData.NEED_SHOP_LEARNING);
            PrefsControl.savePlayerPref(PrefsEnum.PREFERRED_GENRE, userPrefsData.PREFERRED_GENRE);
            PrefsControl.savePlayerPref(PrefsEnum.GENDER, userPrefsData.GENDER);
            PrefsControl.savePlayerPref(PrefsEnum.PURCHASING_PLAYER, userPrefsData.PURCHASING_PLAYER);
            PrefsControl.savePlayerPref(PrefsEnum.BOTTLE_SIZE, userPrefsData.BOTTLE_SIZE);
            PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD, userPrefsData.TIME_RELOAD);
            PrefsControl.savePlayerPref(PrefsEnum.ADD_BLOCK, userPrefsData.ADD_BLOCK);
            PrefsControl.savePlayerPref(PrefsEnum.PLAYER_POSITION, userPrefsData.PLAYER_POSITION);
            PrefsControl.savePlayerPref(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES, userPrefsData.SHOW_PLAYER_POSITION_CHANGES);
            PrefsControl.savePlayerPref(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME, userPrefsData.LAST_REWARDED_AD_SHOWN_TIME);
            PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_APP_VERSION, userPrefsData.LAST_PLAYED_APP_VERSION);
            PrefsControl.savePlayerPref(PrefsEnum.PLAYER_ALREADY_RATE, userPrefsData.PLAYER_ALREADY_RATE);
            PrefsControl.savePlayerPref(PrefsEnum.GOT_LOVE_BONUS, userPrefsData.GOT_LOVE_BONUS);
            PrefsControl.savePlayerPref(PrefsEnum.GOT_NEWYEAR_BONUS, userPrefsData.GOT_NEWYEAR_BONUS);
            PrefsControl.savePlayerPref(PrefsEnum.LAST_TIME_APPERATE_AD_SHOWN, userPrefsData.LAST_TIME_APPERATE_AD_SHOWN);
            PrefsControl.savePlayerPref(PrefsEnum.QUEST_STYLE, userPrefsData.QUEST_STYLE);
            PrefsControl.savePlayerPref(PrefsEnum.TEXT_SIZE, userPrefsData.TEXT_SIZE);
            PrefsControl.savePlayerPref(PrefsEnum.MUSIC_VOLUME, userPrefsData.MUSIC_VOLUME);
            PrefsControl.savePlayerPref(PrefsEnum.SOUNDS_VOLUME, userPrefsData.SOUNDS_VOLUME);
            PrefsControl.savePlayerPref(PrefsEnum.NICK, userPrefsData.NICK);
            PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_QUEST, userPrefsData.LAST_PLAYED_QUEST);
            PrefsControl.savePlayerPref(PrefsEnum.USER_GUID, userPrefsData.USER_GUID);
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_INK, userPrefsData.GOLD_INK);
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_BOOKMARK, userPrefsData.GOLD_BOOKMARK);
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_EYE, userPrefsData.GOLD_EYE);
            PrefsControl.savePlayerPref(PrefsEnum.LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN, userPrefsData.LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN);
            PrefsControl.savePlayerPref("ПОСЛЕДНИЙ КОНФЕДЕРАТ", userPrefsData.LAST_CONFEDERAT);
            PrefsControl.savePlayerPref("ЭНДРЮ ГЕРРА", userPrefsData.ENDRU_GERRA);
            PrefsControl.savePlayerPref("КОЛЫБЕЛЬ РЕВОЛЮЦИИ", userPrefsData.KOLIBEL_REVOLUZII);
            PrefsControl.savePlayerPref("БЕССМЕРТНЫЕ ПОИСКИ", userPrefsData.BESSMERTNIE_POISKI);
        }

        /// <summary>
        /// Builds the zero-progress skeleton that saved progress is laid over: one Scenario per
        /// static entry of the given stage, each quest with 0 attempts and not passed. When beta
        /// tests are enabled, TESTING scenarios are prepended one at a time with AddFirst, which
        /// reverses their order. For example, testing A, B ahead of production P gives B, A, P.
        /// </summary>
        private static List<Scenario> getInitialListOfScenarios(ScenarioStageEnum stage)
        {
            List<Scenario> scenarios = new List<Scenario>();

            var gameStaticData = GameStaticData.getGameStaticDataCopy(stage);
            if (BetaTestSettings.isTestsEnabled())
            {
                var testingGameData = GameStaticData.getGameStaticDataCopy(ScenarioStageEnum.TESTING);
                foreach (var testingScenario in testingGameData)
                {
                    gameStaticData.AddFirst(testingScenario);
                }
            }

            foreach (var scenarioData in gameStaticData)
            {
                var scenario = new Scenario(scenarioData.name, 0);
                // Quest ids follow list order starting at 1, and IN_PREPARATION quests are skipped
                // without using a number. Quests [q1, prepared q2, q3] therefore get ids 1 and 2.
                int counter = 1;
                foreach (var questData in scenarioData.quests)
                {
                    if (questData.stage == QuestStageEnum.IN_PREPARATION) continue;
                    scenario.addQuest(counter, questData.name, 0, false, null, null, null, null, null);
                    counter++;
                }

                scenarios.Add(scenario);
            }

            return scenarios;
        }

        /// <summary>
        /// Starts from the production skeleton, overlays each saved scenario found by name, and
        /// sums the recalculated scenario scores into GameControl. A null array leaves every quest
        /// at zero progress and loads a score of 0. Two saved scenarios scoring 10 and 25 load a
        /// score of 35.
        /// </summary>
        private static List<Scenario> loadScenariosAndScore(ScenarioObjFrom213[] scenarioObjArray)
        {
            List<Scenario> curScenarios = new List<Scenario>();
            int score = 0;

            curScenarios = getInitialListOfScenarios(ScenarioStageEnum.PRODUCTION);

            if (scenarioObjArray != null)
            {
                foreach (ScenarioObjFrom213 scenarioObj in scenarioObjArray)
                {
                    // Each saved scenario name must exist in the production skeleton, because
                    // First throws InvalidOperationException when nothing matches.
                    var curScenario =
                        curScenarios.First(item => item.getName() == scenarioObj.name);
                    foreach (QuestObjFrom213 qo in scenarioObj.quests)
                    {
                        // Saved quests are applied in order until the first one with no attempts;
                        // the break skips that quest and every quest after it. save writes only
                        // quests with attempts above zero, so its own output never reaches the
                        // break.
                        if (qo.attempts > 0)
                        {
                            // is_passed arrives as text; Convert.ToBoolean accepts "True" and
                            // "False" in any letter case, which matches what save produces with
                            // bool.ToString().
                            curScenario.updateQuestData(qo.name, qo.attempts, Convert.ToBoolean(qo.is_passed), qo.items,
                                qo.item_text, qo.quest_progress, qo.bookmark, qo.foundSuccessfulEnds);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // The score comes from the overlaid quest data rather than from the score
                    // stored in the save.
                    curScenario.recalcScenarioScore();
                    score += curScenario.getScore();
                }
            }

            GameControl.loadScore(score);

            return curScenarios;
        }

        /// <summary>
        /// Clearing START_DATA_CREATED sends the next load down the fresh-install path. That path
        /// clears prefs, sets defaults and calls saveGameDataWithCondition.
        /// </summary>
        public static void dropAllProgressAndLoad()
        {
            PrefsControl.saveLocalPlayerPref(PrefsEnum.START_DATA_CREATED, false);
            initGameLoading();
        }

        /// <summary>
        /// Copies the three prefs behind ads and ink into Settings; called after the prefs restore
        /// so Settings matches them.
        /// </summary>
        private static void loadChangingItems()
        {
            Settings.adBlocked = PrefsControl.getPlayerPrefBool(PrefsEnum.ADD_BLOCK);
            Settings.inkBottleNum = PrefsControl.getPlayerPrefInt(PrefsEnum.BOTTLE_SIZE);
            Settings.inkReloadTimeSeconds = PrefsControl.getPlayerPrefInt(PrefsEnum.TIME_RELOAD);
        }

        /// <summary>
        /// Resets player prefs to a new-player state. clearPrefs runs before any write, so none of
        /// the values below is cleared by it. TIME_RELOAD is taken from
        /// Settings.inkReloadTimeSeconds, which load sets beforehand. LAST_PLAYED_APP_VERSION keeps
        /// the dotted version string, which getLastPlayedVersion strips.
        /// </summary>
        private static void setDefaultPrefs()
        {
            PrefsControl.clearPrefs();

            PrefsControl.savePlayerPref(PrefsEnum.TEXT_SIZE, 45);
            PrefsControl.savePlayerPref(PrefsEnum.MUSIC_VOLUME, 0.3f);
            PrefsControl.savePlayerPref(PrefsEnum.SOUNDS_VOLUME, 0.3f);

            PrefsControl.savePlayerPref(PrefsEnum.ADS_COUNTER, 0);
            PrefsControl.savePlayerPref(PrefsEnum.BOTTLE_SIZE, 5);
            PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD, Settings.inkReloadTimeSeconds);
            PrefsControl.savePlayerPref(PrefsEnum.ADD_BLOCK, false);
            PrefsControl.savePlayerPref(PrefsEnum.PLAYER_POSITION, 0);
            PrefsControl.savePlayerPref(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES, true);
            PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_APP_VERSION, Application.version);
            PrefsControl.savePlayerPref(PrefsEnum.NEED_SHOP_LEARNING, true);
            // A fresh random GUID per reset, unlike the device identifier used by the local
            // migration.
            PrefsControl.savePlayerPref(PrefsEnum.USER_GUID, Guid.NewGuid().ToString());
            // Written as a local pref, not a player pref, so the next load on this device takes
            // the existing-player path.
            PrefsControl.saveLocalPlayerPref(PrefsEnum.START_DATA_CREATED, true);
            PrefsControl.saveLocalPlayerPref(PrefsEnum.PUSH_DATA_SET, false);
            SimpleLogger.Log(LogType.TRACE_DEBUG, "Prefs set");
        }

        /// <summary>
        /// Dotless numeric form of the running version, e.g. "2.8.2" becomes 282.
        /// </summary>
        private static int getApplicationVersion()
        {
            return Int32.Parse(Application.version.Replace(".", string.Empty));
        }

        /// <summary>
        /// Returns the last played version as a number. It tries LAST_PLAYED_APP_VERSION, then
        /// LAST_PLAYED_VERSION, and finally the running app version when both read "false". Dots
        /// are stripped before parsing, so "2.7.0" becomes 270. Any failure is logged as critical
        /// and rethrown to the caller.
        /// </summary>
        public static int getLastPlayedVersion()
        {
            try
            {
                var playerPrefString = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_APP_VERSION);
                if (playerPrefString == "false")
                {
                    playerPrefString = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_VERSION);
                    if (playerPrefString == "false")
                    {
                        return getApplicationVersion();
                    }
                }

                playerPrefString = playerPrefString.Replace(".", string.Empty);
                return Int32.Parse(playerPrefString);
            }
            catch (Exception e)
            {
                SimpleLogger.CriticalError("Error during getting last played version", e);
                throw e;
            }
        }

        /// <summary>
        /// Snapshots every player pref that loadPlayerPrefs restores into one object for the save;
        /// keep the two in step when adding a pref.
        /// </summary>
        private static UserPrefsData makeUserPrefsData()
        {
            return new UserPrefsData()
            {
                MUSIC_VOLUME = PrefsControl.getPlayerPrefFloat(PrefsEnum.MUSIC_VOLUME),
                SOUNDS_VOLUME = PrefsControl.getPlayerPrefFloat(PrefsEnum.SOUNDS_VOLUME),
                TEXT_SIZE = PrefsControl.getPlayerPrefInt(PrefsEnum.TEXT_SIZE),
                QUEST_STYLE = PrefsControl.getPlayerPrefInt(PrefsEnum.QUEST_STYLE),
                ADS_COUNTER = PrefsControl.getPlayerPrefInt(PrefsEnum.ADS_COUNTER),
                START_QUEST_PASSED = PrefsControl.getPlayerPrefBool(PrefsEnum.START_QUEST_PASSED),
                LEARNING_PASSED = PrefsControl.getPlayerPrefBool(PrefsEnum.LEARNING_PASSED),
                NEED_SHOP_LEARNING = PrefsControl.getPlayerPrefBool(PrefsEnum.NEED_SHOP_LEARNING),
                PREFERRED_GENRE = PrefsControl.getPlayerPrefString(PrefsEnum.PREFERRED_GENRE),
                GENDER = PrefsControl.getPlayerPrefString(PrefsEnum.GENDER),
                PURCHASING_PLAYER = PrefsControl.getPlayerPrefBool(PrefsEnum.PURCHASING_PLAYER),
                BOTTLE_SIZE = PrefsControl.getPlayerPrefInt(PrefsEnum.BOTTLE_SIZE),
                TIME_RELOAD = PrefsControl.getPlayerPrefInt(PrefsEnum.TIME_RELOAD),
                ADD_BLOCK = PrefsControl.getPlayerPrefBool(PrefsEnum.ADD_BLOCK),
                PLAYER_POSITION = PrefsControl.getPlayerPrefInt(PrefsEnum.PLAYER_POSITION),
                SHOW_PLAYER_POSITION_CHANGES =
                    PrefsControl.getPlayerPrefBool(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES),
                LAST_REWARDED_AD_SHOWN_TIME =
                    PrefsControl.getPlayerPrefString(PrefsEnum.LAST_REWARDED_AD_SHOWN_TIME),
                LAST_PLAYED_APP_VERSION = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_APP_VERSION),
                PLAYER_ALREADY_RATE = PrefsControl.getPlayerPrefBool(PrefsEnum.PLAYER_ALREADY_RATE),
                USER_REGISTRATED = PrefsControl.getPlayerPrefBool(PrefsEnum.USER_REGISTRATED),
                GOT_LOVE_BONUS = PrefsControl.getPlayerPrefBool(PrefsEnum.GOT_LOVE_BONUS),
                GOT_NEWYEAR_BONUS = PrefsControl.getPlayerPrefBool(PrefsEnum.GOT_NEWYEAR_BONUS),
                LAST_TIME_APPERATE_AD_SHOWN =
                    PrefsControl.getPlayerPrefInt(PrefsEnum.LAST_TIME_APPERATE_AD_SHOWN),
                LAST_PLAYED_QUEST = getLastPlayedQuest(),
                NICK = PrefsControl.getPlayerPrefString(PrefsEnum.NICK),
                USER_GUID = PrefsControl.getPlayerPrefString(PrefsEnum.USER_GUID),
                GOLD_INK = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK),
                GOLD_BOOKMARK = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK),
                GOLD_EYE = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE),
                LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN = PrefsControl.getPlayerPrefInt(PrefsEnum.LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN),
                LAST_CONFEDERAT = PrefsControl.getPlayerPrefBool("ПОСЛЕДНИЙ КОНФЕДЕРАТ"),
                ENDRU_GERRA = PrefsControl.getPlayerPrefBool("ЭНДРЮ ГЕРРА"),
                KOLIBEL_REVOLUZII = PrefsControl.getPlayerPrefBool("КОЛЫБЕЛЬ РЕВОЛЮЦИИ"),
                BESSMERTNIE_POISKI = PrefsControl.getPlayerPrefBool("БЕССМЕРТНЫЕ ПОИСКИ"),
            };
        }

        /// <summary>
        /// Maps the "false" marker to null so callers can test for no last quest with a null check;
        /// load resumes a quest only when this is non-null.
        /// </summary>
        private static string getLastPlayedQuest()
        {
            string lastPlayedQuest = PrefsControl.getPlayerPrefString(PrefsEnum.LAST_PLAYED_QUEST);
            return lastPlayedQuest == "false" ? null : lastPlayedQuest;
        }

        /// <summary>
        /// XML-mapped layout with a &lt;game&gt; root holding quit_time, timer, inc, money, the
        /// current quest_progress and a &lt;scenarios&gt; list of &lt;scenario&gt; elements.
        /// XmlSerializer needs the public parameterless constructor. The other constructor sets
        /// only the four scalar values and leaves quest_progress and scenarios null.
        /// </summary>
        [Serializable, System.Xml.Serialization.XmlRoot("game")]
        public class GameData
        {
            //заполняют сами себя
            public GameData()
            {
            }

            public GameData(string quit_time, int timer, int inc, int money)
            {
                this.quit_time = quit_time;
                this.timer = timer;
                this.inc = inc;
                this.money = money;
            }

            [System.Xml.Serialization.XmlElement("quit_time")]
            public string quit_time { get; set; }

            [System.Xml.Serialization.XmlElement("timer")]
            public int timer { get; set; }

            [System.Xml.Serialization.XmlElement("inc")]
            public int inc { get; set; }

            [System.Xml.Serialization.XmlElement("money")]
            public int money { get; set; }

            [System.Xml.Serialization.XmlElement("quest_progress")]
            public QuestProgress quest_progress { get; set; }

            [System.Xml.Serialization.XmlArray("scenarios")]
            [System.Xml.Serialization.XmlArrayItem("scenario", typeof(ScenarioObj))]
            public ScenarioObj[] scenarios { get; set; }
        }

        /// <summary>
        /// One scenario in the XML layout. Its name is written as an attribute, the other values as
        /// child elements, and the quests as a &lt;quests&gt; list of &lt;quest&gt; elements.
        /// </summary>
        [Serializable]
        public class ScenarioObj
        {
            //заполняют сами себя
            public ScenarioObj()
            {
            }

            public ScenarioObj(string name, string image, int score, string description, string author, bool coming_soon,
                string music)
            {
                this.name = name;
                this.image = image;
                this.score = score;
                this.description = description;
                this.author = author;
                this.coming_soon = coming_soon;
                this.music = music;
            }

            [System.Xml.Serialization.XmlAttribute]
            public string name { get; set; }

            [System.Xml.Serialization.XmlElement("image")]
            public string image { get; set; }

            [System.Xml.Serialization.XmlElement("score")]
            public int score { get; set; }

            [System.Xml.Serialization.XmlElement("description")]
            public string description { get; set; }

            [System.Xml.Serialization.XmlElement("author")]
            public string author { get; set; }

            [System.Xml.Serialization.XmlElement("coming_soon")]
            public bool coming_soon { get; set; }

            [System.Xml.Serialization.XmlElement("music")]
            public string music { get; set; }

            [System.Xml.Serialization.XmlArray("quests")]
            [System.Xml.Serialization.XmlArrayItem("quest", typeof(QuestObj))]
            public QuestObj[] quests { get; set; }
        }

        /// <summary>
        /// One quest in the XML layout, with name and id as attributes. is_passed and
        /// is_sharing_items are kept as strings rather than bools, so their text is whatever the
        /// writer put there.
        /// </summary>
        [Serializable]
        public class QuestObj
        {
            //заполняют сами себя
            public QuestObj()
            {
            }

            public QuestObj(int id, string name, int attempts, int difficulty, string is_passed,
                ChangedItemObj[] items, string is_sharing_items, string description,
                string item_text)
            {
                this.id = id;
                this.name = name;
                this.attempts = attempts;
                this.difficulty = difficulty;
                this.is_passed = is_passed;
                this.items = items;
                this.is_sharing_items = is_sharing_items;
                this.description = description;
                this.item_text = item_text;
            }

            [System.Xml.Serialization.XmlAttribute]
            public string name { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public int id { get; set; }

            [System.Xml.Serialization.XmlElement("attempts")]
            public int attempts { get; set; }

            [System.Xml.Serialization.XmlElement("difficulty")]
            public int difficulty { get; set; }

            [System.Xml.Serialization.XmlElement("is_passed")]
            public string is_passed { get; set; }

            [System.Xml.Serialization.XmlElement("is_sharing_items")]
            public string is_sharing_items { get; set; }

            [System.Xml.Serialization.XmlElement("description")]
            public string description { get; set; }

            [System.Xml.Serialization.XmlElement("item_text")]
            public string item_text { get; set; }

            [System.Xml.Serialization.XmlArray("items")]
            [System.Xml.Serialization.XmlArrayItem("item", typeof(ChangedItemObj))]
            public ChangedItemObj[] items { get; set; }
        }

        /// <summary>
        /// In-progress state of a single quest. questName, questNumber and textHistory are
        /// attributes, alongside the step history, the carried items and the last fork point. items
        /// has no XmlArray attribute, so XmlSerializer names the wrapper after the property and
        /// each entry "items".
        /// </summary>
        [Serializable]
        public class QuestProgress
        {
            //заполняют сами себя
            public QuestProgress()
            {
            }

            public QuestProgress(string questName, string questNumber, string passedSteps, ChangedItemObj[] items,
                QuestForkPoint lastForkPoint, string text_history)
            {
                this.questName = questName;
                this.questNumber = questNumber;
                this.passedSteps = passedSteps;
                this.items = items;
                this.lastForkPoint = lastForkPoint;
                this.textHistory = text_history;
            }

            [System.Xml.Serialization.XmlAttribute]
            public string questName { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string questNumber { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string textHistory { get; set; }

            [System.Xml.Serialization.XmlElement("steps_history")]
            public string passedSteps { get; set; }

            [System.Xml.Serialization.XmlElement("last_fork_point")]
            public QuestForkPoint lastForkPoint { get; set; }

            [System.Xml.Serialization.XmlArrayItem("items", typeof(ChangedItemObj))]
            public ChangedItemObj[] items { get; set; }

            /// <summary>
            /// Builds a debug dump listing the items one per line, or "null" when there are none,
            /// followed by the fork point's own dump.
            /// </summary>
            public override string ToString()
            {
                var result = "\n----------- items -----------";
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        result += "\n" + item;
                    }
                }
                else
                {
                    result += "null";
                }

                return "\n----------- QuestProgress -----------" +
                       "\nquestName: " +
                       "\nquestNumber: " +
                       "\ntextHistory: " +
                       "\npassedSteps: " +
                       result +
                       lastForkPoint;
            }
        }

        /// <summary>
        /// Saved state at the last branching point of a quest. It holds the text history, passed
        /// steps, passed answers and items at that moment, with the same items layout as
        /// QuestProgress.
        /// </summary>
        [Serializable]
        public class QuestForkPoint
        {
            //заполняют сами себя
            public QuestForkPoint()
            {
            }

            public QuestForkPoint(string passedSteps, string textHistory, ChangedItemObj[] items,
                string passedAnswers)
            {
                this.passedSteps = passedSteps;
                this.textHistory = textHistory;
                this.items = items;
                this.passedAnswers = passedAnswers;
            }

            [System.Xml.Serialization.XmlElement("text_history")]
            public string textHistory { get; set; }

            [System.Xml.Serialization.XmlElement("passed_steps")]
            public string passedSteps { get; set; }

            [System.Xml.Serialization.XmlElement("passed_answers")]
            public string passedAnswers { get; set; }

            [System.Xml.Serialization.XmlArrayItem("items", typeof(ChangedItemObj))]
            public ChangedItemObj[] items { get; set; }

            /// <summary>
            /// Debug dump of the fork point's three strings followed by its items one per line, or
            /// "null" when items is null.
            /// </summary>
            public override string ToString()
            {
                var result = "\n----------- fork items -----------";
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        result += "\n" + item;
                    }
                }
                else
                {
                    result += "null";
                }

                return "\n----------- QuestForkPoint -----------" +
                       "\ntextHistory: " + textHistory +
                       "\npassedSteps: " + passedSteps +
                       "\npassedAnswers: " + passedAnswers +
                       result;
            }
        }

        /// <summary>
        /// Keeps a scenario when any of its quests has at least one attempt; scenarios with no
        /// attempts are left out because the loader rebuilds them from static data.
        /// </summary>
        private static List<Scenario> getScenariosWithProgress(List<Scenario> curScenarios)
        {
            return curScenarios.Where(scenario => scenario.getQuests().FirstOrDefault(quest => quest.getAttempts() > 0) != null).ToList();
        }

        /// <summary>
        /// Same attempts &gt; 0 filter at quest level, which keeps every saved quest clear of the
        /// loader's zero-attempt break.
        /// </summary>
        private static List<Quest> getQuestsWithProgress(List<Quest> quests)
        {
            return quests.Where(quest => quest.getAttempts() > 0).ToList();
        }

        /// <summary>
        /// Serializes the live scenarios, counters and prefs into a GameDataFrom213 and passes it
        /// to Saver. Calls made during loading are refused while state is being rebuilt, and a null
        /// list is rejected; both cases only log and return.
        /// </summary>
        public static void save(List<Scenario> curScenarios)
        {
            if (InterfaceControl.loading)
            {
                SimpleLogger.Error("Attempt to save game during loading");
                return;
            }

            if (curScenarios == null)
            {
                Debug.LogError("Attempt to call save with null input scenarios!");
                return;
            }

            try
            {
                // Seconds left on the timer are stored together with DateTime.Now as text, whose
                // format follows the current culture; load passes both to GameControl.loadTimer.
                int sec = Timer.getSecondsLeftInt();
                UserPrefsData userPrefsData = makeUserPrefsData();
                GameDataFrom213 gameData =
                    new GameDataFrom213(DateTime.Now.ToString(),
                        sec,
                        GameControl.getValue(ValueTypeEnum.INK),
                        GameControl.getValue(ValueTypeEnum.MONEY),
                        null,
                        null,
                        userPrefsData,
                        GameControl.getValue(ValueTypeEnum.BOOKMARKS),
                        GameControl.getValue(ValueTypeEnum.EYES),
                        GameControl.getUserId(),
                        GameControl.getBoughtQuestsAsArray());

                // Only scenarios and quests with progress are written. The arrays are sized to
                // those filtered counts, so indexes i and j refer to the filtered lists, not the
                // full ones.
                var curScenariosWithProgress = getScenariosWithProgress(curScenarios);
                gameData.scenarios = new ScenarioObjFrom213[curScenariosWithProgress.Count];
                SimpleLogger.Log(LogType.DEBUG,
                    "Amount of scenarios with progress " + curScenariosWithProgress.Count);

                for (int i = 0; i < curScenariosWithProgress.Count; i++)
                {
                    var scenario = curScenariosWithProgress[i];
                    ScenarioObjFrom213 scenarioObj = new ScenarioObjFrom213(scenario.getName(), scenario.getScore());
                    var questsWithProgress = getQuestsWithProgress(scenario.getQuests());
                    QuestObjFrom213[] questObjs = new QuestObjFrom213[questsWithProgress.Count];
                    SimpleLogger.Log(LogType.DEBUG,
                        "Amount of quests with progress in scenario " + scenario.getName() + " is " +
                        questsWithProgress.Count);
                    for (int j = 0; j < questsWithProgress.Count; j++)
                    {
                        var quest = questsWithProgress[j];
                        questObjs[j] = new QuestObjFrom213(quest.getId(),
                            quest.getName(),
                            quest.getAttempts(),
                            quest.getIsPassed().ToString(),
                            quest.getItems(),
                            quest.getItemsText(),
                            quest.getQuestProgress(),
                            quest.getBookmark(),
                            quest.getFoundSuccessfulEnds()
                        );
                    }

                    scenarioObj.quests = questObjs;
                    gameData.scenarios[i] = scenarioObj;
                }
                SimpleLogger.Log(LogType.DEBUG, "Saving game data: \n" + gameData.ToString());
                Saver.saveGameData(gameData);
            }
            catch (Exception e)
            {
                // On any failure the message is logged, a full reload is started through
                // initGameLoading, and the player is shown an error message box.
                SimpleLogger.Error(e.Message);
                initGameLoading();
                MessageControl.showMessageBox("Ошибка",
                    "Произошла ошибка при сохранении данных игры. Игра будет загружена с последнего успешного сохранения, приносим свои извинения. Мы работаем над этим!");
            }
        }


        /// <summary>
        /// File names for the main and backup game-data files; unlike REMOTE_SAVE_NAME these are
        /// mutable static fields rather than constants.
        /// </summary>
        public static string FILE_NAME = "QM_GAME_DATA.dat";
        public static string BACKUP_FILE_NAME = "QM_GAME_DATA_BACKUP.dat";
    }
}
