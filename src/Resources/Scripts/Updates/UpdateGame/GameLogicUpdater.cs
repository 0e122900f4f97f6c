/*
 * Migrates saved game state when a player upgrades from an older build. runGameLogicUpdate takes
 * the last played version as an integer, such as 280, and calls each step in a fixed order. Each
 * step acts only when that version is below its threshold, so a player coming from an old build
 * runs every matching step in one pass. The steps adjust resources and preferences and add quests
 * and scenarios to the passed list, which they change in place. The last step recalculates scores
 * over that list. The show*UpdateInfo methods separately display release notes, and one of them
 * grants items.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.SaveLoad;
using Resources.Scripts.Controls.GoogleServices;
using Resources.Scripts.GameObjects.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Resources.Scripts.Updates.UpdateGame
{
    public class GameLogicUpdater
    {
        public static void runGameLogicUpdate(int lastPlayedVersion, List<Scenario> scenarios)
        {
            // Order matters: the quest and scenario additions run before the 280 step, so the
            // score it sums includes them.
            rapeAllHackersFrom224(lastPlayedVersion);
            addNewQuestsTo_Na_krayu_svetaFrom229(lastPlayedVersion, scenarios);
            addStory_EKSPEDICIA_From239(lastPlayedVersion, scenarios);
            notPassPlayerLearningAgain256(lastPlayedVersion);
            updatesSince257(lastPlayedVersion);
            addRandomEndsAndSendEventsSince280(lastPlayedVersion, scenarios);
        }

        private static void addRandomEndsAndSendEventsSince280(int lastPlayedVersion, List<Scenario> scenarios)
        {
            // Every passed quest gets the first successful ending listed in MiniQuestCatalog, not
            // a chosen one. First throws if a passed quest has no listed successful ending.
            if (lastPlayedVersion < 280)
            {
                var globalScore = 0;
                foreach (var scenario in scenarios)
                {
                    scenario.getQuests().ForEach(quest =>
                    {
                        if (quest.getIsPassed())
                        {
                            var successfulEnds = MiniQuestCatalog.instance.getSuccessfulEndsOfQuest(quest.getName());
                            var successfulEnd = successfulEnds.First();
                            quest.addFirstSuccessfulEndDuringMigration(successfulEnd);
                            // Each passed quest reports a score of 25, as the string "25",
                            // matching the bonus mentioned in the 2.8.0 notes.
                            AnalyticsClient.sendEvent(EventEnum.successful_end_found, new Dictionary<string, string>
                            {
                                {"questName", quest.getName()},
                                {"author", scenario.getAuthor()},
                                {"score", string.Empty + 25},
                                {"step_history", string.Empty + successfulEnd}
                            }, false);
                        }
                    });
                    // Scenario scores are recalculated after the endings are added, and their sum
                    // replaces the global score through GameControl.loadScore.
                    scenario.recalcScenarioScore();
                    globalScore += scenario.getScore();
                }
                GameControl.loadScore(globalScore);
            }
        }

        //2.8.2
        public static void show282UpdateInfo()
        {
            MessageControl.showMessageBox("Обновление 2.8.2", "Информация по обновлению: \n* Новая длинная фентези история \"Свет и Тьма\". \nЭта первая, из продолжительных историй, которые уже почти готовы! Их идея в том, что одна такая история будет состоять из 10+ квестов, которые будут выходить постепенно, стабильно в 1-2 недельных обновлениях. \n\n* Вновь доступна реклама за награду в магазине, также ее таймер уменьшен с 60 до 20 минут! Приносим свои извинения за возникшие с ней проблемы, это было связано с нашим провайдером рекламы.\n\n* Поправлены небольшие ошибки квестов/баги\n\nЖелаем приятной игры!");
        }

        //2.8.0
        public static void show280UpdateInfo()
        {
            // The +25 in the text is concatenated as a number and matches the score sent during
            // the 280 migration.
            MessageControl.showMessageBox("Обновление 2.8.0", "Информация по обновлению: \n* Теперь Вы можете просматривать статистику квестов. Просто нажмите на доступный квест или треугольную кнопку слева от названия\n\n* С этого момента все новые найденные успешные концовки квестов дают дополнительно +" + 25 + " очков и +5 эссенций. ВНИМАНИЕ: Во всех ранее пройденных квестах, найденная успешная концовка будет выбрана случайно! Это вынужденная мера, чтобы начислить дополнительные очки за пройденные квесты. Приносим свои извинениия за возможные неудобства.\n\n* Новая история <b>\"Хроники: Новая Эра\"</b>\n\n* Новая история <b>\"Право на побег 3\"</b>\n\nЖелаем приятной игры!");
        }

        //2.7.3
        public static void show273UpdateInfo()
        {
            // The 5 Eye items and 3 Bookmarks promised in the text are granted by the callback
            // passed with the message box, so they arrive only when that callback is invoked.
            MessageControl.showMessageBox("Обновление 2.7.3", "Мы активно развиваем наше приложение и рады поделиться с Вами некоторыми обновлениями: " +
                                                              "\n* новая история <b>\"Разделенные Войной\"</b>, желаем приятной игры!" +
                                                              "\n\n* новый предмет - <b>Закладка</b>. Закладки могут быть использованы, чтобы сделать \"сохранение\" в любом месте квеста. Начиная квест снова, Вы сможете продолжить прохождение с места закладки! Будьте рассудительны, ведь в каждом квесте можно иметь лишь 1 активную закладку. Чтобы использовать - просто нажмите на маленькую иконку закладки при игре в квест." +
                                                              "\n\n* новый предмет - <b>Всевидящее Око</b>. Этот особый предмет, позволяет заглянуть в будущее и узнать, как Ваш выбор повлияет на сюжет. Он не покажет изменений инвентаря или доступных действий. Чтобы использовать - просто жмите на значек Ока на кнопке действий при игре в квест." +
                                                              "\n\n* Вы получаете <b>3</b> Закладки и <b>5</b> предметов Всевидящего Ока. Опробуйте новые предметы прямо сейчас!" +
                                                              "\n\n* в игре появились <b>промо-коды</b> на эссенцию! Чтобы получить код, вступайте в наши группы в ВК/Facebook/Instagram, где мы будем регулярно их разыгрывать и делиться с нашими подписчиками. Ссылки можно найти при нажатии на кнопку сердца." +
                                                              "\n\n* П.С.: обязательно загляните в <b>магазин</b>, там много новых интересных вещей! ;)", () =>
            {
                GameControl.addEyes(5);
                GameControl.addBookmark(3);
            }, TextAlignmentOptions.Left);
        }

        private static void updatesSince257(int lastPlayedVersion)
        {
            if (lastPlayedVersion < 257)
            {
                // Players coming from builds before 257 see the sign-in prompt once during this
                // migration.
                AuthenticationControl.showSignInMessage();
                // A reload time longer than 2700 seconds is lowered to 2700 in memory and in the
                // saved TIME_RELOAD preference; shorter values stay as they are.
                if (Assets.Resources.Scripts.Sources.Settings.inkReloadTimeSeconds > 2700)
                {
                    Assets.Resources.Scripts.Sources.Settings.inkReloadTimeSeconds = 2700;
                    PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD, 2700);
                }
            }
        }
        
        private static void notPassPlayerLearningAgain256(int lastPlayedVersion)
        {
            // Marking learning as passed means players coming from 256 or earlier are not sent
            // through it again.
            if (lastPlayedVersion <= 256)
            {
                PrefsControl.savePlayerPref(PrefsEnum.LEARNING_PASSED, true);
            }
        }

        private static void rapeAllHackersFrom224(int lastPlayedVersion)
        {
            if (lastPlayedVersion <= 223)
            {
                // Accounts coming from 223 or earlier with more than 5000 money or more than 300
                // ink have both released and the ADD_BLOCK preference cleared, then are told why.
                if (GameControl.getValue(ValueTypeEnum.MONEY) > 5000 || GameControl.getValue(ValueTypeEnum.INK) > 300)
                {
                    GameControl.releaseMoney();
                    GameControl.releaseInk();
                    PrefsControl.savePlayerPref(PrefsEnum.ADD_BLOCK, false);
                    MessageControl.showMessageBox("Хакерство", "Внимание! Ваш игровой аккаунт подозревается во взломе игры. К сожалению, все игровые ресурсы будут обнулены, а данный аккаунт исключен из рейтинга." +
                                                               "\nМы просим уважать наш труд, ведь ломая продукт - Вы вредите ему." +
                                                               "\nЕсли Вы считаете, что произошло недоразумение - свяжитесь, пожалуйста, с нами через почту, указанную на странице приложения. Мы проверим данные и, в случае ошибки, обязаетельно Вам поможем!" +
                                                               "\nКоманда Brinorio.");
                    // The reason "1" identifies this migration check among hack_detected events.
                    AnalyticsClient.sendEvent(EventEnum.hack_detected, new Dictionary<string, string>
                    {
                        {"reason", "1"}
                    }, true);
                }
            }
        }

        private static void addNewQuestsTo_Na_krayu_svetaFrom229(int lastPlayedVersion, List<Scenario> scenarios)
        {
            if (lastPlayedVersion < 229)
            {
                foreach (var scenario in scenarios)
                {
                    // Matching is by exact scenario name, so every scenario with this name gets
                    // quests 6 and 7.
                    if (scenario.getName() == "НА КРАЮ СВЕТА")
                    {
                        scenario.addQuest(6, "Потерянный рай", 0, false, null, null, null, null, null);
                        scenario.addQuest(7, "Кира в тот день (Бонус)", 0, false, null, null, null, null, null);
                    }
                }
            }
        }

        private static void addStory_EKSPEDICIA_From239(int lastPlayedVersion, List<Scenario> scenarios)
        {
            // The threshold includes 239, so a player on that build may already have the scenario;
            // the name check below prevents adding a duplicate.
            if (lastPlayedVersion <= 239)
            {
                bool isScenarioCreated = false;
                foreach (var scenario in scenarios)
                {
                    if (scenario.getName() == "ХРОНИКИ: ЭКСПЕДИЦИЯ")
                    {
                        isScenarioCreated = true;
                    }
                }

                if (!isScenarioCreated)
                {
                    // The new scenario starts with score 0 and seven unpassed quests numbered 1 to
                    // 7, and it is appended to the caller's list.
                    var addedScenario = new Scenario("ХРОНИКИ: ЭКСПЕДИЦИЯ", 0);
                    addedScenario.addQuest(1, "Торговый пост", 0, false, null, null, null, null, null);
                    addedScenario.addQuest(2, "Деревня в снегах", 0, false, null, null, null, null, null);
                    addedScenario.addQuest(3, "Долгая дорога", 0, false, null, null, null, null, null);
                    addedScenario.addQuest(4, "Рэвен Мэл", 0, false, null, null, null, null, null);
                    addedScenario.addQuest(5, "Тропический атолл", 0, false, null, null, null, null, null);
                    addedScenario.addQuest(6, "Изнанка", 0, false, null, null, null, null, null);
                    addedScenario.addQuest(7, "Попутного ветра", 0, false, null, null, null, null, null);
                    scenarios.Add(addedScenario);
                }
            }
        }
    }
}
