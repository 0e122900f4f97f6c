/*
 * Holds one scenario's quest list and running score, and drives the main-screen view of that
 * scenario. Quests are added through addQuest and later refreshed from saved data through
 * updateQuestData, which matches them by name. show paints the background, title, author, score
 * and availability state, and hands load to the info panel. tryToLoad puts an age-restriction
 * dialog in front of load; load rebuilds the quest scroll list in id order from 1, telling each
 * quest whether the quest before it was passed. Score gains from passed quests and found endings
 * go both to this scenario's score and to the global GameControl score.
 */
using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.InterfaceObjects;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects {
    public class Scenario {

        /// <summary>
        /// Tint for the background image in show when the scenario is not available.
        /// </summary>
        private static readonly Color COOMING_SOON_COLOR = new Color(0.882f, 0.6745f, 0.6745f);

        /// <summary>
        /// Kept in insertion order. load walks ids 1..Count and getQuest(int) throws for an absent
        /// id, so quest ids are expected to run contiguously from 1.
        /// </summary>
        private List<Quest> quests;
        private string imageName, name, author;
        private int score;

        public Scenario(string name, int score = 0) {
            this.name = name;
            this.score = score;
            // Image name and author are looked up once, from static data keyed by the scenario
            // name.
            imageName = GameStaticData.getScearionImage(name);
            author = GameStaticData.getAuthor(name);
            quests = new List<Quest>();
        }
        /// <summary>
        /// Запись квеста в сценарий</summary>
        public void addQuest(int id, string name, int attempts, bool isPassed, ChangedItemObj[] items, string itemText, SaveLoader.QuestForkPoint progress, SaveLoader.QuestForkPoint bookmark, int[] foundSuccessfulEnds) {
            // Each Quest gets a back-reference to this scenario. There is no duplicate check:
            // adding the same name twice keeps both entries, and name lookups return the first
            // one.
            quests.Add(new Quest(id, name, attempts, isPassed, this, items, itemText, progress, bookmark, foundSuccessfulEnds));
        }

        /// <summary>
        /// Обновление данных квеста в сценарии</summary>
        public void updateQuestData(string name, int attempts, bool isPassed, ChangedItemObj[] items, string itemText, SaveLoader.QuestForkPoint progress, SaveLoader.QuestForkPoint bookmark, int[] foundSuccessfulEnds) {
            // The first quest with this name wins. A missing quest is only logged and the update
            // is skipped, unlike the id lookup, which throws.
            var toBeLoaded = quests.Find(item => item.getName() == name);
            if (toBeLoaded == null) {
                SimpleLogger.Error("Attempt to update quest not existing in scenario object, quest: " + name);
                return;
            }

            toBeLoaded.setAttempts(attempts);
            toBeLoaded.setIsPassed(isPassed);
            toBeLoaded.setItems(items);
            toBeLoaded.setItemsText(itemText);
            toBeLoaded.setQuestProgress(progress);
            toBeLoaded.setBookmark(bookmark);
            toBeLoaded.setListOfSuccessfulEnds(foundSuccessfulEnds);
        }

        public ChangedItemObj[] getQuestStartItems(int id) {
            // A quest starts with the items left at the end of the quest before it: id 3 returns
            // getQuest(2).getItems(). Quest 1 starts with null, and an id with no predecessor
            // makes getQuest throw.
            if (id == 1) return null;

            return getQuest(id - 1).getItems();
        }

        /// <summary>
        /// Получение квеста по названию</summary>
        public Quest getQuest(string name) {
            // Returns null both when the list is null and when no quest has this name.
            if (quests == null) return null;

            foreach (Quest quest in quests) {
                if (quest.getName() == name)
                    return quest;
            }

            return null;
        }

        /// <summary>
        /// Найдена новая успешная концовка, начисление очков</summary>
        public void newSuccessfulEndFound() {
            // Each newly found successful ending adds 25 to both this scenario and the global
            // score. For example, a scenario score of 100 becomes 125.
            score += 25;
            GameControl.addScore(25);

            InterfaceControl.updateScenarioScoreText(score);
        }

        /// <summary>
        /// Пересчет очков для сценария, необходимо при внедрении очков за успешные концовки</summary>
        public void recalcScenarioScore() {
            // Rebuilds the score purely from per-quest scores, replacing any increments applied
            // earlier. The global GameControl score is not changed here.
            int result = 0;
            foreach (Quest quest in quests) {
                result += quest.getQuestScore();
            }

            score = result;

            InterfaceControl.updateScenarioScoreText(score);
        }


        /// <summary>
        /// Пройден очередной квест, нужно отобразить награду и дать возможность перейти на следующий</summary>
        public void questPassed(int id, int score) {
            // The same points go to the global total and to this scenario, and the shown scenario
            // score is refreshed.
            GameControl.addScore(score);
            this.score += score;
            InterfaceControl.updateScenarioScoreText(this.score);

            //если есть следующий квест разблокировать его
            if (quests.Count > id) {
                // With 5 quests, passing quest 4 unlocks quest 5. Passing quest 5 unlocks nothing,
                // because 5 > 5 is false.
                getQuest(id + 1).unlock();
            }
        }

        /// <summary>
        /// Linear search by id. It throws instead of returning null, so callers do no null checks.
        /// </summary>
        private Quest getQuest(int id) {
            foreach (Quest quest in quests) {
                if (quest.getId() == id) {
                    return quest;
                }
            }

            throw new Exception("Now found quest with id " + id + ", something went wrong");
        }

        public string getName() {
            return name;
        }

        public string getImageName() {
            return imageName;
        }

        public string getAuthor() {
            return author;
        }

        public int getQuestsNum() {
            return quests.Count;
        }

        public int getScore() {
            return score;
        }

        public List<Quest> getQuests() {
            // Returns the live list, not a copy, so callers share this scenario's quest state.
            return quests;
        }

        //=========================================================
        //ACTIONS METHOD
        /// <summary>
        /// Отображение стартового экрана для данного сценария</summary>
        public void show() {
            //установка фонового изображения и текста
            GameObject background = GameObject.Find("BackgroundImage");
            Image backgroundSprite = background.GetComponent<Image>();
            // The sprite is loaded from Resources under the scenario background folder by image
            // name. If no asset has that name, the sprite is set to null.
            backgroundSprite.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/MainScreen/ScenarioBackgrounds/" + imageName);

            GameObject panelText = GameObject.Find("ScenarioName");
            Text textIn = panelText.GetComponent<Text>();
            textIn.text = name;

            GameObject author = GameObject.Find("AutorName");
            Text autorText = author.GetComponent<Text>();
            autorText.text = $"автор: {this.author}";

            Button backgroudButton = background.GetComponent<Button>();

            InterfaceControl.updateScenarioScoreText(score);

            // An unavailable scenario is tinted, its background is not clickable, the coming-soon
            // marker shows and the info panel is hidden. An available one plays its music and
            // wires the info panel to load. The lock panel is updated in both cases.
            if (!GameStaticData.isScenarioAvailable(name)) {
                backgroundSprite.color = COOMING_SOON_COLOR;
                backgroudButton.interactable = false;
                InterfaceControl.setComingSoonVisiability(true);
                PanelInfo.hideScenarioInfo();
                InterfaceControl.setButtonInfoInteractivity(false);
            } else {
                backgroundSprite.color = Color.white;
                backgroudButton.interactable = true;
                InterfaceControl.setComingSoonVisiability(false);
                MusicControl.playMusic(GameStaticData.getMusic(name));
                // The info panel receives load itself as its callback.
                PanelInfo.updateScenarioInfo(name, load);
                InterfaceControl.setButtonInfoInteractivity(true);
            }

            updateLockPanel();
        }

        private void updateLockPanel() {
            // Locked scenarios show the lock panel with their cost taken from static data.
            if (!isAccessFree()) {
                var costOfScenario = GameStaticData.getCostOfScenario(name);
                ScenarioLockPanel.show(costOfScenario);
            } else {
                ScenarioLockPanel.hide();
            }
        }

        public bool isAccessFree() {
            try {
                var costOfScenario = GameStaticData.getCostOfScenario(name);
                // A scenario is free when its cost is 0 or when the player pref stored under the
                // scenario name is true. Any exception from the cost lookup or prefs is logged and
                // treated as locked.
                return costOfScenario == 0 || PrefsControl.getPlayerPrefBool(name);
            } catch (Exception exc) {
                SimpleLogger.Error(exc);
                return false;
            }
        }

        public void dispose() {
            foreach (Quest quest in quests) {
                quest.dispose();
            }
        }

        /// <summary>
        /// Reports to analytics whether the player accepted the age warning for this story.
        /// </summary>
        private void sendViolenceAwareEvent(bool isAccepted) {
            var parameters = new Dictionary<string, string>
            {
                {"action", "violence_aware"},
                {"story_name", name},
                {"result", $"{isAccepted}"}
            };
            AnalyticsClient.sendEvent(EventEnum.dialog_result, parameters);
        }
        public void tryToLoad() {
            // For age-restricted scenarios, Continue loads the quests and then sends an accepted
            // event. Cancel closes the current scenario and sends a declined event.
            if (GameStaticData.isAgeRestricted(name)) {
                MessageControl.showDialog("ВНИМАНИЕ",
                     GameStaticData.getScenarioSpecialMessage(name),
                     "Продолжить",
                     "Отменить",
                     () => { load(); sendViolenceAwareEvent(true);  },
                     () => {
                         GameControl.closeCurrentScenario();
                         sendViolenceAwareEvent(false);
                     },
                    DialogBoxImageEnum.EMPTY,
                    TextAlignmentOptions.Center);
            } else {
                load();
            }
        }

        public void load() {
            //подготавливаем панель
            GameObject questScroll = GameObject.Find("ScrollQuest");

            //полная очистка панели со старыми квестами
            foreach (Transform child in questScroll.transform) {
                // Unity's Destroy takes effect at the end of the frame, so the old rows still
                // exist while the new ones are added in this frame.
                UnityEngine.Object.Destroy(child.gameObject);
            }

            //вычислим размер элемента
            GameObject questPanel = GameObject.Find("PanelQuest");
            RectTransform questRect = questPanel.GetComponent<RectTransform>();
            float height = questPanel.GetComponent<RectTransform>().rect.height;
            // Each row is 14.86% of the panel height. For example, a panel 700 units tall gives
            // rows about 104 units high.
            float elementHeight = height * 0.1486f;// квесты будут занимать примерно 1/7 панели

            //создание элементов квеста
            bool preveuseQuestResolved = false;
            // The first quest is told false. Each later quest gets the passed flag of the quest
            // before it; for example, if quest 1 is passed, quest 2 receives true.
            for (int id = 1; id <= quests.Count; id++) {
                var quest = getQuest(id);
                quest.load(questScroll, elementHeight, preveuseQuestResolved);
                preveuseQuestResolved = quest.getIsPassed();
            }

            if (!GameStaticData.isScenarioFinished(name)) {
                // For unfinished scenarios, a "to be continued" row is appended after the last
                // quest.
                addToBeContinuedButton(questScroll, elementHeight);
            }

            // Quest 1 is unlocked after every rebuild, whatever the saved progress. This throws if
            // there is no quest with id 1.
            getQuest(1).unlock();

            //прокрутка вверх
            questPanel.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;

        }

        private void addToBeContinuedButton(GameObject parent, float questHeight) {
            var button = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/ToBeContinuedPanel"), Vector3.zero, Quaternion.identity);
            button.transform.SetParent(parent.transform);
            var visualElement = button.GetComponent<LayoutElement>();
            // The row is 70% of a quest row's height.
            visualElement.minHeight = questHeight * 0.7f;

            button.GetComponent<Button>().onClick.AddListener(() => {
                MessageControl.showToastMessage("Эта история еще выходит. Ждите новые квесты уже в ближайших обновлениях!\n");
            });

            RectTransform buttonRect = button.GetComponent<RectTransform>();
            // SetParent keeps the world transform by default, so the local position and scale are
            // reset to fit the layout.
            buttonRect.anchoredPosition3D = Vector3.zero;
            buttonRect.localScale = Vector3.one;
        }
    }
}
