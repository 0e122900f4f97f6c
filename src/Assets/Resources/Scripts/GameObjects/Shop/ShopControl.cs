/*
 * Runs the shop scene. Start disables the main camera, prepares scene messages, draws the two
 * upgrade progress bars, shows the player's money, fills three ShopPanel lists (ad items, ink
 * items, store products) and then opens a starting tab. Each ink-panel item pairs a condition with
 * a purchase callback. The callbacks change Settings, save the new values through PrefsControl and
 * refresh the progress images, and where prices or availability depend on those values they
 * rebuild the ink panel. Reload time may drop to 1800 seconds and bottle size may rise to 20, and
 * both bar fills and prices are measured from 2700 seconds and size 5.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.Sources;
using System;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.SaveLoad;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Controls;
using static InterfaceControl;
using UnityEngine.Events;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.GameObjects.Shop
{
    public class ShopControl : MonoBehaviour
    {
        public static int COST_6_INKS = 120;
        /// <summary>
        /// This price and the next one are read each time initInkPanel runs, so a change shows up
        /// at the next rebuild of the ink panel.
        /// </summary>
        public static int COST_2_BOOKMARKS = 80;
        public static int COST_3_EYES = 90;
        /// <summary>
        /// Tab that Start opens through openPage: 1 is the ad tab, 2 the ink tab and 3 the money
        /// tab; any other value opens none.
        /// </summary>
        public static int startPageIdx = 3;
        /// <summary>
        /// Cleared by firstPurchaseFinished, which then rebuilds the purchases panel.
        /// </summary>
        public static bool firstPurchaseBonusEnabled;
        /// <summary>
        /// Fill images for reload-time and bottle-size progress. They stay null until
        /// instantiateAndSetProgressImages runs, which is why the update methods check them before
        /// use.
        /// </summary>
        private Image imgTimeProgress;
        private Image imgBottleProgress;
        /// <summary>
        /// Kept so that later rebuilds clear and refill the same panel instead of creating another
        /// one over the same GameObject.
        /// </summary>
        private ShopPanel inkPanel;
        private ShopPanel purchasesPanel;

        /// <summary>
        /// Order matters here. The progress images are found before anything updates them, and the
        /// tutorial pref is cleared before the tutorial starts, so the tutorial runs only on the
        /// visit that finds the flag set.
        /// </summary>
        void Start()
        {
            GameObject.Find("Main Camera").SetActive(false);
            MessageControl.instantiateForNewScene(TScenes.ShopScene);
            instantiateAndSetProgressImages();
            updateMoneyText();
            instantiateItems();
            bool needTutorial = PrefsControl.getPlayerPrefBool(PrefsEnum.NEED_SHOP_LEARNING);
            if (needTutorial)
            {
                PrefsControl.savePlayerPref(PrefsEnum.NEED_SHOP_LEARNING, false);
                PlayerShopLearning.instance.startLearning();
            }
            openPage(startPageIdx);
        }

        /// <summary>
        /// Switches tabs by invoking the tab button's onClick, so the listeners that PageControl
        /// registers do the actual switching. A missing object makes the chained lookups throw; the
        /// exception is caught and only its message is logged.
        /// </summary>
        public void openPage(int idx)
        {
            try
            {
                switch (idx)
                {
                    case 1:
                        GameObject.Find("AdControl").transform.Find("Tab").GetComponent<Button>().onClick.Invoke();
                        break;
                    case 2:
                        GameObject.Find("InkControl").transform.Find("Tab").GetComponent<Button>().onClick.Invoke();
                        break;
                    case 3:
                        GameObject.Find("MoneyControl").transform.Find("Tab").GetComponent<Button>().onClick.Invoke();
                        break;
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error(e.Message);
            }
        }

        /// <summary>
        /// Row height is 0.2475 of the Shop rect's width; for example, a shop 1000 units wide gives
        /// rows 247.5 high.
        /// </summary>
        private float getShopItemHeight()
        {
            return .2475f * GameObject.Find("Shop").GetComponent<RectTransform>().rect.width;
        }

        private void instantiateItems()
        {
            float shopItemHeight = getShopItemHeight();
            initAdPanel(shopItemHeight);
            initInkPanel(shopItemHeight);
            initPurchasesPanel(shopItemHeight);
        }

        /// <summary>
        /// Builds the ad tab once. Unlike the other panels it is held only in a local variable, so
        /// nothing in this class rebuilds it.
        /// </summary>
        private void initAdPanel(float shopItemHeight)
        {
            ShopPanel adPanel = new ShopPanel(GameObject.Find("AdPanel"), shopItemHeight);
            // Free item with no condition. Its callback shows a rewarded ad, shows a toast if the
            // ad fails and awards 10 through AwardControl when it succeeds.
            adPanel.addGameItem("Посмотреть рекламу", 
                "+ 10 эссенций за просмотр", 
                "Вы хотите получить 10 эссенций за просмотр рекламы?", 
                0,
                GameItems.AdWatch, 
                null, 
                (_) => AdsControl.showRewardedAds(
                    () => MessageControl.showToastMessage("Невозможно отобразить рекламу. Возможно отсутствует подключение к интернету или превышен дневной лимит. Пожалуйста, попробуйте повторить попытку позже."),
                    () => AwardControl.awardPlayerWithMessage("Успех", "Благодарим за просмотр рекламы. Мы ценим, что вы с нами!", "За просмотр рекламы", 10), false), 0);
            adPanel.addGameItem("Убрать рекламу", 
                "Навсегда!!!", 
                "Вы хотите купить отключение рекламы перед квестами?", 
                1000,
                GameItems.adBlock, 
                addBlocked,
                (_) => { PrefsControl.savePlayerPref(PrefsEnum.ADD_BLOCK, true); Settings.adBlocked = true; }, 0);
            // The bundle uses bundleCheck with number 0, which stays true while gold ink is not
            // owned and either the bottle or the reload time still has room.
            adPanel.addGameItem("Набор \"Играй свободно\"", 
                "Все товары для чернил со скидкой 25%", 
                "Вы хотите купить данный набор?\nВы получите:\n - Отключение рекламы перед квестами\n - Минимальное время восстановления чернил\n - Максимальная колба\n - Колба сразу заполнится чернилами до максимума", 
                2300,
                GameItems.MegaBundle, 
                bundleCheck, 
                (number) => megaBundleBought(number), 0);
            adPanel.instantiateAll();
        }

        /// <summary>
        /// Creates the panel the first time and otherwise clears it, then re-adds every item so
        /// that prices computed from the current Settings are fresh. Purchase callbacks call this
        /// again after they change those Settings.
        /// </summary>
        private void initInkPanel(float shopItemHeight)
        {
            if (inkPanel == null)
            {
                inkPanel = new ShopPanel(GameObject.Find("InkPanel"), shopItemHeight);
            } else
            {
                inkPanel.clearItems();
            }
            // Each item pairs a condition with a callback. The trailing number is the amount the
            // callback and condition are written to take, for example 3 eyes for eyesBought or 60
            // seconds for timeCutBought.
            inkPanel.addGameItem("Золотое око", 
                "Бесконечное всевищяшее око", 
                "Всевидящее око позволяет заглянуть на шаг вперед в любой момент квеста. Отличный способ избежать неожиданного исхода. Этот предмет всегда будет под рукой, словно Оракул на Вашей службе!\nВы хотите купить золотое всевидящее око?", 
                5000,
                GameItems.GoldEye, 
                isOwnGoldEye,
                goldEyeBought, 1);
            // The eye pack shares isOwnGoldEye with the gold eye, so both items depend on the same
            // pref; the bookmark and ink pairs below follow the same pattern.
            inkPanel.addGameItem("Всевидящее око", 
                "+3 штуки", 
                "Всевидящее око позволяет заглянуть на шаг вперед в любой момент квеста. Отличный способ избежать неожиданного исхода!\nВы хотите купить 3 всевидящих ока?", 
                COST_3_EYES,
                GameItems.Eyes3, 
                isOwnGoldEye, 
                eyesBought, 3);
            inkPanel.addGameItem("Золотая закладка", 
                "Бесконечные закладки", 
                "Поставьте закладу в любое место квеста, откуда желаете начать в следующий раз! Эта закладка никогда не износится!\nВы хотите купить золотую закладку?", 
                4000,
                GameItems.GoldBookmark, 
                isOwnGoldBookmark, 
                goldBookmarkBought, 1);
            inkPanel.addGameItem("Закладки", 
                "+2 штуки", 
                "Поставьте закладу в любое место квеста, откуда желаете начать в следующий раз!\nВы хотите купить 2 закладки?", 
                COST_2_BOOKMARKS, 
                GameItems.Bookmark2, 
                isOwnGoldBookmark, 
                bookmarksBought, 2);
            inkPanel.addGameItem("Золотые чернила", 
                "Бесконечные чернила", 
                "Время больше не властно над Вами - играйте в квесты без ограничений!\nВы хотите купить золотые чернила?",
                2500, 
                GameItems.GoldInk, 
                isOwnGoldInk, 
                buyGoldenInk, 1);
            inkPanel.addGameItem("Чернила", "+3 штуки", 
                "Чернила позволяют писать истории!\nВы хотите купить 3 чернила?", 
                60,
                GameItems.Ink3, 
                isOwnGoldInk, 
                inkBought, 3);
            // Price rises by 5 for each minute already cut: at 2700 seconds it is 15, and at 2400
            // it is 15 + 5*300/60 = 40.
            int timeCutCost = 15 + Mathf.CeilToInt(5 * (2700 - Settings.inkReloadTimeSeconds) / 60);
            inkPanel.addGameItem("Время", 
                "-1 минута", 
                "Вы хотите купить уменьшение времени перезарядки чернил на 1 минуту?", 
                timeCutCost,
                GameItems.TimeCut1, 
                canCutTimeOn, 
                timeCutBought, 60);
            // Price rises by 7 for each slot above 5: size 5 costs 20, and size 10 costs 20 + 35 =
            // 55.
            int bottleExpCost = 20 + 7 * (Settings.inkBottleNum - 5);
            inkPanel.addGameItem("Колба", 
                "+1 к максимуму", 
                "Вы хотите увеличить максимальное число хранимых чернил на 1?", 
                bottleExpCost,
                GameItems.BottleSize1, 
                canAddToInkMax, 
                bottleExpandBought, 1);
            inkPanel.instantiateAll();
        }

        /// <summary>
        /// Rebuilds the ink panel so that both items using isOwnGoldEye are evaluated again against
        /// the newly saved pref.
        /// </summary>
        private void goldEyeBought(int ignore)
        {
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_EYE, true);
            InterfaceControl.updateEyeUi(true);
            initInkPanel(getShopItemHeight());
            
        }

        private void eyesBought(int amount)
        {
            GameControl.addEyes(amount);
        }

        /// <summary>
        /// Returns true while the gold-eye pref is unset, that is, until the gold eye has been
        /// bought.
        /// </summary>
        private bool isOwnGoldEye(int ignore)
        {
            return !PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE);
        }

        private void goldBookmarkBought(int ignore)
        {
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_BOOKMARK, true);
            InterfaceControl.updateBookmarkUi(true);
            initInkPanel(getShopItemHeight());
        }

        private void bookmarksBought(int amount)
        {
            GameControl.addBookmark(amount);
        }

        private bool isOwnGoldBookmark(int ignore)
        {
            return !PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK);
        }

        private bool isOwnGoldInk(int ignore)
        {
            return !PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK);
        }

        /// <summary>
        /// Sets both upgrades to their limits (1800 seconds and 20 slots), saving each to prefs. It
        /// then adds a full bottle of ink and refreshes the bars, the ink items and the ink UI.
        /// </summary>
        private void buyGoldenInk(int ignore)
        {
            PrefsControl.savePlayerPref(PrefsEnum.GOLD_INK, true);
            Settings.inkReloadTimeSeconds = 1800;
            PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD, 1800);
            Settings.inkBottleNum = 20;
            PrefsControl.savePlayerPref(PrefsEnum.BOTTLE_SIZE, 20);
            GameControl.addInk(Settings.inkBottleNum, false);
            updateTimeProgressImage();
            updateInkBottleProgressImage();
            initInkPanel(getShopItemHeight());
            InterfaceControl.updateInkUi(true);
        }

        /// <summary>
        /// Builds the panel only when EasyMobile IAP is initialized; otherwise a toast asks the
        /// player to come back later and the panel is left as it was. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        private void initPurchasesPanel(float shopItemHeight)
        {
            try
            {
                if (EasyMobile.InAppPurchasing.IsInitialized())
                {
                    EasyMobile.IAPProduct[] products = EasyMobile.InAppPurchasing.GetAllIAPProducts();
                    if (purchasesPanel == null)
                    {
                        purchasesPanel = new ShopPanel(GameObject.Find("MoneyPanel"), shopItemHeight);
                    }
                    else
                    {
                        purchasesPanel.clearItems();
                    }
                    foreach (EasyMobile.IAPProduct product in products)
                    {
                        // The two code_award products are granted by EMPurchaser's completion
                        // handler and are not offered as store items.
                        if (product.Name == "code_award_1" || product.Name == "code_award_2")
                        {
                            continue;
                        }
                        SimpleLogger.Log(LogType.DEBUG, "Product name: " + product.Name);
                        purchasesPanel.addPurchaseItem(product);
                    }
                    purchasesPanel.instantiateAll();
                }
                else
                {
                    MessageControl.showToastMessage("Не удалось загрузить некоторые предметы. Попробуйте зайти в магазин немного позже.");
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during inialization purchase items.", e);   
            }
        }

        /// <summary>
        /// Static so it can be called without a reference. It looks up the live ShopControl on
        /// ShopScriptsContainer, so outside the shop scene the lookup fails and the error is
        /// logged.
        /// </summary>
        public static void firstPurchaseFinished()
        {
            try
            {
                firstPurchaseBonusEnabled = false;
                ShopControl sc = GameObject.Find("ShopScriptsContainer").GetComponent<ShopControl>();
                sc.initPurchasesPanel(sc.getShopItemHeight());
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Problem during update shop after first purchase", e);
            }           
        }

        /// <summary>
        /// Shows upgrade progress as a toast. Case 1: size 12 gives 7 of 15. Case 2: a reload time
        /// of 2460 seconds gives ceil(240/60) = 4 of 15 minutes and shows 41 min.
        /// </summary>
        public void showMessageClick(int idx)
        {
            switch (idx)
            {
                case 1:
                    int curUpgrInk = Settings.inkBottleNum - 5;
                    int maxUpgrInk = 15;
                    MessageControl.showToastMessage("Вы прокачали размер колбы с чернилами на\n" + curUpgrInk + " из " + maxUpgrInk + "\nТекущий размер колбы: " + Settings.inkBottleNum);
                    break;
                case 2:
                    int curMin = Mathf.CeilToInt((2700 - Settings.inkReloadTimeSeconds) / 60f);
                    int maxMin = Mathf.CeilToInt((2700 - 1800) / 60f);
                    int inkReloadTime = Mathf.FloorToInt(Settings.inkReloadTimeSeconds / 60);
                    MessageControl.showToastMessage("Вы прокачали время перезарядки чернил на\n" + curMin + " из " + maxMin + "\nВремя восстановления чернил: " + inkReloadTime + " мин.");
                    break;
            }
        }

        /// <summary>
        /// Each image is looked up and then filled straight away from the current Settings.
        /// </summary>
        private void instantiateAndSetProgressImages()
        {
            imgBottleProgress = GameObject.Find("BottleProgress").GetComponent<Image>();
            updateInkBottleProgressImage();
            imgTimeProgress = GameObject.Find("TimeProgress").GetComponent<Image>();
            updateTimeProgressImage();
        }

        public void buttonBackClicked()
        {
            SceneControl.resumeMainScene();
        }

        /// <summary>
        /// Grants ad removal plus both upgrade limits and saves each one. Ink goes up by 20 only
        /// when the player holds fewer than 20. Existing items get recheckItemConditions instead of
        /// a rebuild, and a null inkPanel is only logged.
        /// </summary>
        private void megaBundleBought(int number)
        {
            PrefsControl.savePlayerPref(PrefsEnum.ADD_BLOCK, true);
            Settings.adBlocked = true;
            Settings.inkReloadTimeSeconds = 1800;
            PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD, 1800);
            Settings.inkBottleNum = 20;
            PrefsControl.savePlayerPref(PrefsEnum.BOTTLE_SIZE, 20);
            if (GameControl.getValue(ValueTypeEnum.INK) < 20)
                GameControl.addInk(20, false);
            updateTimeProgressImage();
            updateInkBottleProgressImage();
            if (inkPanel != null)
            {
                inkPanel.recheckItemConditions();
            } else
            {
                SimpleLogger.Error("Ink panel null, can't call recheck for mega bundle!");
            }
        }

        private void inkBought(int num)
        {
            GameControl.addInk(num, true);
        }

        /// <summary>
        /// Fill runs from 0 at 2700 seconds to 1 at 1800 seconds; 2400 seconds gives 300/900 ≈
        /// 0.33.
        /// </summary>
        private void updateTimeProgressImage()
        {
            if (imgTimeProgress != null)
                imgTimeProgress.fillAmount = (2700 - Settings.inkReloadTimeSeconds) / 900f;
        }

        /// <summary>
        /// Fill runs from 0 at size 5 to 1 at size 20; size 11 gives 6/15 = 0.4.
        /// </summary>
        private void updateInkBottleProgressImage()
        {
            if (imgBottleProgress != null)
                imgBottleProgress.fillAmount = (Settings.inkBottleNum - 5) / 15f;
        }

        /// <summary>
        /// num is in seconds. The running countdown is shortened by the same amount, so the current
        /// reload benefits at once, and then the panel is rebuilt for the new price.
        /// </summary>
        private void timeCutBought(int num)
        {
            Settings.inkReloadTimeSeconds -= num;
            updateTimeProgressImage();
            PrefsControl.savePlayerPref(PrefsEnum.TIME_RELOAD, Settings.inkReloadTimeSeconds);
            Timer.setSecondsLeft(Timer.getSecondsLeftInt() - num);
            initInkPanel(getShopItemHeight());
        }

        /// <summary>
        /// After the bottle grows, Timer is told whether current ink already meets the new limit.
        /// The ink/limit label is updated only when gold ink is not owned.
        /// </summary>
        private void bottleExpandBought(int num)
        {
            Settings.inkBottleNum += num;
            updateInkBottleProgressImage();
            PrefsControl.savePlayerPref(PrefsEnum.BOTTLE_SIZE, Settings.inkBottleNum);
            Timer.inksReachedLimit(GameControl.getValue(ValueTypeEnum.INK) >= Settings.inkBottleNum);
            if (!PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK))
                GameObject.Find("IncText").GetComponent<Text>().text = string.Format("{0}/{1}", GameControl.getValue(ValueTypeEnum.INK), Settings.inkBottleNum);
            initInkPanel(getShopItemHeight());
        }

        /// <summary>
        /// Bundles 1 to 3 add ink, bottle slots and reload seconds in step with the matching
        /// bundleCheck cases; for example, bundle 2 gives 6 ink, 2 slots and 240 seconds. Any other
        /// number throws, and each upgrade call rebuilds the ink panel.
        /// </summary>
        private void bundleBought(int number)
        {
            switch (number)
            {
                case 1:
                    inkBought(3);
                    bottleExpandBought(1);
                    timeCutBought(120);
                    break;
                case 2:
                    inkBought(6);
                    bottleExpandBought(2);
                    timeCutBought(240);
                    break;
                case 3:
                    inkBought(8);
                    bottleExpandBought(3);
                    timeCutBought(360);
                    break;
                default:
                    throw new Exception("Wrong bundle number: " + number);
            }
        }

        /// <summary>
        /// Condition for the ad-removal item: true until the ADD_BLOCK pref is saved.
        /// </summary>
        public bool addBlocked(int number)
        {
            return !PrefsControl.getPlayerPrefBool(PrefsEnum.ADD_BLOCK);
        }

        /// <summary>
        /// Case 0 needs either upgrade to have room, while cases 1 to 3 need both upgrades to have
        /// room for the whole bundle. Unknown numbers throw.
        /// </summary>
        private bool bundleCheck(int number)
        {
            switch (number)
            {
                case 0:
                    return canAddToInkMax(1) || canCutTimeOn(1);
                case 1:
                    return canAddToInkMax(1) && canCutTimeOn(120);
                case 2:
                    return canAddToInkMax(2) && canCutTimeOn(240);
                case 3:
                    return canAddToInkMax(3) && canCutTimeOn(360);
                default:
                    throw new Exception("Wrong bundle number: " + number);
            }
        }

        /// <summary>
        /// False once gold ink is owned. Otherwise the new size must stay at most 20; for example,
        /// size 19 allows +1 but not +2.
        /// </summary>
        private bool canAddToInkMax(int number)
        {
           return !PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK) && (Settings.inkBottleNum + number) <= 20;
        }

        /// <summary>
        /// False once gold ink is owned. Otherwise the reload time after the cut must stay at or
        /// above 1800; for example, 1860 allows 60 but not 120.
        /// </summary>
        private bool canCutTimeOn(int number)
        {
            return !PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK) && (Settings.inkReloadTimeSeconds - number) >= 1800;
        }

        /// <summary>
        /// Static so it can be called without a ShopControl reference. It looks up ShopMoneyText on
        /// every call, so the shop scene must be loaded.
        /// </summary>
        public static void updateMoneyText()
        {
            GameObject.Find("ShopMoneyText").GetComponent<Text>().text = "x " + GameControl.getValue(ValueTypeEnum.MONEY);
        }
    }
}
