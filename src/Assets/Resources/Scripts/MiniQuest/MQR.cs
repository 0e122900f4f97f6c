/*
 * Runs the scene where a mini quest is read and played: Start loads the quest and its saved
 * progress, then runQuest hands the current step to updatePanel, which renders its text, answer
 * buttons and item list. The answer buttons append the chosen answer to the text, record it in
 * passedAnswers and run the answer's action on currentItems. The shared state is passedSteps,
 * passedAnswers and currentItems. makeProgressPoint snapshots it into QuestForkPoint values for
 * the last fork, the player's bookmark and the point to return to after an eye vision. Bookmarks,
 * eyes and paid continuation after a losing ending spend or buy in-game currency through
 * GameControl. endQuest and forceQuestProgressSave pass the final state to QuestDataControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Resources.Scripts;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.GameObjects.Shop;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.MiniQuest.Structure;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using CompleteProject;
using JetBrains.Annotations;
using Resources.Scripts.Controls;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuestForkPoint = Assets.Resources.Scripts.SaveLoad.SaveLoader.QuestForkPoint;

namespace Assets.Resources.Scripts.MiniQuest
{
    public class MQR : MonoBehaviour
    {
        /// <summary>
        /// Grid shape of the item panel, used by setupItemPanelSizes to divide the canvas into 3
        /// columns and 2 rows of item cells.
        /// </summary>
        private static int COLUMNS_COUNT = 3;
        private static int ROWS_COUNT = 2;
        /// <summary>
        /// Cached scene instance, filled lazily by the instance getter.
        /// </summary>
        private static MQR _instance;

        /// <summary>
        /// Looks up the component in the scene on first access and caches it; throws when the scene
        /// has none, so callers can rely on a non-null result.
        /// </summary>
        public static MQR instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<MQR>();
                    if (_instance == null) {
                        throw new Exception("Can't find MQR in scene");
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Step id of the last error report sent. It starts at -1 so that a report is allowed for
        /// the first loaded step, and it blocks repeated reports for the same step.
        /// </summary>
        private int lastSendedStepId = -1;

        [SerializeField]
        public GameObject questPanel;

        [SerializeField]
        public GameObject descriptionText;

        [SerializeField]
        public GameObject buttonsScroll;

        [SerializeField]
        public GameObject buttonsParent;

        [SerializeField]
        public GameObject panelItems;

        [SerializeField]
        public GameObject nextPageButton;

        [SerializeField]
        public GameObject prevPageButton;

        [SerializeField]
        public GameObject panelBookmarkArea;

        [SerializeField]
        public GameObject bookmarksText;

        [SerializeField]
        public GameObject bookmarkImage;

        [SerializeField]
        public GameObject smallBookmarkImage;

        [SerializeField]
        public GameObject eyeImage;

        [SerializeField]
        public GameObject eyesText;

        /// <summary>
        /// Optional debug label showing the current step id; it stays null when the scene has no
        /// "StepIdText" object.
        /// </summary>
        private Text stepIdText;

        private const string PLAYER_NICK_REPLACEMENT = "{player_nick}";
        /// <summary>
        /// Every button currently shown under the answers scroll, so destroyAllButtons can remove
        /// them before a step is redrawn.
        /// </summary>
        private readonly List<GameObject> buttons = new List<GameObject>();
        /// <summary>
        /// True while the player is previewing the outcome of an answer with the eye. It is static,
        /// so all instances of this component share it. While it is set, updatePanel shows only a
        /// back button and bookmarks are refused.
        /// </summary>
        private static bool insideEyeVision;
        /// <summary>
        /// True after the player paged back from the first page into the text of earlier steps. It
        /// stops a second history load, and updatePanel resets it.
        /// </summary>
        private bool isPlayerInHistory;

        private float buttonHeight;
        private string playeNickName;

        /// <summary>
        /// Snapshot taken whenever a step offers more than one answer. showContinueQuestOffer uses
        /// it to restart from the last choice after a losing ending.
        /// </summary>
        private QuestForkPoint forkPoint;
        /// <summary>
        /// The single bookmark for this quest: loaded from saved data at start, replaced by
        /// placeBookmark, and passed on by endQuest and forceQuestProgressSave.
        /// </summary>
        private QuestForkPoint bookmark;
        /// <summary>
        /// Progress saved just before an eye vision; revertProgressFromEyeVisionStep reloads it to
        /// undo the preview.
        /// </summary>
        private QuestForkPoint currentProgress;

        private IMiniQuest quest;

        private EMPurchaser purchaser;

        /// <summary>
        /// Seconds left before answer buttons accept clicks. updatePanel sets it to 0.25 and
        /// FixedUpdate counts it down, so a fast double tap cannot also hit a button of the next
        /// step.
        /// </summary>
        private float timeToAllowClick;

        /// <summary>
        /// Items the player holds, which answer actions change in place. Snapshots copy each entry
        /// so that later changes don't reach them.
        /// </summary>
        private List<ChangedItemObj> currentItems;
        private List<ItemObj> itemsDescriptions;
        /// <summary>
        /// Ids of the steps visited in order, ending with the step on screen. passedAnswers holds
        /// the answer chosen at each of those steps at the same index, so answer i follows step i
        /// when the history is rebuilt.
        /// </summary>
        private List<int> passedSteps;
        private List<int> passedAnswers;

        /// <summary>
        /// Last step rendered outside eye vision. During a vision it keeps the step the vision
        /// started from, which the eye and bookmark logic read.
        /// </summary>
        private MiniStep lastLoadedStep;

        /// <summary>
        /// Turns a comma-separated id list back into ints, e.g. "3,7,12" gives [3, 7, 12]. Null or
        /// empty gives an empty list. A non-numeric part makes Convert.ToInt32 throw.
        /// </summary>
        private List<int> parseStringToList([CanBeNull] string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<int>();
            }
            else
            {
                return new List<string>(text.Split(',')).ConvertAll(Convert.ToInt32);
            }
        }

        /// <summary>
        /// Copies every held item into a new ChangedItemObj, so a snapshot built from it doesn't
        /// share objects with currentItems.
        /// </summary>
        private ChangedItemObj[] getCurrentItems()
        {
            return currentItems.Select(item => new ChangedItemObj(item)).ToArray();
        }

        /// <summary>
        /// Inverse of parseStringToList, e.g. [3, 7, 12] gives "3,7,12"; an empty list gives an
        /// empty string.
        /// </summary>
        private string getStringPassedSteps()
        {
            return string.Join(",", passedSteps.ConvertAll(Convert.ToString).ToArray());
        }

        private string getStringPassedAnswers()
        {
            return string.Join(",", passedAnswers.ConvertAll(Convert.ToString).ToArray());
        }

        public void sendErrorMessage()
        {
            // A report is offered once per step id. Sending one records the id in
            // lastSendedStepId, and later requests on that step only show the toast.
            if (lastLoadedStep != null && lastLoadedStep.id != lastSendedStepId)
            {
                MessageControl.showDialog("Нашли ошибку?",
                                          "Вы хотите отправить отчет об ошибке на данной странице? "
                                          + "(опечатка, логическая ошибка, повторение текста, неправильно работают предметы и тд). "
                                          + "Пожалуйста, не шлите отчет, если не уверены в его необходимости. "
                                          + "В ином случае - мы обязательно его получим и исправим!", "Отправить", "Нет",
                                          () => {
                                              // Runs only when the player confirms in the dialog.
                                              // The event carries the quest name and the step id
                                              // so the report can be matched to the page.
                                              AnalyticsClient.sendEvent(EventEnum.user_error_report,
                                                                        new Dictionary<string, string>
                                                                        {
                                                                              { "questName", quest.name },
                                                                              { "step_id", lastLoadedStep.id.ToString() }
                                                                        });
                                              lastSendedStepId = lastLoadedStep.id;
                                              MessageControl.showToastMessage("Сообщение отправлено, спасибо! Вы помогаете делать игру лучше :)");
                                          }, null, DialogBoxImageEnum.EMPTY);
            }
            else
            {
                MessageControl.showToastMessage("Вы уже отправляли отчет об ошибке на этой странице.");
            }
        }

        public void bookmarksClick()
        {
            MessageControl.showToastMessage("Это закладки. Они позволяют начать квест с определенного места при новом старте. Можно приобрести в магазине.");
        }

        public void eyesClick()
        {
            MessageControl.showToastMessage("Это всевидящее око. Оно позволяет увидеть подсказку о том, что вас ждет за очередным выбором... Можно приобрести в магазине.");
        }

        [UsedImplicitly]
        private void Start()
        {
            // Must run before runQuest, because it finds the quest and item descriptions that
            // rendering and condition checks read.
            loadQuestItemDescriptions();
            // Pulls the saved lists and removes the last visited step from passedSteps. runQuest
            // then renders that step, and updatePanel appends its id again.
            int lastStepId = getStartStepAndLoadProgress();

            GameObject.Find("Main Camera").SetActive(false);

            // The item grid is sized from the canvas before the first items are added by
            // updatePanel.
            setupItemPanelSizes();

            MessageControl.instantiateForNewScene(TScenes.QuestScene);
            playeNickName = PrefsControl.getPlayerPrefString(PrefsEnum.NICK);

            purchaser = FindObjectOfType<EMPurchaser>();

            // Renders the resumed step, or step 0 when nothing was saved. It needs the nickname
            // and the purchaser assigned above.
            runQuest(lastStepId);
            updateBookmarksAmount();
            updateEyesUi();

            setBookmarkAreaPanelOnClickEvent();
            LoadingScreen.hide();
            
            // The step id label is optional; when the lookup fails, stepIdText stays null and
            // updatePanel skips it.
            try {
                stepIdText = GameObject.Find("StepIdText").GetComponent<Text>();
            } catch (Exception) {
            }
        }

        private void updateBookmarksAmount()
        {
            try
            {
                // With the gold bookmark the count text is hidden and the gold prefab is placed on
                // the bookmark icon instead of its own Image. Otherwise the current bookmark count
                // is shown.
                if (PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK))
                {
                    bookmarksText.SetActive(false);
                    ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldBookmark", bookmarkImage, true);
                    Destroy(bookmarkImage.GetComponent<Image>());
                }
                else
                {
                    bookmarksText.GetComponent<Text>()
                                 .text = GameControl.getValue(ValueTypeEnum.BOOKMARKS) + string.Empty;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during updating bookmarks text on quest settings panel", e);
            }
        }

        private void updateEyesUi()
        {
            try
            {
                // Same pattern as updateBookmarksAmount: the gold eye replaces the counter with a
                // prefab, otherwise the eye count is shown.
                if (PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE))
                {
                    eyesText.SetActive(false);
                    ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldEye", eyeImage, true);
                    Destroy(eyeImage.GetComponent<Image>());
                }
                else
                {
                    eyesText.GetComponent<Text>().text = GameControl.getValue(ValueTypeEnum.EYES) + string.Empty;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during updating eyes text on quest settings panel", e);
            }
        }

        private void setBookmarkAreaPanelOnClickEvent()
        {
            try
            {
                // The handler opens the settings panel, then picks one case: refuse during eye
                // vision, or report that the bookmark already sits on this step, or offer to move
                // the existing bookmark, or offer to place one, or offer to buy 2 bookmarks, or
                // finally offer to buy essence.
                panelBookmarkArea.GetComponent<Button>().onClick.AddListener(() =>
                {
                    GameObject.Find("CanvasSettings").GetComponent<Animator>().SetBool("isShowing", true);

                    if (insideEyeVision)
                    {
                        MessageControl.showToastMessage("Нельзя оставить закладку в еще не произошедших событиях");
                        return;
                    }

                    bool hasBookmark = bookmark != null;
                    // The bookmark is on this very step when the last id in its saved step list
                    // equals the displayed step, e.g. saved "0,4,9" with step 9 on screen.
                    bool isFinalBookmark = hasBookmark &&
                                           lastLoadedStep != null &&
                                           lastLoadedStep.id == parseStringToList(bookmark.passedSteps).Last();
                    bool hasGoldBookmark = PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK);
                    bool hasBookMarks = GameControl.getValue(ValueTypeEnum.BOOKMARKS) > 0;
                    bool hasMoney = GameControl.getValue(ValueTypeEnum.MONEY) >= ShopControl.COST_2_BOOKMARKS;
                    if (hasBookmark && isFinalBookmark)
                    {
                        MessageControl.showToastMessage("У вас уже имеется закладка в данном шаге");
                    }
                    else if (hasBookmark && (hasGoldBookmark || hasBookMarks))
                    {
                        MessageControl.showDialog("Новая закладка",
                                                  "Можно иметь лишь 1 закладку в квесте. Вы уверены, что хотите поставить здесь новую закладку, удалив старую?", "Да", "Отмена",
                                                  placeBookmark, null, DialogBoxImageEnum.BOOKMARK);
                    }
                    else if (hasGoldBookmark || hasBookMarks)
                    {
                        MessageControl.showDialog("Новая закладка",
                                                  "Вы хотите оставить здесь закладку?", "Да", "Нет", placeBookmark,
                                                  null, DialogBoxImageEnum.BOOKMARK);
                    }
                    else if (hasMoney)
                    {
                        MessageControl.showDialog("Новая закладка",
                                                  "У вас нет закладок в данный момент. Вы хотите купить " +
                                                  2 + " закладки за " +
                                                  ShopControl.COST_2_BOOKMARKS + " эссенци" +
                                                  HelpingUtil.getCorrectPostfix(ShopControl.COST_2_BOOKMARKS, "ю", "и", "й") + "?",
                                                  "Да", "Нет", () =>
                                                  {
                                                      // The purchase adds 2 bookmarks and takes their
                                                      // price. It doesn't place a bookmark, so the player
                                                      // has to tap the area again.
                                                      GameControl.addBookmark(2);
                                                      GameControl.addMoney(-ShopControl.COST_2_BOOKMARKS);
                                                      updateBookmarksAmount();
                                                      MessageControl.showToastMessage("Вы купили " + 2 + " закладки!");
                                                  }, null, DialogBoxImageEnum.MONEY);
                    }
                    else
                    {
                        MessageControl.showDialog("Покупка эссенции",
                                                  "У вас нет закладок в данный момент. Вы хотите приобрести "+ EMPurchaser.MIN_BUY_ESSENCE_AMOUNT + " эссенций, чтобы потом получить закладки?" ,
                                                  "Да", "Нет", () => { purchaser.purchaseConsumable(PurchaseItems.money1, onPurchaseComplete); },
                                                  null, DialogBoxImageEnum.EMPTY);
                    }
                });
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during setting bookmark panel onclick event", e);
            }
        }
        
        /// <summary>
        /// Purchase callback for the bookmark and eye prompts: it credits the bought essence and
        /// shows a toast.
        /// </summary>
        private void onPurchaseComplete(int amount)
        {
            GameControl.addMoney(amount);
            MessageControl.showToastMessage("Вы купили " + amount + " эссенций!");
        }

        /// <summary>
        /// Counts down the click lock from updatePanel. Inside FixedUpdate, Time.deltaTime gives
        /// the fixed step, so 0.25 seconds lasts about 13 ticks at 0.02 each.
        /// </summary>
        private void FixedUpdate()
        {
            if (timeToAllowClick > 0f)
            {
                timeToAllowClick -= Time.deltaTime;
            }
        }

        private void setupItemPanelSizes()
        {
            Rect canvasRect = GameObject.Find("CanvasMiniQuest").GetComponent<RectTransform>().rect;
            float parentHeight = canvasRect.height;
            float parentWidth = canvasRect.width;

            panelItems = GameObject.Find("PanelItems");

            // Items get 12% of the canvas height minus 24 units of padding, split over the rows.
            // The width minus 46 is split over the columns. For a 1080x1920 canvas that gives
            // cells of about 344.7 by 103.2.
            float rowHeight = ((parentHeight * 0.12f) - 24) / ROWS_COUNT;
            float columnWidth = (parentWidth - 46) / COLUMNS_COUNT;

            GridLayoutGroup layoutGroup = panelItems.GetComponent<GridLayoutGroup>();
            layoutGroup.cellSize = new Vector2(columnWidth, rowHeight);
        }

        /// <summary>
        /// Rebuilds the text of every visited step, each followed by the answer chosen there.
        /// Because passedSteps ends with the current step, the result ends with the text now on
        /// screen. On any exception it logs and returns whatever it built so far.
        /// </summary>
        private string makeTextHistory(List<int> passedSteps, List<int> passedAnswers)
        {
            string res = string.Empty;
            try
            {
                int i = 0;
                foreach (int stepId in passedSteps)
                {
                    MiniStep stepById = quest.getStep(stepId);
                    if (stepById == null)
                    {
                        // The index still advances when a step is missing, so later steps stay
                        // paired with their own answers.
                        i += 1;
                        continue;
                    }

                    string textHistory = HelpingUtil.addTabulatingAndRemoveEmptyFromEnd(replaceNickOccurrences(stepById._description));
                    res += textHistory;
                    // The last step usually has no answer yet, and then only its text is added.
                    if (passedAnswers.Count != 0 && i < passedAnswers.Count)
                    {
                        res += makeAnswerText(stepById.getAnswerTextById(passedAnswers[i]));
                    }

                    i += 1;
                }

                return res;
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during making step history for quest " + quest.name, e);
            }

            return res;
        }

        /// <summary>
        /// Returns the step to resume, 0 when no steps were saved. For a saved list [0, 4, 9] it
        /// returns 9 and leaves [0, 4], because updatePanel appends the rendered id again.
        /// </summary>
        private int getStartStepAndLoadProgress()
        {
            int lastStepId = 0;
            try
            {
                bookmark = QuestDataControl.getQuestBookmark();
                currentItems = QuestDataControl.getItemListCopy();
                passedSteps = QuestDataControl.getPassedStepsCopy();
                passedAnswers = QuestDataControl.getPassedAnswersCopy();

                if (passedSteps.Count != 0)
                {
                    lastStepId = passedSteps.Last();
                    passedSteps.RemoveAt(passedSteps.Count - 1);
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during loading progress of quest", e);
            }

            return lastStepId;
        }

        /// <summary>
        /// Resolves the running quest by the name stored in QuestDataControl and caches its item
        /// descriptions. A missing name or an unknown quest is logged as a critical error and
        /// leaves quest unset.
        /// </summary>
        private void loadQuestItemDescriptions()
        {
            try
            {
                string questName = QuestDataControl.getStringParam(QuestParametersEnum.questName);
                if (questName == null)
                {
                    throw new Exception("Can't get questNumber and questName parameters");
                }

                MiniQuestCatalog.instance.questsMap.TryGetValue(questName, out quest);

                if (quest == null)
                {
                    throw new Exception("Quest not found in questMap by name:" + questName);
                }

                itemsDescriptions = quest.getItemsDescriptions();
            }
            catch (Exception e)
            {
                SimpleLogger.CriticalError("Error during loading item descriptions", e);
            }
        }

        public QuestForkPoint getLastForkPoint()
        {
            return forkPoint;
        }

        /// <summary>
        /// Shows the quest panel and renders the given step. Button height is the buttons area's
        /// height divided by 3.3, e.g. 330 units gives 100 per button, which keeps about three
        /// buttons in view. Always returns true.
        /// </summary>
        public bool runQuest(int stepId = 0)
        {
            questPanel.SetActive(true);
            buttonHeight = GameObject.Find("ButtonsParent").GetComponent<RectTransform>().rect.height / 3.3f;
            updatePanel(quest.getStep(stepId));
            return true;
        }

        private void destroyAllButtons()
        {
            foreach (GameObject button in buttons)
            {
                Destroy(button);
            }

            buttons.Clear();
        }

        /// <summary>
        /// Previous is enabled when an earlier page exists, or, outside a vision and the history
        /// view, when earlier steps exist to load as history. Next is enabled while the current
        /// page isn't the last one.
        /// </summary>
        private void updatePageButtonsCondition()
        {
            TextMeshProUGUI textComponent = descriptionText.GetComponent<TextMeshProUGUI>();
            int totalPageCount = textComponent.textInfo.pageCount;
            int currentPage = textComponent.pageToDisplay;

            prevPageButton.GetComponent<Button>().interactable = (insideEyeVision && currentPage != 1) ||
                                                                 (!insideEyeVision && (currentPage != 1 || (!isPlayerOnFirstStepOfQuest() && !isPlayerInHistory)));

            nextPageButton.GetComponent<Button>().interactable = totalPageCount != 1 && currentPage != totalPageCount;
        }

        /// <summary>
        /// Compares the displayed step with the first visited step, so it is true while the player
        /// is still on the quest's opening step.
        /// </summary>
        private bool isPlayerOnFirstStepOfQuest()
        {
            int currentStepId = lastLoadedStep.id;
            return passedSteps.First() == currentStepId;
        }

        [UsedImplicitly]
        public void switchTextPage(bool toNext)
        {
            TextMeshProUGUI textComponent = descriptionText.GetComponent<TextMeshProUGUI>();

            int currentPage = textComponent.pageToDisplay;
            int totalPageCount = textComponent.textInfo.pageCount;
            if (toNext)
            {
                if (currentPage != totalPageCount)
                {
                    MusicControl.playPageSlipSound();
                    textComponent.pageToDisplay++;
                }
            }
            else
            {
                if (currentPage == 1)
                {
                    if (!insideEyeVision && !isPlayerOnFirstStepOfQuest() && !isPlayerInHistory)
                    {
                        MusicControl.playPageSlipSound();
                        // The history replaces the single-step text; ForceMeshUpdate then recounts
                        // pages so that pageCount covers the new text.
                        textComponent.text = makeTextHistory(passedSteps, passedAnswers);

                        textComponent.ForceMeshUpdate();
                        int historyPageCount = textComponent.textInfo.pageCount;
                        if (historyPageCount != 1)
                        {
                            // Shows the page just before the current step's pages. For example, a
                            // history of 8 pages and a step of 3 pages opens page 5.
                            textComponent.pageToDisplay = textComponent.textInfo.pageCount - totalPageCount;
                        }
                        else
                        {
                            textComponent.pageToDisplay = 1;
                        }

                        // Stops paging back from loading the history a second time until
                        // updatePanel renders a new step.
                        isPlayerInHistory = true;
                    }
                }
                else
                {
                    MusicControl.playPageSlipSound();
                    textComponent.pageToDisplay--;
                }
            }

            updatePageButtonsCondition();
        }

        /// <summary>
        /// Puts the player's nickname in place of every {player_nick}; null text becomes an empty
        /// string.
        /// </summary>
        private string replaceNickOccurrences(string text)
        {
            return text != null ? text.Replace(PLAYER_NICK_REPLACEMENT, playeNickName) : string.Empty;
        }

        /// <summary>
        /// Formats a chosen answer as its own colored paragraph with an arrow prefix, used both
        /// live and in the history.
        /// </summary>
        private string makeAnswerText(string text)
        {
            return "\n\n<color=#3b5998>-> " + text + "</color>\n\n";
        }

        /// <summary>
        /// Creates a button only for answers whose condition holds against the visited steps and
        /// held items. Each button gets a handler for choosing the answer and an eye icon handler
        /// for previewing it.
        /// </summary>
        private void instantiateButtons(MiniStep step)
        {
            foreach (Answer answer in step.answers)
            {
                if (!ConditionChecker.checkCondition(answer.condition, passedSteps, currentItems, itemsDescriptions))
                {
                    continue;
                }

                GameObject answerButton = createButton(replaceNickOccurrences(answer.text), buttonsScroll, buttonHeight);
                Answer answerStepForLoop = answer;
                answerButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Ignored during the click lock that updatePanel starts for each new step.
                    if (isActionForbidden())
                    {
                        return;
                    }

                    TextMeshProUGUI textComponent = descriptionText.GetComponent<TextMeshProUGUI>();
                    // The answer is added to the text of the current step before the action runs,
                    // so it stays visible above whatever the action shows next.
                    textComponent.text = textComponent.text + makeAnswerText(answer.text);

                    MessageControl.hideMessageBox();
                    // Recorded before the action, at the index that pairs it with the current step
                    // in passedSteps.
                    passedAnswers.Add(answer.id);
                    answerStepForLoop.action(currentItems);
                });

                answerButton.transform.Find("EyeImage").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        tryToUseEyeItemOnAnswer(answer.id);
                    });

                buttons.Add(answerButton);
            }
        }

        /// <summary>
        /// Previewing the ending step gives only a toast. Otherwise the gold eye previews for free,
        /// a held eye is spent after confirmation, or the player is offered 3 eyes for essence or
        /// essence for real money.
        /// </summary>
        private void tryToUseEyeItemOnAnswer(int answerId)
        {
            if (isFinalStep())
            {
                MessageControl.showToastMessage("Вы видите кромешную пустоту...");
                return;
            }
            
            if (PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE))
            {
                useEyeOnAnswer(answerId);
            }
            else if (GameControl.getValue(ValueTypeEnum.EYES) > 0)
            {
                MessageControl.showDialog("Узнать будущее",
                                          "Вы хотите использовать 1 всевидящее око, чтобы узнать что вас ждет при данном выборе?",
                                          "Да", "Нет",
                                          () =>
                                          {
                                              useEyeOnAnswer(answerId);
                                              GameControl.addEyes(-1);
                                              updateEyesUi();
                                          }, null, DialogBoxImageEnum.EYE);
            }
            else if (GameControl.getValue(ValueTypeEnum.MONEY) >= ShopControl.COST_3_EYES)
            {
                MessageControl.showDialog("Око не открывается",
                                          "У вас закончилось всевидящее око, " +
                                          "Вы хотите приобрести " + 3 + " за " +
                                          ShopControl.COST_3_EYES + " эссенци" +
                                          HelpingUtil.getCorrectPostfix(ShopControl.COST_3_EYES, "ю", "и", "й")
                                          + "?",
                                          "Да", "Нет", () =>
                                          {
                                              GameControl.addEyes(3);
                                              GameControl.addMoney(-ShopControl.COST_3_EYES);
                                              updateEyesUi();
                                              MessageControl.showToastMessage("Вы купили " + 3 + " всевидящих ока!");
                                          }, null, DialogBoxImageEnum.EMPTY);
            }
            else
            {
                MessageControl.showDialog("Покупка эссенции",
                                          "У вас нет Всевидящего Ока в данный момент. Вы хотите купить приобрести "+ EMPurchaser.MIN_BUY_ESSENCE_FOR_EYES + " эссенций, чтобы потом получить Всевидящее Око?" ,
                                          "Да", "Нет", () => { purchaser.purchaseConsumable(PurchaseItems.money2, onPurchaseComplete); },
                                          null, DialogBoxImageEnum.EMPTY);
                
            }
        }

        /// <summary>
        /// The ending step is a step with exactly one answer whose text equals the catalog's
        /// END_STEP_TEXT.
        /// </summary>
        private bool isFinalStep()
        {
            return lastLoadedStep != null && lastLoadedStep.answers.Count == 1 && lastLoadedStep.answers.First().text == MiniQuestCatalog.END_STEP_TEXT;
        }

        private void useEyeOnAnswer(int answerId)
        {
            Dictionary<string, string> eventParams = new Dictionary<string, string>
            {
                    { "questName", quest.name },
                    { "action", answerId + string.Empty },
                    { "step_history", lastLoadedStep.id + string.Empty }
            };
            // The remaining eye count is sent only for players without the gold eye.
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE)) {
                eventParams.Add("message",GameControl.getValue(ValueTypeEnum.EYES) + string.Empty);
            }
            AnalyticsClient.sendEvent(EventEnum.eye_used, eventParams);
            Answer answer = lastLoadedStep.answers.First(it => it.id == answerId);
            // Progress is saved before the flag is set and the action runs, so the back button can
            // restore the exact state before the preview.
            currentProgress = makeProgressPoint();
            insideEyeVision = true;
            answer.action(currentItems);
        }

        /// <summary>
        /// Rebuilds the buttons and items for the step already loaded, without changing its text or
        /// the visited list. When no answer passes its condition, a single error button ends the
        /// quest.
        /// </summary>
        public void updatePanelGraphics()
        {
            buttonsParent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

            destroyAllButtons();
            instantiateButtons(lastLoadedStep);

            if (buttons.Count == 0)
            {
                GameObject errorButton = createButton("[Возникла непредвиденная ошибка]", buttonsScroll, buttonHeight);
                errorButton.GetComponent<Button>().onClick.AddListener(errorButtonAction);
                buttons.Add(errorButton);
            }

            updateItemsList();
        }

        /// <summary>
        /// A winning end closes the quest at once. A losing end with a saved fork offers, in order,
        /// a return paid with essence, a free return after a rewarded ad when the cost is at most
        /// 10, or a currency purchase. Without a fork the quest fails.
        /// </summary>
        public void showContinueQuestOffer(bool successEnd)
        {
            if (successEnd)
            {
                endQuest(QuestEndState.PASSED);
                return;
            }

            if (forkPoint != null)
            {
                // The return costs 2 for a quest already passed. Otherwise it costs the number of
                // steps up to the fork, capped at 30; e.g. a fork after "0,4,9,15" costs 4 and one
                // after 45 steps costs 30.
                int cost = 2;
                try {
                    if (!GameControl.getQuestByName(quest.name).getIsPassed()) {
                        cost = parseStringToList(forkPoint.passedSteps).Count;
                        cost = cost > 30? 30: cost;
                    }
                }
                catch (Exception e) {
                    SimpleLogger.Error("Error during determining cost", e);
                }
                
                if (GameControl.getValue(ValueTypeEnum.MONEY) >= cost)
                {
                    MessageControl.showDialog("Игра окончена",
                                              "Это проигрышная концовка. Вы хотите продолжить квест с последней развилки за <color=#22179e><b>" +
                                              cost + "</b></color> эссенци" +
                                              HelpingUtil.getCorrectPostfix(cost, "ю", "и", "й") + "? (Внимание! Возврат к последней развилке не гарантирует наличие успешного исхода!)",
                                              "Продолжить", "Нет",
                                              () =>
                                              {
                                                  loadForkPointWithPrice(cost, forkPoint);
                                              },
                                              () =>
                                              {
                                                  endQuest(QuestEndState.FAILED);
                                              }, DialogBoxImageEnum.MONEY);
                }
                else if (cost <= 10)
                {
                    MessageControl.showDialog("Игра окончена",
                                              "Это проигрышная концовка. Вы хотите посмотреть рекламу, чтобы продолжить квест с последней развилки? (Внимание! Возврат к последней развилке не гарантирует наличие успешного исхода!)",
                                              "Посмотреть", "Нет",
                                              () =>
                                              {
                                                  // The first callback handles an ad that failed to
                                                  // show and fails the quest after the message. The
                                                  // second reloads the fork for free.
                                                  AdsControl.showRewardedAds(() =>
                                                  {
                                                      MessageControl.showMessageBox("Ошибка",
                                                                                    "При показе рекламы возникла ошибка. " +
                                                                                    "Пожалуйста, проверьте свое подключение к интернету, " +
                                                                                    "либо превышен дневной лимит.",
                                                                                    () => endQuest(QuestEndState.FAILED));
                                                  }, () =>
                                                  {
                                                      loadForkPointWithPrice(0, forkPoint);
                                                  }, forceShow: true);
                                              },
                                              () =>
                                              {
                                                  endQuest(QuestEndState.FAILED);
                                              }, DialogBoxImageEnum.TIME);
                }
                else if (purchaser!=null)
                {
                    MessageControl.showDialog("Игра окончена",
                                              "Это проигрышная концовка. Недостаточно ресурсов, чтобы вернуться к последней развилке. Вы хотите купить <b>"+ EMPurchaser.MIN_BUY_ESSENCE_AMOUNT +"</b> эссенций?", "Купить", "Нет",
                                              () => { purchaser.purchaseConsumable(PurchaseItems.money1, callbackOnCompletePurchase); },
                                              () => { endQuest(QuestEndState.FAILED); }, DialogBoxImageEnum.MONEY);
                }
                else
                {
                    endQuest(QuestEndState.FAILED);
                }
                return;
            }

            endQuest(QuestEndState.FAILED);
        }

        /// <summary>
        /// After the purchase is credited, the offer is shown again, so the cost and the player's
        /// funds are checked anew.
        /// </summary>
        void callbackOnCompletePurchase(int amount)
        {
            GameControl.addMoney(amount);
            instance.showContinueQuestOffer(false);
        }

        /// <summary>
        /// Restores items, visited steps and answers from a snapshot and renders its last step. The
        /// step id is popped from the list because updatePanel appends it again. The price is
        /// charged after loading, and a free load (ad reward or eye revert) sends no event.
        /// </summary>
        private void loadForkPointWithPrice(int cost, QuestForkPoint forkPoint)
        {
            if (forkPoint != null)
            {
                currentItems.Clear();
                foreach (ChangedItemObj iobj in forkPoint.items)
                {
                    // Each item is copied so later actions don't change the saved snapshot.
                    currentItems.Add(new ChangedItemObj(iobj));
                }

                passedSteps = parseStringToList(forkPoint.passedSteps);

                int step = passedSteps.Last();
                passedSteps.RemoveAt(passedSteps.Count - 1);

                passedAnswers = parseStringToList(forkPoint.passedAnswers);

                // The text is cleared so that the restored step replaces whatever was on screen.
                descriptionText.GetComponent<TextMeshProUGUI>().text = string.Empty;
                updatePanel(quest.getStep(step));
                if (cost != 0)
                {
                    GameControl.addMoney(-cost, false);
                    AnalyticsClient.sendEvent(EventEnum.load_last_fork, new Dictionary<string, string>
                    {
                            { "questName", quest.name },
                            { "money", cost + string.Empty }
                    });
                }
            }
        }

        private void clearAllItems()
        {
            foreach (Transform child in panelItems.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// In eye vision this replaces the answer buttons. Its main click undoes the vision, and
        /// its eye icon only explains what the button does.
        /// </summary>
        private void instantiateBackButton()
        {
            GameObject backButton = createButton("[Вернуться назад]", buttonsScroll, buttonHeight);
            backButton.GetComponent<Button>().onClick.AddListener(revertProgressFromEyeVisionStep);

            backButton.transform.Find("EyeImage").GetComponent<Button>().onClick.AddListener(() =>
            {
                MessageControl.showToastMessage("Это вернет вас назад");
            });
            
            buttons.Add(backButton);
        }

        /// <summary>
        /// Central rendering step: shows the step text from page 1 and appends its id to
        /// passedSteps before any condition check reads the list. It then builds either the vision
        /// back button or the real answers.
        /// </summary>
        public void updatePanel(MiniStep step)
        {
            if (stepIdText != null) {
                stepIdText.text = "id: " + step.id;
            }
            
            isPlayerInHistory = false;

            buttonsParent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

            destroyAllButtons();

            TextMeshProUGUI textComponent = descriptionText.GetComponent<TextMeshProUGUI>();
            string fixedText = HelpingUtil.addTabulatingAndRemoveEmptyFromEnd(step._description);
            textComponent.text = replaceNickOccurrences(fixedText);

            // Forcing the mesh update makes textInfo.pageCount match the new text before
            // updatePageButtonsCondition reads it.
            textComponent.ForceMeshUpdate(true);
            textComponent.pageToDisplay = 1;

            passedSteps.Add(step.id);

            // A vision step clears the item panel and doesn't touch lastLoadedStep, the fork point
            // or the bookmark marker, so undoing it returns cleanly.
            if (insideEyeVision)
            {
                MessageControl.hideToastMessage();
                clearAllItems();
                instantiateBackButton();
            }
            else
            {
                timeToAllowClick = 0.25f;
                instantiateButtons(step);
                if (buttons.Count == 0)
                {
                    makeErroButton();
                }
                else if (buttons.Count > 1)
                {
                    // A step with two or more visible answers counts as a fork and is saved as the
                    // point to return to after a losing ending.
                    saveQuestFork();
                }

                updateItemsList();
                // Set after the buttons are built and before the bookmark color and page buttons
                // are updated, since both of those read it.
                lastLoadedStep = step;
                updateBookmarkImageColor();
            }

            updatePageButtonsCondition();
        }

        private void makeErroButton()
        {
            GameObject errorButton = createButton("[Возникла непредвиденная ошибка]", buttonsScroll, buttonHeight);
            errorButton.GetComponent<Button>().onClick.AddListener(errorButtonAction);
            buttons.Add(errorButton);
        }

        /// <summary>
        /// Colors the small bookmark icon green when the bookmark was placed on the step now shown,
        /// and white otherwise. Without a bookmark the color is left unchanged.
        /// </summary>
        private void updateBookmarkImageColor()
        {
            try
            {
                if (bookmark != null)
                {
                    if (parseStringToList(bookmark.passedSteps).Last() == lastLoadedStep.id)
                    {
                        smallBookmarkImage.GetComponent<Image>().color = Color.green;
                    }
                    else
                    {
                        smallBookmarkImage.GetComponent<Image>().color = Color.white;
                    }
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during updating bookmarks image color", e);
            }
        }

        private bool isActionForbidden()
        {
            return timeToAllowClick > 0f;
        }

        /// <summary>
        /// Captures the current state. passedSteps already ends with the displayed step, so loading
        /// the snapshot later renders that same step again.
        /// </summary>
        private QuestForkPoint makeProgressPoint()
        {
            return new QuestForkPoint(getStringPassedSteps(), null, getCurrentItems(), getStringPassedAnswers());
        }

        /// <summary>
        /// Replaces any previous bookmark with the current state. A bookmark is spent only when the
        /// player lacks the gold bookmark. The event reports the step and the remaining count.
        /// </summary>
        private void placeBookmark()
        {
            bookmark = makeProgressPoint();
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK)) {
                GameControl.addBookmark(-1);
                updateBookmarksAmount();
            }
            updateBookmarkImageColor();
            Dictionary<string, string> eventParams = new Dictionary<string, string>
            {
                    { "questName", quest.name },
                    { "step_history", lastLoadedStep.id + string.Empty }
            };
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK)) {
                eventParams.Add("message",GameControl.getValue(ValueTypeEnum.BOOKMARKS) + string.Empty);
            }
            AnalyticsClient.sendEvent(EventEnum.bookmark_used, eventParams);
        }

        private void saveQuestFork()
        {
            forkPoint = makeProgressPoint();
        }

        private void errorButtonAction()
        {
            instance.endQuest(QuestEndState.ERROR);
        }

        /// <summary>
        /// Finds an item description by case-insensitive name and returns the first match. When
        /// nothing matches, it logs the name and returns null, and updateItemsList then skips the
        /// item.
        /// </summary>
        private ItemObj getItemFromDescription(string name)
        {
            foreach (ItemObj item in itemsDescriptions)
            {
                if (item.name.ToLower() == name.ToLower())
                {
                    return item;
                }
            }

            SimpleLogger.Log(Utils.LogType.ERRORS, "Not found description for item with name: " + name);
            return null;
        }

        /// <summary>
        /// Rebuilds the item panel from currentItems, skipping hidden items and items without a
        /// description. A countable item shows its amount and unit, e.g. "Gold 5 coins", while a
        /// singular one shows only its name.
        /// </summary>
        private void updateItemsList()
        {
            foreach (Transform child in panelItems.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (ChangedItemObj itemObj in currentItems)
            {
                ItemObj itemFromDescription = getItemFromDescription(itemObj.name);
                if (itemFromDescription == null || itemFromDescription.isHidden())
                {
                    continue;
                }

                string itemText = string.Format("{0} {1}", itemObj.name,
                                                itemFromDescription.isSingular()
                                                        ? string.Empty
                                                        : itemObj.number + " " + itemFromDescription.text);
                addItemToUi(itemText);
            }
        }

        /// <summary>
        /// Creates an item cell from the prefab of the chosen quest style, e.g. style 2 loads
        /// "Prefabs/QuestStyle/Item_2". Position and scale are reset after SetParent so the cell
        /// fits the grid.
        /// </summary>
        private void addItemToUi(string itemText)
        {
            int style = PrefsControl.getPlayerPrefInt(PrefsEnum.QUEST_STYLE);
            GameObject newItem = (GameObject) Instantiate(UnityEngine.Resources.Load("Prefabs/QuestStyle/Item_" + style), Vector3.zero, Quaternion.identity);
            newItem.transform.SetParent(panelItems.transform);
            RectTransform myRectTransform = newItem.GetComponent<RectTransform>();
            myRectTransform.anchoredPosition3D = Vector3.zero;
            myRectTransform.localScale = Vector3.one;
            Text text = newItem.transform.Find("Text").gameObject.GetComponent<Text>();
            text.text = itemText;
        }

        /// <summary>
        /// Undoes an eye vision by reloading the progress saved before it, free of charge. When no
        /// vision is active it does nothing.
        /// </summary>
        private void revertProgressFromEyeVisionStep()
        {
            if (insideEyeVision)
            {
                insideEyeVision = false;
                loadForkPointWithPrice(0, currentProgress);
            }
        }

        /// <summary>
        /// The vision is undone first, so the previewed state is never saved as real progress. A
        /// passed quest keeps only shared items the player still holds, matched by exact name. A
        /// paused quest keeps every held item, and any other end state passes no items.
        /// </summary>
        public void endQuest(QuestEndState state)
        {
            revertProgressFromEyeVisionStep();
            List<ChangedItemObj> totalItems = null;
            List<int> totalPassedSteps = passedSteps;
            List<int> passedAnswers = this.passedAnswers;
            switch (state)
            {
                case QuestEndState.PASSED:
                    totalItems = new List<ChangedItemObj>();
                    foreach (ItemObj itemDescription in itemsDescriptions)
                    {
                        if (itemDescription.isShare())
                        {
                            ChangedItemObj finalItemObj = currentItems.FirstOrDefault(obj => obj.name == itemDescription.name);
                            if (finalItemObj != null)
                            {
                                totalItems.Add(finalItemObj);
                            }
                        }
                    }

                    break;
                case QuestEndState.PAUSED:
                    totalItems = currentItems;
                    break;
            }

            QuestDataControl.endQuest(state, itemsDescriptions, totalItems, totalPassedSteps,
                    passedAnswers, bookmark);
        }

        /// <summary>
        /// Creates an answer-style button from the prefab of the current quest style and sets its
        /// minimum height to buttonHeight. Position and scale are reset after reparenting so the
        /// layout group places it.
        /// </summary>
        private GameObject createButton(string textButton, GameObject parent, float buttonHeight)
        {
            int style = PrefsControl.getPlayerPrefInt(PrefsEnum.QUEST_STYLE);
            GameObject newButton = (GameObject) Instantiate(UnityEngine.Resources.Load("Prefabs/QuestStyle/ActionButton_" + style), Vector3.zero, Quaternion.identity);

            newButton.transform.SetParent(parent.transform);
            newButton.GetComponent<LayoutElement>().minHeight = buttonHeight;

            RectTransform myRectTransform = newButton.GetComponent<RectTransform>();
            myRectTransform.anchoredPosition3D = Vector3.zero;
            myRectTransform.localScale = Vector3.one;
            GameObject textField = newButton.transform.Find("Text").gameObject;
            Text text = textField.GetComponent<Text>();
            text.text = textButton;
            return newButton;
        }

        /// <summary>
        /// Saves progress as it stands, after undoing any eye vision, so a preview is never stored
        /// as real progress.
        /// </summary>
        public void forceQuestProgressSave()
        {
            revertProgressFromEyeVisionStep();
            QuestDataControl.forceQuestProgressSave(currentItems, passedSteps, passedAnswers, bookmark);
        }
    }
}
