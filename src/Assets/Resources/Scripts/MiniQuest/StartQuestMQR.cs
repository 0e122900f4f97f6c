/*
 * Drives the scripted start quest scene. Start finds the quest whose name equals START_QUEST_NAME
 * in the catalog, wires the skip button and shows the quest's start step. updatePanel renders a
 * step's description, splits it into pages, and builds one button per answer whose condition
 * passes against the visited step ids and current items. Each button plays a click sound and runs
 * the answer's action with currentItems. Listeners tied to certain step ids save gender and
 * preferred genre to player prefs and send analytics. Skipping or ending returns to the main scene
 * and shows an award icon whose sprite is named from those two prefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.MiniQuest.Structure;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.StartQuest;
using Assets.Resources.Scripts.Utils;
using JetBrains.Annotations;
using Resources.Scripts.Controls;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.MiniQuest {
    public class StartQuestMQR : MonoBehaviour {
        /// <summary>
        /// Compared by exact string equality against each quest's name in getStartQuestNumber.
        /// </summary>
        private const string START_QUEST_NAME = "Стартовый квест";

        #region Components

        public GameObject questPanel;
        public GameObject descriptionText;
        public GameObject buttonsScroll;
        public GameObject buttonsParent;
        public GameObject nextPageButton;
        public GameObject prevPageButton;
        public GameObject passButton;
        /// <summary>
        /// Set in runQuest to the ButtonsParent height divided by 3.3, so about three answer
        /// buttons fit in view; for example, 330 px gives 100 px per button.
        /// </summary>
        private float buttonHeight;
        /// <summary>
        /// Holds the buttons built for the step on screen; destroyAllButtons empties it before the
        /// next step is drawn.
        /// </summary>
        private readonly List<GameObject> buttons = new List<GameObject> ();
        /// <summary>
        /// Last genre code picked in determinePlayerIcon, the same value written to
        /// PREFERRED_GENRE.
        /// </summary>
        private string iconName = string.Empty;
        private MusicControl audioSource;
        private const string BACKGROUND_MUSIC_NAME = "start_quest_music";

        #endregion

        /// <summary>
        /// Passed to every answer action and condition check; starts empty in Start.
        /// </summary>
        private List<ChangedItemObj> currentItems;
        private List<ItemObj> itemsDescriptions;
        /// <summary>
        /// Ids of every step shown, in display order, appended by updatePanel; a revisited step is
        /// added again; ConditionChecker reads it to filter answers.
        /// </summary>
        private List<int> passedSteps;

        private static StartQuestMQR _instance;

        /// <summary>
        /// Lazily finds the first StartQuestMQR in the loaded scene and caches it; throws if the
        /// scene has none.
        /// </summary>
        public static StartQuestMQR instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<StartQuestMQR> ();
                    if (_instance == null) {
                        throw new Exception ("Can't find StartQuestMQR in scene");
                    }
                }

                return _instance;
            }
        }

        protected StartQuestMQR () {}

        /// <summary>
        /// Returns the position of the matching quest in questsMap.Values order, or throws if none
        /// matches. Start then indexes questsMap.ToList() with it, which lines up because both
        /// enumerate the same unmodified map in the same order.
        /// </summary>
        private int getStartQuestNumber () {
            var questList = StartMiniQuestCatalog.instance.questsMap.Values.ToList<IMiniQuest> ();
            for (var i = 0; i < questList.Count; i++) {
                var quest = questList[i];
                if (quest.name == START_QUEST_NAME) {
                    return i;
                }
            }

            throw new Exception ("Not found quest with nameme Стартовый квест in the list of quests.");
        }

        [UsedImplicitly]
        private void Start () {
            currentItems = new List<ChangedItemObj> ();
            passedSteps = new List<int> ();
            var numberOfStartQuest = getStartQuestNumber ();
            var startQuest = StartMiniQuestCatalog.instance.questsMap.ToList () [numberOfStartQuest].Value;
            // Only a null value stored in the map reaches here; a missing name already threw in
            // getStartQuestNumber.
            if (startQuest == null) {
                throw new Exception ("Quest not found in questMap by name:Стартовый квест");
            }

            itemsDescriptions = startQuest.getItemsDescriptions ();
            setPlayerPrefs ();
            MessageControl.instantiateForNewScene (TScenes.StartQuestScene);
            // The skip button asks for confirmation first; on confirm it sets START_QUEST_PASSED
            // and then runs the same return sequence as endQuest.
            passButton.GetComponent<Button> ().onClick.AddListener (delegate {
                MessageControl.showDialog (
                    "Пропустить предысторию",
                    "Вы хотите пропустить предысторию и перейти к игре (Вы сможете перепройти её)?",
                    delegate {
                        PrefsControl.savePlayerPref (PrefsEnum.START_QUEST_PASSED, true);
                        InterfaceControl.loadPlayerPicture ();
                        MusicControl.playMusic ("wild_west");
                        QuestDataControl.resumeMainScene ();
                        showIconAward ();
                        return;
                    },
                    DialogBoxImageEnum.EMPTY,
                    TextAlignmentOptions.Center
                );
                return;
            });
            // Must be assigned before runQuest, because updatePanel subscribes
            // audioSource.playMightClick on every answer button it creates.
            audioSource = GameObject.Find ("MusicObjectContainer").GetComponent<MusicControl> ();
            runQuest (startQuest);
            // The Main Camera, if found, is switched off only after the quest panel has been
            // drawn.
            var mainCamera = GameObject.Find ("Main Camera");
            if (mainCamera != null) {
                mainCamera.SetActive (false);
            }

            LoadingScreen.hide ();
            MusicControl.playMusic (BACKGROUND_MUSIC_NAME);
        }

        /// <summary>
        /// Static so the skip dialog and endQuest can both call it. It places the IconAward prefab
        /// under CanvasMain and stretches it. Clicking it destroys the icon. The sprite name is the
        /// genre pref followed by the gender pref: genre "3" and gender "2" load PlayerIcons/32.
        /// Any exception is logged, not rethrown.
        /// </summary>
        public static void showIconAward () {
            try {
                var iconAward =
                    (GameObject)Instantiate (
                        UnityEngine.Resources.Load ("Prefabs/IconAward"),
                        Vector3.zero, Quaternion.identity
                    );
                iconAward.transform.SetParent (GameObject.Find ("CanvasMain").transform);
                var rect = iconAward.GetComponent<RectTransform> ();
                rect.anchoredPosition3D = Vector3.zero;
                rect.localScale = Vector3.one;
                rect.offsetMin = Vector3.zero;
                rect.offsetMax = Vector3.one;
                var btn = iconAward.GetComponent<Button> ();
                btn.onClick.AddListener (delegate {
                    Destroy (iconAward);
                    return;
                });
                var image = iconAward.transform.Find ("Panel/Image").gameObject.GetComponent<Image> ();
                image.sprite = UnityEngine.Resources.Load<Sprite> (
                    "Images/Interface/RatingScene/PlayerIcons/" +
                    PrefsControl.getPlayerPrefString (PrefsEnum.PREFERRED_GENRE) +
                    PrefsControl.getPlayerPrefString (PrefsEnum.GENDER)
                );
            } catch (Exception e) {
                SimpleLogger.Error (e);
            }
        }

        /// <summary>
        /// Despite its name, it only sets the description font size to 45; failures are written to
        /// the Unity log.
        /// </summary>
        private void setPlayerPrefs () {
            try {
                descriptionText.GetComponent<TextMeshProUGUI>().fontSize = 45;
            } catch (Exception e) {
                Debug.Log (e);
            }
        }

        /// <summary>
        /// buttonHeight is computed before updatePanel because CreateButton sizes each answer
        /// button with it; the method always returns true.
        /// </summary>
        public bool runQuest (IMiniQuest startQuest) {
            questPanel.SetActive (true);
            buttonHeight = GameObject.Find ("ButtonsParent").GetComponent<RectTransform> ().rect.height / 3.3f;
            updatePanel (startQuest.getStartStep ());
            return true;
        }

        /// <summary>
        /// Static, so the value outlives this component; it holds this default until the nick panel
        /// is confirmed, and step 60's text embeds it.
        /// </summary>
        static string playerNickName = "Questomaniac";

        private void destroyAllButtons () {
            foreach (var button in buttons) {
                Destroy (button);
            }

            buttons.Clear ();
        }

        /// <summary>
        /// Called after each new description: it shows page 1, disables Prev, and enables Next only
        /// when pageCount is not 1.
        /// </summary>
        private void updatePageButtonsCondition () {
            var pagesCount = descriptionText.GetComponent<TextMeshProUGUI> ().textInfo.pageCount;
            descriptionText.GetComponent<TextMeshProUGUI> ().pageToDisplay = 1;
            prevPageButton.GetComponent<Button> ().interactable = false;
            nextPageButton.GetComponent<Button> ().interactable = pagesCount == 1 ? false : true;
        }

        /// <summary>
        /// Reads the page before changing it. With 3 pages on page 2, forward moves to page 3 and,
        /// since 2 equals 3 - 1, disables Next. Backward from page 2 moves to page 1 and disables
        /// Prev. Single-page text is ignored, and a move past either end only re-enables the
        /// opposite button.
        /// </summary>
        public void switchTextPage (bool toNext) {
            var curPageToDisplay = descriptionText.GetComponent<TextMeshProUGUI> ().pageToDisplay;
            var pagesCount = descriptionText.GetComponent<TextMeshProUGUI> ().textInfo.pageCount;
            if (pagesCount == 1) {
                return;
            }

            if (toNext) {
                prevPageButton.GetComponent<Button> ().interactable = true;

                if (curPageToDisplay != pagesCount) {
                    MusicControl.playPageSlipSound ();
                    descriptionText.GetComponent<TextMeshProUGUI> ().pageToDisplay++;
                } else return;

                if (curPageToDisplay == pagesCount - 1)
                    nextPageButton.GetComponent<Button> ().interactable = false;
            } else {
                nextPageButton.GetComponent<Button> ().interactable = true;

                if (curPageToDisplay != 1) {
                    MusicControl.playPageSlipSound ();
                    descriptionText.GetComponent<TextMeshProUGUI> ().pageToDisplay--;
                } else return;

                if (curPageToDisplay == 2)
                    prevPageButton.GetComponent<Button> ().interactable = false;
            }
        }

        public void updatePanel (MiniStep step) {
            // The id is recorded before answers are filtered, so conditions already count the
            // current step as passed.
            passedSteps.Add (step.id);
            buttonsParent.GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;
            destroyAllButtons ();
            // Step 60 replaces its description with a fixed sentence that embeds playerNickName,
            // so the nick entered earlier appears here.
            if (step.id == 60) {
                step._description = string.Format (
                    "Закрыв глаза, вы пытаетесь собраться с мыслями. Осколки памяти формируют образ, он приобретает очертания, образуя собой надпись: \"{0}\", - мысленно прочитав её, вы чувствуете удовлетворённость.",
                    playerNickName
                );
            }

            descriptionText.GetComponent<TextMeshProUGUI> ().text =
                HelpingUtil.addTabulatingAndRemoveEmptyFromEnd (step._description);
            // Forces TextMeshPro to lay out the new text now, so textInfo.pageCount is current
            // when updatePageButtonsCondition reads it.
            descriptionText.GetComponent<TextMeshProUGUI>().ForceMeshUpdate ();
            updatePageButtonsCondition ();
            foreach (var answer in step.answers) {
                // Answers whose condition fails get no button at all.
                if (!ConditionChecker.checkCondition (answer.condition, passedSteps, currentItems, itemsDescriptions)) {
                    continue;
                }

                var buttonPlayer = CreateButton (answer.text, buttonsScroll, buttonHeight);

                // A local copy gives each click delegate its own answer reference.
                var answerStepForLoop = answer;

                //Делаем звук нажатия на любой вариант ответа
                buttonPlayer.GetComponent<Button> ().onClick.AddListener (audioSource.playMightClick);

                // This answer defers its action until the nick panel is confirmed; readPlayerNick
                // runs the action after the nick is saved.
                if (answer.text == "меня зовут...") {
                    buttonPlayer.GetComponent<Button> ().onClick.AddListener (
                        delegate {
                            readPlayerNick (delegate { answerStepForLoop.action (currentItems); });
                            return;
                        }
                    );
                } else {
                    buttonPlayer.GetComponent<Button> ().onClick.AddListener (
                        delegate { answerStepForLoop.action (currentItems); });
                }

                // Runs once for every visible answer on step 1, resetting the intro text source
                // each time.
                if (step.id == 1)
                    StartQuestTextSource.reset ();

                // These step listeners are added after the action listener, so they run after the
                // answer's action. Steps 20 and 58 set the player icon from the answer text. Step
                // 53 also sends the answer as an analytics event. Step 21 only enables the skip
                // button.
                if (step.id == 20) {
                    buttonPlayer.GetComponent<Button> ().onClick.AddListener (
                        answerClick (answer)
                    );
                } else if (step.id == 58) {
                    buttonPlayer.GetComponent<Button> ().onClick.AddListener (
                        answerClick (answer)
                    );
                } else if (step.id == 53) {
                    buttonPlayer.GetComponent<Button> ().onClick.AddListener (
                        answerClickWithEvent (answer, EventEnum.start_quest_answer)
                    );
                } else if (step.id == 21)
                    passButton.GetComponent<Button> ().interactable = true;

                buttons.Add (buttonPlayer);
            }
        }

        /// <summary>
        /// The returned delegate sends eventName with the answer text under the key "text", then
        /// applies determinePlayerIcon to the same text.
        /// </summary>
        private UnityEngine.Events.UnityAction answerClickWithEvent (Answer answer, EventEnum eventName) {
            return delegate {
                var answerText = answer.text;
                AnalyticsClient.sendEvent (
                    eventName,
                    new Dictionary<string, string> {
                        {"text", answerText},
                    },
                    false
                );
                determinePlayerIcon (answerText);
            };
        }

        private UnityEngine.Events.UnityAction answerClick (Answer answer) {
            return delegate {
                determinePlayerIcon (answer.text);
            };
        }

        /// <summary>
        /// Matches exact answer text. The two gender answers save GENDER as "1" or "2" and send
        /// user info. The five genre answers save PREFERRED_GENRE as codes 1 to 5. Any other text
        /// changes nothing.
        /// </summary>
        private void determinePlayerIcon (string selectedText) {
            switch (selectedText) {
                case "Парня": {
                    var gender = "1";
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Save player gender: " + gender);
                    PrefsControl.savePlayerPref (PrefsEnum.GENDER, gender);
                    sendUserInfo (gender);
                }
                    break;
                case "Девушку": {
                    var gender = "2";
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Save player gender: " + gender);
                    PrefsControl.savePlayerPref (PrefsEnum.GENDER, gender);
                    sendUserInfo (gender);
                }
                    break;
                case "Натягиваете тетиву эльфийского лука":
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Pressed: Натягиваете тетиву эльфийского лука");
                    iconName = "3";
                    PrefsControl.savePlayerPref (PrefsEnum.PREFERRED_GENRE, iconName);
                    break;
                case "Мчитесь верхом по прерии":
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Pressed: Мчитесь верхом по прерии");
                    iconName = "1";
                    PrefsControl.savePlayerPref (PrefsEnum.PREFERRED_GENRE, iconName);
                    break;
                case "Штурмуете средневековый замок":
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Pressed: Штурмуете средневековый замок");
                    iconName = "4";
                    PrefsControl.savePlayerPref (PrefsEnum.PREFERRED_GENRE, iconName);
                    break;
                case "Маневрируете на космическом истребителе":
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Pressed: Маневрируете на космическом истребителе");
                    iconName = "2";
                    PrefsControl.savePlayerPref (PrefsEnum.PREFERRED_GENRE, iconName);
                    break;
                case "Окровавленный, бежите по мрачному коридору":
                    SimpleLogger.Log (LogType.TRACE_DEBUG, "Pressed: Окровавленный, бежите по мрачному коридору");
                    iconName = "5";
                    PrefsControl.savePlayerPref (PrefsEnum.PREFERRED_GENRE, iconName);
                    break;
            }
        }

        /// <summary>
        /// image_id joins the saved genre and the given gender, so genre "4" with gender "1" sends
        /// "41", the same name showIconAward loads. Afterwards it sets USER_INFO_ALREADY_FORCED.
        /// </summary>
        private static void sendUserInfo (string gender) {
            AnalyticsClient.sendEvent (
                EventEnum.start_quest_userinfo,
                new Dictionary<string, string> {
                    {"username", PrefsControl.getPlayerPrefString (PrefsEnum.NICK)},
                    {
                        "image_id",
                        PrefsControl.getPlayerPrefString (PrefsEnum.PREFERRED_GENRE) + gender
                    },
                    {"gender", gender},
                },
                false
            );
            PrefsControl.savePlayerPref (PrefsEnum.USER_INFO_ALREADY_FORCED, true);
        }

        /// <summary>
        /// Empty input falls back to PlayerNickSaver.DEFAUL_PLAYER_NICK; the nick is kept only in
        /// the static field here.
        /// </summary>
        private void savePlayerNick (Text textObj) {
            playerNickName = textObj.text == String.Empty ? PlayerNickSaver.DEFAUL_PLAYER_NICK : textObj.text;
        }

        /// <summary>
        /// The panel button's listeners are added in order: save the nick, run the answer action,
        /// destroy the panel. Because of that order, the action and any later step already see the
        /// new nick.
        /// </summary>
        private void readPlayerNick (UnityEngine.Events.UnityAction action) {
            var playerNickEnter =
                (GameObject)Instantiate (
                    UnityEngine.Resources.Load ("Prefabs/PanelEnterNickName"),
                    Vector3.zero, Quaternion.identity
                );
            playerNickEnter.transform.SetParent (GameObject.Find ("StartQuestCanvas").transform);
            var rect = playerNickEnter.GetComponent<RectTransform> ();
            rect.anchoredPosition3D = Vector3.zero;
            rect.localScale = Vector3.one;
            rect.offsetMin = Vector3.zero;
            rect.offsetMax = Vector3.one;
            var textObjClone = playerNickEnter.transform.Find ("Panel/InputField/TextPlayerName").gameObject;
            var playerNickText = textObjClone.GetComponent<Text> ();
            var btn = playerNickEnter.transform.Find ("Panel/Button").gameObject.GetComponent<Button> ();
            btn.onClick.AddListener (delegate { savePlayerNick (playerNickText); });
            btn.onClick.AddListener (action);
            btn.onClick.AddListener (
                delegate {
                    Destroy (playerNickEnter);
                    return;
                }
            );
        }

        public void endQuest (bool success) {
            if (success) {
                var changedItems = new List<ChangedItemObj> ();
                // On success, each shared item description is paired with the first current item
                // of the same name, if any.
                foreach (var itemDescription in itemsDescriptions) {
                    if (!itemDescription.isShare ()) continue;
                    var currentChanged =
                        currentItems.FirstOrDefault (obj => obj.name == itemDescription.name);
                    if (currentChanged != null) {
                        changedItems.Add (currentChanged);
                    }
                }
            }

            // Both outcomes end with the same sequence of player picture, main theme music, main
            // scene resume and award icon.
            InterfaceControl.loadPlayerPicture ();
            MusicControl.playMusic ("wild_west");
            QuestDataControl.resumeMainScene ();
            showIconAward ();
        }

        /// <summary>
        /// The buttonHeight parameter shadows the field; it becomes the LayoutElement's minHeight
        /// so the scroll layout keeps each button at least that tall.
        /// </summary>
        public GameObject CreateButton (string textButton, GameObject parent, float buttonHeight) {
            var button = (GameObject)Instantiate (
                UnityEngine.Resources.Load ("Prefabs/QuestStyle/ActionButton_0"),
                Vector3.zero, Quaternion.identity
            );
            button.transform.SetParent (parent.transform);
            button.GetComponent<LayoutElement> ().minHeight = buttonHeight;
            var rect = button.GetComponent<RectTransform> ();
            rect.anchoredPosition3D = Vector3.zero;
            rect.localScale = Vector3.one;
            var textObj = button.transform.Find ("Text").gameObject;
            var text = textObj.GetComponent<Text> ();
            text.text = textButton;
            return button;
        }
    }
}
