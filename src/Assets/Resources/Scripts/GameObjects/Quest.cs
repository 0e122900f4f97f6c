/*
 * Represents one quest in a scenario list and drives its whole lifecycle: it holds the saved state
 * (attempts, pass flag, found endings, items, the resume point and the bookmark) and builds the
 * quest's row from a prefab. A click on the row goes to verifyMessage, which walks through
 * purchase, lock, stats panel and resume or bookmark dialogs before calling loadQuest or
 * startQuest. Those hand off to QuestDataControl with questEndCallback, which updates score,
 * items, progress and bookmark by end state and then saves. The UI-touching methods need load to
 * have run first, because they read the instance, image, statsParent and questStatsButton fields
 * it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.GameObjects.Rating;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.MiniQuest.Structure;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.Controls;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.GameObjects.InterfaceObjects;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects
{
	/// <summary>
	/// Owns at most one row GameObject at a time; load destroys the previous one before creating a
	/// new one, and dispose clears the reference.
	/// </summary>
	public class Quest
	{
		/// <summary>
		/// Starts true and is only cleared by unlock; verifyMessage checks purchase state before
		/// it, so an unbought quest shows the purchase dialog even when unlocked.
		/// </summary>
		private bool isLocked = true;
		private const string QUEST_NOT_BOUGHT_COLOR = "0B2A45";
		private const string QUEST_LOCKED_COLOR = "721E00";

		private GameObject instance;
		private Scenario parent;

		private readonly string name;
		private readonly string description;
		/// <summary>
		/// Incremented only by ink-paid starts and decremented when a run fails with an error
		/// before the quest is passed; it feeds the pass score and the pass message.
		/// </summary>
		private int attempts;
		private readonly int difficulty;
		private readonly int id;
		private readonly int price;

		private bool isPassed;
		private readonly bool isSharing;
		private ChangedItemObj[] items;
		private string itemsText;
		/// <summary>
		/// progress is the resume point of an unfinished run and bookmark is a separate saved
		/// point; loadQuest reads one of them, and the save image on the row is shown only while
		/// progress is set.
		/// </summary>
		private SaveLoader.QuestForkPoint progress;
		private SaveLoader.QuestForkPoint bookmark;

		private GameObject image;
		private GameObject statsParent;
		/// <summary>
		/// Holds the last step id of each successful run; every entry is worth 25 points in
		/// getFoundEndsScore.
		/// </summary>
		private List<int> foundSuccessfulEnds;

		private Button questStatsButton;

		public Quest(int id, string name, int attempts, bool isPassed, Scenario parent, ChangedItemObj[] items,
			string itemsText, SaveLoader.QuestForkPoint progress, SaveLoader.QuestForkPoint bookmark, int[] foundSuccessfulEnds)
		{
			// A quest loaded under this exact title is given the other title before any field is
			// set, so every GameStaticData lookup below uses the new title; the player also gets 3
			// ink and the attempt count starts from 0.
			if (name == "Игра в \"кошки-мышки\"")
			{
				name = "Игра в Кошки-Мышки";
				GameControl.addInk(3, true);
				attempts = 0;
				MessageControl.showToastMessage("Вы получили подарок +3 чернила. Приносим свои извинения за возникшие проблемы с квестом \"Кошки-Мышки\"");
			}

			this.id = id;
			this.name = name;
			this.attempts = attempts;
			this.isPassed = isPassed;
			this.parent = parent;
			this.items = items;
			this.itemsText = itemsText;
			this.progress = progress;
			this.bookmark = bookmark;
			// Copies the array into a list and turns null into an empty list, so Count and Add are
			// valid everywhere else.
			this.setListOfSuccessfulEnds(foundSuccessfulEnds);

			// Only textHistory is cleared on the stored progress; steps, answers and items are
			// kept for resuming.
			if (progress != null)
			{
				progress.textHistory = null;
			}

			// These four values come from static data keyed by name and are fixed for the object's
			// life; a name with no data gets whatever those lookups return.
			difficulty = (GameStaticData.getQuestDifficulty(name));
			isSharing = (GameStaticData.isQuestShareItems(name));
			description = GameStaticData.getQuestDescription(name);
			price = GameStaticData.getQuestPrice(name);
		}

		public void setListOfSuccessfulEnds(int[] foundSuccessfulEnds)
		{
			this.foundSuccessfulEnds = foundSuccessfulEnds != null ? foundSuccessfulEnds.ToList() : new List<int>();
		}

		public int[] getFoundSuccessfulEnds()
		{
			// Returns a new array, so callers cannot change the internal list through it.
			return foundSuccessfulEnds.ToArray();
		}

		public SaveLoader.QuestForkPoint getQuestProgress()
		{
			return progress;
		}

		public SaveLoader.QuestForkPoint getBookmark()
		{
			return bookmark;
		}

		public void setQuestProgress(SaveLoader.QuestForkPoint progress)
		{
			this.progress = progress;
		}

		public void setBookmark(SaveLoader.QuestForkPoint bookmark)
		{
			this.bookmark = bookmark;
		}

		public int getId()
		{
			return id;
		}

		public bool getIsPassed()
		{
			return isPassed;
		}

		public void setIsPassed(bool flag)
		{
			isPassed = flag;
		}

		public int getAttempts()
		{
			return attempts;
		}

		public void setAttempts(int attempts)
		{
			this.attempts = attempts;
		}

		public string getName()
		{
			return name;
		}

		public string getItemsText()
		{
			return itemsText;
		}

		public void setItemsText(string text)
		{
			itemsText = text;
		}

		public ChangedItemObj[] getItems()
		{
			// An empty array is reported as null, so callers only need a null check for "no
			// items".
			return items == null ? null : (items.Length == 0 ? null : items);
		}

		public void setItems(ChangedItemObj[] items)
		{
			this.items = items;
		}

		/// <summary>
		/// Pass score plus 25 per found ending; for example a passed quest with a pass score of 80
		/// and 3 endings gives 80 + 75 = 155, and an unpassed one with 1 ending gives 25.
		/// </summary>
		public int getQuestScore()
		{
			return getPassScore() + getFoundEndsScore();
		}

		private int getPassScore()
		{
			return isPassed ? ScoreCalculator.getScore(attempts, difficulty) : 0;
		}

		private int getFoundEndsScore()
		{
			return foundSuccessfulEnds.Count * 25;
		}

		public void load(GameObject parent, float height, bool prevPassed)
		{
			// Destroys any earlier row first, so calling load again rebuilds the row instead of
			// adding a second one.
			dispose();
			instance = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Quest"), Vector3.zero, Quaternion.identity);
			instance.transform.SetParent(parent.transform);
			// The main part takes the full height; the stat rows built further down each get a
			// third of it.
			instance.transform.Find("MainPart").GetComponent<LayoutElement>().minHeight = height;
			var rectTransform = instance.GetComponent<RectTransform>();
			rectTransform.anchoredPosition3D = Vector3.zero;
			rectTransform.localScale = Vector3.one;

			image = instance.transform.Find("MainPart/ImageBookmark").gameObject;
			statsParent = instance.transform.Find("InfoPart").gameObject;
			questStatsButton = instance.transform.Find("MainPart/ShowStatsButton").GetComponent<Button>();

			// These setup calls read instance, so they must follow the instantiation;
			// setPaymentLockPanel also sets the colour, which unlock may change afterwards.
			setQuestButton(name);
			setPointsButton();
			setItemButton();
			setPaymentLockPanel();
			updateExistingSaveImageState();

			// A passed quest shows its score and is unlocked; an unpassed one is unlocked only
			// when the quest before it is passed, otherwise it keeps the lock image and locked
			// colour.
			if (isPassed)
			{
				setScore(getQuestScore());
				unlock();
			}
			else if (prevPassed)
			{
				unlock();
			}

			// tryToAddSuccessfulEnd and actionOnPastFirstTime read minHeight back and divide by 3
			// in the same way when they rebuild the stats.
			updateQuestStats(height / 3);
			statsParent.SetActive(false);
			setShowQuestStatsButton();
		}

		/// <summary>
		/// Each click toggles the stats panel and turns the button by -90 degrees when showing it
		/// and +90 when hiding it, so two clicks return it to its starting angle.
		/// </summary>
		private void setShowQuestStatsButton()
		{
			try
			{
				questStatsButton
					.onClick
					.AddListener(() =>
					{
						statsParent.SetActive(!statsParent.activeSelf);
						var angle = statsParent.activeSelf ? -90 : 90;
						questStatsButton.transform.Rotate(0, 0, angle);
					});
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during setting show quest stats button", e);
			}
		}

		private void updateQuestStats(float height)
		{
			try
			{
				// Old rows are removed first, so repeated updates replace the stats rather than
				// appending to them.
				ObjectCreateUtil.deleteChildren(statsParent);
				// Total successful endings come from the catalog; if that lookup throws, the outer
				// catch logs it and no rows are added.
				var successfulEndsAmount = MiniQuestCatalog.instance.getSuccessfulEndsOfQuest(name).Count;
				addDifficultyStat(statsParent, height);
				addGeneralScoreStat(statsParent, height);
				addFoundEndingsAmountStat(statsParent, height, successfulEndsAmount);
				addScorePointsForFoundEndsStat(statsParent, height);
				addAttemptsAmountStat(statsParent, height);
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during updating quest stats", e);
			}
		}

		private GameObject initQuestStat(GameObject statsParent, float height)
		{
			// Creates one stat row under the panel; each add method fills its name and value text
			// and catches its own errors, so one failing row does not stop the rest.
			var statPart = ObjectCreateUtil.simplePrefabInstantiate("Prefabs/QuestStatItem", statsParent, false);
			statPart.GetComponent<LayoutElement>().minHeight = height;
			return statPart;
		}

		private void addDifficultyStat(GameObject statsParent, float height)
		{
			try
			{
				var statPart = initQuestStat(statsParent, height);
				statPart.transform.Find("StatNameText").GetComponent<Text>().text = "Сложность квеста";
				var colorDifficulty = HelpingUtil.simpleColor(difficulty.ToString(), difficulty, 1, 5, true);
				// Difficulty is shown out of 5, for example "3/5", with only the number coloured.
				statPart.transform.Find("StatValueText").GetComponent<Text>().text = colorDifficulty + "/5";
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during adding general score stat", e);
			}
		}

		private void addAttemptsAmountStat(GameObject statsParent, float height)
		{
			try
			{
				var statPart = initQuestStat(statsParent, height);
				statPart.transform.Find("StatNameText").GetComponent<Text>().text = "Пройдено с попытки";
				// Attempts are capped at 11 by the increment guards, and 11 is shown as "> 10";
				// the stored value is still used for colouring.
				var attemptsText = attempts > 10 ? "> " + 10 : "" + attempts;
				// An unpassed quest always shows "0" here, whatever its attempt count.
				attemptsText = (attempts == 0 || !isPassed) ? "0" : HelpingUtil.simpleColor(attemptsText, attempts, 0, 10, true);
				statPart.transform.Find("StatValueText").GetComponent<Text>().text = "" + attemptsText;
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during adding general score stat", e);
			}
		}

		private void addGeneralScoreStat(GameObject statsParent, float height)
		{
			try
			{
				var statPart = initQuestStat(statsParent, height);
				var currentScore = getPassScore();
				// The denominator is the highest pass score for this difficulty, and the numerator
				// is 0 until the quest is passed.
				var maxScore = ScoreCalculator.getMaxScore(difficulty);
				var colorScore = HelpingUtil.simpleColor(currentScore.ToString(), currentScore, (maxScore / 10), maxScore, false);
				statPart.transform.Find("StatNameText").GetComponent<Text>().text = "Очков за прохождение";
				statPart.transform.Find("StatValueText").GetComponent<Text>().text = colorScore + "/" + maxScore;
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during adding general score stat", e);
			}
		}

		private void addFoundEndingsAmountStat(GameObject statsParent, float height, int successfulEndsAmount)
		{
			try
			{
				var statPart = initQuestStat(statsParent, height);
				var foundEndsAmount = foundSuccessfulEnds.Count;
				statPart.transform.Find("StatNameText").GetComponent<Text>().text = "Найдено успешных концовок";
				// Shows found endings against the catalog total, for example 2 of 4 as "2/4".
				var colorValue = HelpingUtil.simpleColor(foundEndsAmount.ToString(), foundEndsAmount, 0, successfulEndsAmount, false);
				statPart.transform.Find("StatValueText").GetComponent<Text>().text = colorValue + "/" + successfulEndsAmount;
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during adding found ends stat", e);
			}
		}

		private void addScorePointsForFoundEndsStat(GameObject statsParent, float height)
		{
			try
			{
				var statPart = initQuestStat(statsParent, height);
				statPart.transform.Find("StatNameText").GetComponent<Text>().text = "Очков за успешные концовки";
				// Gives the same 25-per-ending value as getFoundEndsScore, written out here.
				statPart.transform.Find("StatValueText").GetComponent<Text>().text = string.Empty + foundSuccessfulEnds.Count * 25;
			}
			catch (Exception e)
			{
				SimpleLogger.Error("Error during adding found ends stat", e);
			}
		}

		private void updateExistingSaveImageState()
		{
			if (image != null)
			{
				// The bookmark image marks a saved resume point; it is null until load runs, so
				// the check makes this safe to call before then.
				image.SetActive(progress != null);
			}
		}

		public void dispose()
		{
			UnityEngine.Object.Destroy(instance);
			instance = null;
		}

		private void updateQuestColor()
		{
			// Not bought takes precedence over locked, so an unbought and locked quest gets the
			// not-bought colour; white is used only when free or bought and unlocked.
			var imageComponent = instance.transform.Find("MainPart").GetComponent<Image>();
			if (!isFreeOrBought())
			{
				imageComponent.color = HelpingUtil.hexToColor(QUEST_NOT_BOUGHT_COLOR);
			}
			else if (isLocked)
			{
				imageComponent.color = HelpingUtil.hexToColor(QUEST_LOCKED_COLOR);
			}
			else
			{
				imageComponent.color = Color.white;
			}
		}

		public void unlock()
		{
			try
			{
				// The flag is set before the lock image lookup, so it stays cleared even when the
				// lookup throws and the colour update is skipped.
				isLocked = false;
				UnityEngine.Object.Destroy(instance.transform.Find("MainPart/LockImage").gameObject);
				updateQuestColor();
			}
			catch (Exception)
			{
				/* ignored */
			}
		}

		private void setQuestButton(string questButtonName)
		{
			var text = instance.transform.Find("MainPart/TextName").gameObject.GetComponent<Text>();
			text.text = questButtonName;
			var button = instance.GetComponent<Button>();
			// A click anywhere on the row goes to verifyMessage, which decides what to do from the
			// current state.
			button.onClick.AddListener(verifyMessage);
		}

		private void setPointsButton()
		{
			var button = instance.transform.Find("MainPart/TextScore").gameObject.GetComponent<Button>();
			button.onClick.AddListener(showScoreInfo);
		}

		private void showScoreInfo()
		{
			if (!isPassed)
			{
				// Explains scoring on a tap of the score text; the 25 in the passed message
				// matches the per-ending value.
				MessageControl.showToastMessage("Чтобы получить очки, нужно закончить историю.");
			}
			else
			{
				MessageControl.showToastMessage("Полученные очки за прохождение истории. Каждая найденная успешная концовка дает + " + 25 + " очков.");
			}
		}

		private bool isFreeOrBought()
		{
			// A quest is playable without payment when its price is 0 or its name is in the bought
			// list.
			return price == 0 || GameControl.isQuestAlreadyBought(name);
		}

		private void setPaymentLockPanel()
		{
			var panelObject = instance.transform.Find("MainPart/PaymentLockPanel").gameObject;
			// An unbought quest shows its price on the panel; otherwise the panel is destroyed,
			// and the colour is updated either way.
			if (!isFreeOrBought())
			{
				panelObject.transform.Find("Text").GetComponent<Text>().text = price.ToString();
			}
			else
			{
				UnityEngine.Object.Destroy(panelObject);
			}
			updateQuestColor();
		}

		private void setItemButton()
		{
			var inventoryButtonGameObject = instance.transform.Find("MainPart/ShowItems").gameObject;
			var button = inventoryButtonGameObject.GetComponent<Button>();
			button.onClick.AddListener(showItems);

			var image = inventoryButtonGameObject.GetComponent<Image>();
			// The button sprite only shows whether items carry over; the click still goes to
			// showItems, which explains each case.
			image.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/MainScreen/Quest/" + (isSharing ? "inventory_able" : "inventory_unable"));
		}

		private void showItems()
		{
			// Checked in order: no item sharing, not passed, no items, and only then the stored
			// item text.
			if (!isSharing)
			{
				MessageControl.showToastMessage("Из этой истории предметы не возвращаются");
			}
			else if (!isPassed)
			{
				MessageControl.showToastMessage("Чтобы вернуть предметы из истории - ее нужно пройти");
			}
			else if (items == null || items.Length == 0)
			{
				MessageControl.showToastMessage("Из этой истории перенесенных предметов не было");
			}
			else
			{
				MessageControl.showToastMessage(itemsText);
			}
		}

		private void generateNewItemText(List<ItemObj> itemsDescription)
		{
			// Rebuilds the text from items, which questEndCallback has just set; each item is
			// looked up by name among the descriptions, and hidden ones are skipped.
			itemsText = "Предметы, полученные в истории: ";

			foreach (var item in items)
			{
				var itemDescription = itemsDescription.FirstOrDefault(o => o.name == item.name);

				if (itemDescription.isHidden()) continue;

				// Singular items show only their name; others add the count and description text,
				// for example name "key", number 3 and text "pcs" give "key 3 pcs".
				var newItemText = $"{item.name} {(itemDescription.isSingular() ? "" : item.number + " " + itemDescription.text)}";
				itemsText = itemsText + "\n" + newItemText;
			}
		}

		private void showStartPassedQuestOffer()
		{
			MessageControl.showDialog(name, description + "\n<color=#00000085>(Эта история закончена, но вы можете перепройти ее. Очки не изменятся, можно изменить предметы, чернила не требуются)</color>", startQuest, DialogBoxImageEnum.EMPTY);
		}

		private void verifyMessage()
		{
			if (!isFreeOrBought())
			{
				// The price is compared with the current money; the purchase itself happens only
				// when the dialog is confirmed.
				if (GameControl.getValue(ValueTypeEnum.MONEY) >= price)
				{
					MessageControl.showDialog(name, $"Вы хотите купить квест за {price} эссенци{HelpingUtil.getCorrectPostfix(price, "ю", "и", "й")}?",
					() =>
					{
						AnalyticsClient.sendEvent(EventEnum.quest_bought,
							new Dictionary<string, string>
							{
								{ "questName", name },
								{ "author", parent.getAuthor() },
								{ "money", price+ "" },
								{ "is_purchaser", PrefsControl.getPlayerPrefString(PrefsEnum.PURCHASING_PLAYER) }
							}, false);
						// After recording the purchase and subtracting the price, the lock panel
						// is destroyed and the colour is updated, so the row becomes playable
						// without another load.
						GameControl.addBoughtQuest(name);
						GameControl.addMoney(-price, true);
						setPaymentLockPanel();
						updateQuestColor();
					}, DialogBoxImageEnum.EMPTY);
				}
				else
				{
					MessageControl.showToastMessage("Недостаточно эссенции для разблокировки квеста");
				}
			}
			else if (isLocked)
			{
				MessageControl.showToastMessage("Квест заблокирован. Чтобы его открыть - пройдите квест, находящийся выше по списку.");
			}
			else
			{
				// On an unlocked quest the first click opens the stats panel; only a click while
				// the panel is open reaches the start and resume dialogs.
				if (!statsParent.activeSelf)
				{
					questStatsButton.onClick.Invoke();
				}
				else if (isPassed)
				{
					// For a passed quest, continuing from progress costs no ink; declining offers
					// a full replay through startQuest, which also charges no ink because isPassed
					// is set.
					if (progress != null)
					{
						MessageControl.showDialog("Продолжить", "Вы хотите продолжить прохождение квеста с последней попытки?\n<color=#00000085>(Добавятся очки за новые найденные успешные концовки, предметы обновятся после прохождения, чернила не требуются)</color>",
							"Да", "Нет", () => { loadQuest(false, false, false); },
							() =>
							{
								MessageControl.showDialog(name, description + "\n<color=#00000085>(Эта история закончена, но вы можете перепройти ее. Добавятся очки за новые найденные успешные концовки, можно изменить предметы, чернила не требуются)</color>", startQuest, DialogBoxImageEnum.EMPTY);
							}, DialogBoxImageEnum.EMPTY);
					}
					else if (bookmark != null)
					{
						// Starts from the bookmark without ink; declining leads to the same replay
						// offer.
						MessageControl.showDialog("Закладка", "У Вас есть закладка в этом квесте, Вы хотите начать прохождение с нее?",
							"Да", "Нет", () => { loadQuest(false, true, false); }, showStartPassedQuestOffer, DialogBoxImageEnum.EMPTY);
					}
					else
					{
						showStartPassedQuestOffer();
					}
				}
				else
				{
					if (progress != null)
					{
						// An unpassed quest can resume from progress without ink; declining goes
						// to the ink check for a new run.
						MessageControl.showDialog("Продолжить", "Вы хотите продолжить прохождение квеста с последней попытки?\n<color=#00000085>(Чернила не требуются)",
							"Да", "Нет", () => { loadQuest(false, false, false); }, showStartQuestMessageByInk, DialogBoxImageEnum.EMPTY);
					}
					else
					{
						showStartQuestMessageByInk();
					}
				}
			}
		}

		private void showNormalQuestStartOffer()
		{
			MessageControl.showDialog(name, description + "\n<color=#00000085>(Старт за единицу чернил)</color>", "Начать", "Отмена", startQuest, null, DialogBoxImageEnum.INK);
		}

		private void showStartQuestMessageByInk()
		{
			// The ink check is skipped when the GOLD_INK preference is set; with no ink the player
			// is offered a rewarded ad if one is allowed, otherwise the shop.
			if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK) && GameControl.getValue(ValueTypeEnum.INK) == 0)
			{
				if (AdsControl.rewardedAdIsAllowed(false))
				{
					MessageControl.showDialog("Закончились чернила", "Чтобы написать новую историю, нужны чернила. Вы хотите получить эссенцию за просмотр рекламы?", "Смотреть", "Отмена", addInkShowAd, null, DialogBoxImageEnum.TIME);
				}
				else
				{
					MessageControl.showDialog("Закончились чернила", "Чтобы написать новую историю, нужны чернила. Вы хотите перейти в магазин для покупки?", "Да", "Нет", openShop, null, DialogBoxImageEnum.EMPTY);
				}
			}
			else if (bookmark != null)
			{
				// A bookmark start on an unpassed quest passes useInkForStart true, so it costs
				// ink and counts an attempt just like a normal start.
				MessageControl.showDialog("Закладка", "У Вас есть закладка в этом квесте, Вы хотите начать прохождение с нее?",
					"Да", "Нет", () => { loadQuest(false, true, true); }, showNormalQuestStartOffer, DialogBoxImageEnum.INK);
			}
			else
			{
				showNormalQuestStartOffer();
			}
		}

		private void openShop()
		{
			try
			{
				// Opens the shop at index 2 through the scene's InterfaceControl; if that fails,
				// the player is told another way to reach the shop and the error is logged.
				UnityEngine.Object.FindObjectOfType<InterfaceControl>().openShop(2);
			}
			catch (Exception e)
			{
				MessageControl.showToastMessage(
					"При открытии магазина произошла ошибка. Вы можете перейте в магазин кликнув по картинке с чернилами.");
				SimpleLogger.Error(e);
			}
		}

		private void addInkShowAd()
		{
			// The first callback shows the ad-unavailable message; the second awards 10 through
			// AwardControl.
			AdsControl.showRewardedAds(
				() =>
				{
					MessageControl.showToastMessage("Невозможно отобразить рекламу. Возможно отсутствует подключение к интернету или превышен дневной лимит. Пожалуйста, попробуйте повторить попытку позже.");
				},
				() =>
				{
					AwardControl.awardPlayerWithMessage("Успех", "Благодарим за просмотр рекламы. Мы ценим, что вы с нами!", "За просмотр рекламы", 10);
				}, false);
		}

		public void loadQuest(bool blockAd = false, bool fromBookmark = false, bool useInkForStart = false)
		{
			try
			{
				// The chosen point must not be null; otherwise reading its items throws and the
				// catch hides the loading screen.
				var questProgress = fromBookmark ? bookmark : progress;
				LoadingScreen.showWithBlur("Загрузка Квеста", "(" + name + ")");
				// The start ad is skipped when the caller blocks it or ads are turned off in the
				// settings.
				if (!blockAd && !Settings.adBlocked)
				{
					AdsControl.showStartQuestAd(name, parent.getAuthor());
				}

				// Only ink-paid starts add an attempt, and attempts never grows past 11.
				if (useInkForStart)
				{
					GameControl.addInk(-1, false);
					if (attempts <= 10)
					{
						attempts++;
					}
				}

				AnalyticsClient.sendEvent(EventEnum.quest_started,
					new Dictionary<string, string>
					{
						{ "questName", name },
						{ "author", parent.getAuthor() },
						{ "inkUsed", useInkForStart+"" },
						{ "attempts", attempts+"" },
						{ "isPurchaser", PrefsControl.getPlayerPrefString(PrefsEnum.PURCHASING_PLAYER) }
					}, false);
				var resultItems = questProgress.items == null ? null : questProgress.items.ToList();
				// The current bookmark is always passed along, even when the run resumes from
				// progress.
				QuestDataControl.loadQuest(name, questProgress.passedSteps, questProgress.passedAnswers, resultItems, bookmark, questEndCallback);

			}
			catch (Exception e)
			{
				SimpleLogger.Error("Problem during quest start", e);
				LoadingScreen.hide();
			}
		}

		private void startQuest()
		{
			try
			{
				LoadingScreen.showWithBlur("Загрузка Квеста", "(" + name + ")");
				// A fresh start drops the resume point and hides its marker before loading.
				progress = null;
				updateExistingSaveImageState();
				var changedItemObj = parent.getQuestStartItems(id);
				var resultItems = changedItemObj == null ? new List<ChangedItemObj>() : changedItemObj.ToList();
				// The quest's position among the catalog values is found by matching the name and
				// passed as the index i; only the first match starts, because of the break.
				var miniQuests = MiniQuestCatalog.instance.questsMap.Values.ToList();
				for (var i = 0; i < miniQuests.Count; i++)
				{
					var questItem = miniQuests[i];
					if (questItem.name == name)
					{
						if (!Settings.adBlocked)
						{
							AdsControl.showStartQuestAd(name, parent.getAuthor());
						}

						// Ink is charged and an attempt counted only until the quest is passed;
						// replays are free.
						if (!isPassed)
						{
							GameControl.addInk(-1, false);
							if (attempts <= 10)
							{
								attempts++;
							}
						}

						AnalyticsClient.sendEvent(EventEnum.quest_started,
							new Dictionary<string, string>
							{
								{ "questName", questItem.name },
								{ "author", parent.getAuthor() },
								{ "inkUsed", (!isPassed) + "" },
								{ "attempts", attempts+"" },
								{ "isPurchaser", PrefsControl.getPlayerPrefString(PrefsEnum.PURCHASING_PLAYER) }
							}, false);
						QuestDataControl.startQuest(name, i, resultItems, questEndCallback, bookmark);
						break;
					}
				}
			}
			catch (Exception e)
			{
				SimpleLogger.CriticalError("Problem during start quest", e);
				MessageControl.showMessageBox("Ошибка", "Возникла проблема при старте квеста, приносим свои извинения! Чернила были восстановлены. " +
					"Отчет об ошибке отправлен, уже работаем над этим...");
				LoadingScreen.hide();
			}
		}

		private void tryToAddSuccessfulEnd(List<int> passedSteps)
		{
			// The last passed step identifies the ending; an ending already in the list changes
			// nothing.
			var lastStep = passedSteps.Last();
			if (!foundSuccessfulEnds.Contains(lastStep))
			{
				foundSuccessfulEnds.Add(lastStep);
				// Needs the row to exist, because the stat height and score text are read from it.
				var height = instance.transform.Find("MainPart").GetComponent<LayoutElement>().minHeight;
				updateQuestStats(height / 3);
				MessageControl.showToastMessage("Вы нашли новую концовку!\n+" + 25 + " очков");
				AwardControl.awardPlayer("Открыта новая концовка!", 5);
				setScore(getQuestScore());
				// Adds 25 to the score, awards 5 and notifies the scenario, once per new ending.
				parent.newSuccessfulEndFound();
				AnalyticsClient.sendEvent(EventEnum.successful_end_found,
					new Dictionary<string, string>
					{
						{ "questName", name },
						{ "author", parent.getAuthor() },
						{ "score", 25 + "" },
						{ "step_history", passedSteps.Last() + "" }
					}, false);
			}
		}

		/// <summary>
		/// Appends without a duplicate check, unlike tryToAddSuccessfulEnd.
		/// </summary>
		public void addFirstSuccessfulEndDuringMigration(int id)
		{
			foundSuccessfulEnds.Add(id);
		}

		public void questEndCallback(IDictionary<string, string> returnedParams, List<ChangedItemObj> resultItems, List<ItemObj> resultItemsDescriptions, List<int> passedSteps)
		{
			// The result string from returnedParams is parsed into QuestEndState; a value not in
			// the enum makes Enum.Parse throw before any state changes.
			switch ((QuestEndState)Enum.Parse(typeof(QuestEndState), returnedParams[QuestParametersEnum.questResult.ToString()]))
			{
				case QuestEndState.FAILED:
					{
						MessageControl.showToastMessage("Вы проиграли. Попробуйте другой путь");
						progress = null;
						break;
					}
				case QuestEndState.PASSED:
					{
						if (!Settings.adBlocked)
						{
							AdsControl.showImageAd(name, parent.getAuthor());
						}
						// Items and their text are replaced with this run's result, even on a
						// replay.
						items = resultItems.ToArray();
						generateNewItemText(resultItemsDescriptions);
						progress = null;
						// The first pass records the pass and its ending; later passes only try to
						// add a new ending.
						if (!isPassed)
						{
							actionOnPastFirstTime(passedSteps);
						}
						else
						{
							tryToAddSuccessfulEnd(passedSteps);
						}
						break;
					}
				case QuestEndState.PAUSED:
					{
						// A paused run stores the current steps, answers and items as progress so
						// it can be resumed.
						updateQuestProgress();
						break;
					}
				case QuestEndState.ERROR:
					{
						progress = null;
						// Before the first pass, an error refunds the ink and takes back the
						// attempt; after it, only a message and an event are sent.
						if (!isPassed)
						{
							actionOnErrorWhenNotPassed(passedSteps);
						}
						else
						{
							actionOnErrorWhenPassed(passedSteps);
						}
						break;
					}
			}
			// Every end state refreshes the bookmark and save marker and then saves the game.
			bookmark = QuestDataControl.getQuestBookmark();
			updateExistingSaveImageState();
			GameControl.saveGameDataWithCondition();
		}

		public void updateQuestProgress()
		{
			var passedSteps = QuestDataControl.getPassedStepsAsString();
			var passedAnswers = QuestDataControl.getPassedAnswersAsString();
			var itemListCopy = QuestDataControl.getItemListCopy();
			// The snapshot comes from QuestDataControl's current state, and its items are copied
			// into an array.
			progress = new SaveLoader.QuestForkPoint(passedSteps, null, itemListCopy.ToArray(), passedAnswers);
		}

		private void actionOnPastFirstTime(List<int> passedSteps)
		{
			isPassed = true;
			// The first pass stores its ending, so the score includes 25 points, for example a
			// pass score of 60 gives 85.
			foundSuccessfulEnds.Add(passedSteps.Last());
			var score = getQuestScore();
			AnalyticsClient.sendEvent(EventEnum.quest_passed,
				new Dictionary<string, string>
				{
					{ "questName", name },
					{ "author", parent.getAuthor() },
					{ "attempts", attempts+"" },
					{ "score", score+"" },
					{ "step_history", string.Join(",", passedSteps.Select(x => x.ToString()).ToArray()) },
					{ "current_total_score", (GameControl.getValue(ValueTypeEnum.SCORE) + score)+"" }
				}, true);
			setScore(score);
			// The scenario is told the quest id and full score so it can update its own totals.
			parent.questPassed(id, score);

			// The shown maximum is the top pass score plus 25 for one ending; the first-try
			// message shows the score as both parts.
			if (attempts == 1)
			{
				MessageControl.showMessageBox("Поздравляем", "Отлично сработано! Вы прошли квест с первого раза и получаете " + score + " очков из " + score,
					actionOnCloseScoreMessage, TextAlignmentOptions.Center);
			}
			else if (attempts >= 10)
			{
				MessageControl.showMessageBox("Поздравляем", "Это было трудно, но вы прошли историю с " + 10 +
					" или больше попыток, поэтому получаете " + score + " очков из " + (ScoreCalculator.getMaxScore(difficulty) + 25),
					actionOnCloseScoreMessage, TextAlignmentOptions.Center);
			}
			else
			{
				MessageControl.showMessageBox("Поздравляем", "Вы прошли историю с " + attempts + " попыток, поэтому получаете " + score + " очков из " + (ScoreCalculator.getMaxScore(difficulty) + 25),
					actionOnCloseScoreMessage, TextAlignmentOptions.Center);
			}

			// Rebuilds the stats so the pass score, endings and attempts shown match the new
			// state.
			var height = instance.transform.Find("MainPart").GetComponent<LayoutElement>().minHeight;
			updateQuestStats(height / 3);
		}
		
		private void actionOnCloseScoreMessage()
		{
			// Each branch ends in requestForRateQuest, directly or through requestForRateApp.
			// That call leads to the completion award, so the award depends on this chain being reached.
			if (FirstPurchaseBonusControl.isTimeToShowFirstPurchaseOffer(isPassed))
			{
				FirstPurchaseBonusControl.showOffer();
				requestForRateQuest();
			}
			else if (RateUsControl.isTimeToOfferRateUs())
			{
				InternetChecker.updateInternetStatus(1f);
				requestForRateApp();
			}
			else
			{
				requestForRateQuest();
			}
		}

		private void actionOnErrorWhenPassed(List<int> passedSteps)
		{
			MessageControl.showToastMessage("В квесте возникла непредвиденная ошибка! Приносим свои извинения. Вы можете попробовать другой путь. Уже работаем над этим!");
			AnalyticsClient.sendEvent(EventEnum.quest_error,
				new Dictionary<string, string>
				{
					{ "questName", name },
					{ "step_history", string.Join(",", passedSteps.Select(x => x.ToString()).ToArray()) }
				}, true);
		}

		private void actionOnErrorWhenNotPassed(List<int> passedSteps)
		{
			MessageControl.showToastMessage("В квесте возникла непредвиденная ошибка! Чернила возвращены. Приносим свои извинения. Вы можете попробовать другой путь. Уже работаем над этим!");
			attempts--;
			GameControl.addInk(1, true);
			AnalyticsClient.sendEvent(EventEnum.quest_error, new Dictionary<string, string>
			{
				{ "questName", name },
				{ "attempts", attempts+"" },
				{ "step_history", string.Join(",", passedSteps.Select(x => x.ToString()).ToArray()) }
			}, true);
		}

		private void requestForRateApp()
		{
			// The app rating offer needs internet, but the quest rating request is made either
			// way.
			if (InternetChecker.internetAvailable)
			{
				RateUsControl.showOffer("CanvasMain");
			}
			requestForRateQuest();
		}

		private void requestForRateQuest()
		{
			try
			{
				// The same callback handles both results, so the rating event and award are sent
				// whichever way the window closes.
				RateUsWindow.ChooseRatingWindow.requestPlayerToRate(GameObject.Find("CanvasMain"), "Пожалуйста, помогите нам улучшить игру! Оцените квест:", afterQuestBeenPassed, afterQuestBeenPassed);
			}
			catch (Exception e)
			{
				SimpleLogger.Error(e.Message);
				// When the rating window cannot be shown, -2 is sent as the rating so the award is
				// still given.
				afterQuestBeenPassed(-2);
			}
		}

		private void afterQuestBeenPassed(int rating)
		{
			sendRateEvent(rating);
			giveQuestPassAward();
		}

		private void giveQuestPassAward()
		{
			// The larger award of 25 goes to a quest in a finished scenario whose id is at least
			// the scenario's quest count; otherwise the award is 10.
			if (GameStaticData.isScenarioFinished(parent.getName()) && parent.getQuestsNum() <= id)
			{
				AwardControl.awardPlayer("За успешное прохождение всей линейки!", 25);
			}
			else
			{
				AwardControl.awardPlayer("За успешное прохождение квеста!", 10);
			}
		}

		private void sendRateEvent(int rating)
		{
			AnalyticsClient.sendEvent(EventEnum.quest_rated,
				new Dictionary<string, string>
				{
					{ "questName", name }, { "rating", rating+"" }
				}, false);
		}

		private void setScore(int score)
		{
			// The score text object holds both the Button used in setPointsButton and the Text
			// written here.
			var button = instance.transform.Find("MainPart/TextScore").gameObject;
			var text = button.GetComponent<Text>();
			text.text = string.Empty + score;
		}
	}
}
