/*
 * Drives the main menu screen. Start looks up its scene objects by name and stores them in static
 * fields, so static methods called from other code can update counters, gold item icons, the
 * player's nick and picture, scores and settings controls. Those methods depend on Start having
 * run first, and most of them catch and log failures instead of throwing. Per-frame Escape
 * handling and buttonBackClick close panels in a fixed priority order. Focus and quit events
 * schedule or cancel local push notifications and save game data, but not while the loading flag
 * is set.
 */
using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.InterfaceObjects;
using Assets.Resources.Scripts.GameObjects.Shop;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.Controls.GoogleServices;
using Resources.Scripts.Controls.PushNotifications;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.GameObjects.InterfaceShortScripts.Particles;
using Resources.Scripts.SaveLoad;
using Resources.Scripts.Server.Analytics;
using Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LogType = Assets.Resources.Scripts.Utils.LogType;
using Object = UnityEngine.Object;

public class InterfaceControl : MonoBehaviour
{
    /// <summary>
    /// All of these are static and are assigned only in Start through GameObject.Find, which
    /// returns null for inactive or missing objects. Calls that reach them before Start, or for an
    /// object that was not found, end either in a logged error or, where there is no try block, a
    /// NullReferenceException.
    /// </summary>
    private static GameObject panelQuest;
    private static GameObject panelChoose;
    private static GameObject playerNick;
    private static GameObject playerIcon;
    private static GameObject textComingSoon;
    private static GameObject buttonInfo;
    private static GameObject buttonScenarioPicker;
    private static GameObject settingsPanel;
    private static GameObject imageScenarioScore;
    private static GameObject incText;
    private static GameObject timerText;
    private static GameObject inkImage;
    private static GameObject bookmarkImage;
    private static GameObject eyeImage;
    private static GameObject bookMarksText;
    private static GameObject eyesText;
    private static GameObject userIdText;
    private static Animator infoAnimator;

    private static Animator scenarioPickerAnimator;
    private static MusicControl musicControl;
    /// <summary>
    /// Starts out true. While it stays true, the focus, quit and volume-slider handlers return
    /// immediately, so nothing is saved, scheduled or written to prefs.
    /// </summary>
    public static bool loading = true;

    [JetBrains.Annotations.UsedImplicitly]
    void Start()
    {
        // Hands screen dimming back to the device's own setting instead of keeping the screen on.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        panelQuest = GameObject.Find("PanelQuest");
        panelChoose = GameObject.Find("PanelChoose");
        playerIcon = GameObject.Find("PlayerIcon");
        playerNick = GameObject.Find("PlayerNickText");
        textComingSoon = GameObject.Find("TextComingSoon");
        buttonInfo = GameObject.Find("ButtonInfo");
        buttonScenarioPicker = GameObject.Find("ButtonScenarioPicker");
        imageScenarioScore = GameObject.Find("ImageScenarioScore");
        incText = GameObject.Find("IncText");
        timerText = GameObject.Find("TimerText");
        inkImage = GameObject.Find("IncImage");
        bookmarkImage = GameObject.Find("BookmarksImage");
        eyeImage = GameObject.Find("EyeImage");
        bookMarksText = GameObject.Find("BookmarksText");
        eyesText = GameObject.Find("EyesText");
        userIdText = GameObject.Find("UserIdText");
        // Caps rendering at 35 frames per second.
        Application.targetFrameRate = 35;
        var eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        // A pointer must move 44 pixels before the EventSystem starts a drag, so small finger
        // movements on touch screens still register as clicks.
        eventSystem.pixelDragThreshold = 44;
        settingsPanel = GameObject.Find("PanelSettings");
        // If CanvasInfo or ScenarioPickerPlaceholder is missing, GetComponent on null throws here,
        // and the rest of Start (volumes, catalog, authorization) never runs.
        infoAnimator = GameObject.Find("CanvasInfo").GetComponent<Animator>();
        scenarioPickerAnimator = GameObject.Find(
            "ScenarioPickerPlaceholder").GetComponent<Animator>();
        // Must run after settingsPanel is assigned above, because it reads that panel's sliders.
        // Zero is not the -1 sentinel, so both sliders and both MusicControl volumes are set to 0.
        loadVolumeSettings(0f, 0f);
        MiniQuestCatalog.initiate();
        // Placed last so that every UI reference is already cached before authorization and
        // loading can call back into this class.
        AuthenticationControl.authorizeIfNeededAndLoad();
    }

    public void showLoveMessage()
    {
        MessageControl.showMessageBox("Дорогой друг", "<b><link=\"id_1\">VK : <color=#3b5998>Перейти</link></b></color>, "
                                                      + "<b><link=\"id_2\">FaceBook : <color=#3b5998>Перейти</link></b></color>, "
                                                      + "<b><link=\"id_3\">Instagram : <color=#3b5998>Перейти</link></b></color>\n"
                                                      + "Мы - небольшая команда энтузиастов, состоящая из 2 разработчиков и 5-7 писателей,"
                                                      + " трудились больше года, чтобы сделать что-то, что на наш взгляд могло оказаться"
                                                      + " интересным и полезным для Вас. Наша игра почти полностью бесплатная. Чтобы продолжать"
                                                      + " работать над ней и радовать Вас новыми историями - нам необходимо наличие в ней"
                                                      + " рекламы. Ее мало. Это не позволяет окупить и денежных затрат на проект, но"
                                                      + " в совокупности с Вашими отзывами (в основном только благодаря им:)"
                                                      + " придает нам сил и мотивации развивать приложение дальше."
                                                      + " Искренне надеемся, что наличие рекламы не ухудшит Ваше впечатление от игры."
                                                      + " Также, обращаем внимание на то, что Вы можете навсегда отключить рекламу в магазине.\n"
                                                      + "Мы с радостью приглашаем Вас в наши сообщества, чтобы"
                                                      + " Вы могли делиться впечатлениями и пожеланиями, обсуждать и узнавать о прохождениях"
                                                      + " квестов, первыми получать новости, а также, участвовать в бесплатных розыгрышах"
                                                      + " эссенции!\n"
                                                      + "Желаем Вам приятной игры,\n"
                                                      + "Команда Brinorio.\n"
                                                      + "<b><link=\"id_1\">VK : <color=#3b5998>Перейти</link></b></color>, "
                                                      + "<b><link=\"id_2\">FaceBook : <color=#3b5998>Перейти</link></b></color>, "
                                                      + "<b><link=\"id_3\">Instagram : <color=#3b5998>Перейти</link></b></color>\n");

        // Grants 30, keyed by the GOT_LOVE_BONUS pref, after the message box has been shown.
        AwardControl.awardPlayerOnce("Спасибо за то, что вы с нами!",
            30, PrefsEnum.GOT_LOVE_BONUS);
    }

    public static void updateBookmarksAmount(int count)
    {
        // Concatenating the number with an empty string turns it into text, for example 7 becomes
        // "7". A missing Text component is logged instead of thrown.
        try
        {
            bookMarksText.GetComponent<Text>().text = string.Empty + count;
        }
        catch (Exception e)
        {
            SimpleLogger.Error("Error during updating bookmarks count", e);
        }
    }

    public static void updateEyesAmount(int count)
    {
        try
        {
            eyesText.GetComponent<Text>().text = string.Empty + count;
        }
        catch (Exception e)
        {
            SimpleLogger.Error("Error during updating eyes count", e);
        }
    }

    /// <summary>
    /// Brings back the plain icon. An Image is added and its sprite loaded from the StatsPanel
    /// folder only when the object has none. Resources.Load yields null for an unknown name, which
    /// leaves the sprite empty. Every child, such as a gold prefab added by enableGoldUi, is then
    /// destroyed.
    /// </summary>
    private static void disableGoldUi(string imageName, GameObject gameObject)
    {
        if (gameObject.GetComponent<Image>() == null)
        {
            var image = gameObject.AddComponent<Image>();
            image.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/MainScreen/StatsPanel/" + imageName);
        }

        // Destroy only takes effect at the end of the frame, so childCount stays fixed during the
        // loop and index i visits every child in turn.
        for (var i = 0; i < gameObject.transform.childCount; i++)
        {
            var child = gameObject.transform.GetChild(i);
            if (child != null)
                Destroy(child.gameObject);
        }
    }

    private static void enableGoldUi(string prefabPath, GameObject gameObject)
    {
        // The gold prefab is created as a child of the icon and registered with ParticleControl so
        // its particles are controlled along with the others.
        var child = ObjectCreateUtil.simplePrefabInstantiate(prefabPath, gameObject, true);
        ParticleControl.addParticlesToControl(child);
        // Images in Unity can`t work parallel with prefabs, so it should be removed if prefab has found
        Destroy(gameObject.GetComponent<Image>());
    }

    /// <summary>
    /// For true, the ink count and timer texts are hidden and the gold prefab takes the icon's
    /// place. For false, both texts are shown and the plain "inc" image is restored.
    /// </summary>
    public static void updateInkUi(bool ownGoldInk)
    {
        try
        {
            incText.SetActive(!ownGoldInk);
            timerText.SetActive(!ownGoldInk);

            if (ownGoldInk)
                enableGoldUi("Prefabs/GoldItems/GoldInk", inkImage);
            else
                disableGoldUi("inc", inkImage);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    /// <summary>
    /// Same pattern as updateInkUi, but only the count text is toggled.
    /// </summary>
    public static void updateBookmarkUi(bool ownGoldBookmark)
    {
        try
        {
            bookMarksText.SetActive(!ownGoldBookmark);

            if (ownGoldBookmark)
                enableGoldUi("Prefabs/GoldItems/GoldBookmark", bookmarkImage);
            else
                disableGoldUi("bookmark", bookmarkImage);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    /// <summary>
    /// Same pattern for the eye icon and its count text.
    /// </summary>
    public static void updateEyeUi(bool ownGoldEye)
    {
        try
        {
            eyesText.SetActive(!ownGoldEye);

            if (ownGoldEye)
                enableGoldUi("Prefabs/GoldItems/GoldEye", eyeImage);
            else
                disableGoldUi("eye", eyeImage);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    public static void setButtonInfoInteractivity(bool flag)
    {
        try
        {
            // A null buttonInfo is skipped quietly. A buttonInfo with no Button throws, and the
            // exception is logged.
            if (buttonInfo != null)
                buttonInfo.GetComponent<Button>().interactable = flag;
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    public void updateUserId(string userId)
    {
        // Prefixes the value, for example "abc" is shown as "id: abc". Nothing happens if
        // UserIdText was not found.
        if (userIdText != null)
            userIdText.GetComponent<Text>().text = "id: " + userId;
    }

    public static void setComingSoonVisiability(bool flag)
    {
        if (textComingSoon != null)
            textComingSoon.SetActive(flag);
    }

    public static void loadPlayerPicture()
    {
        try
        {
            // The sprite name is the preferred genre and gender prefs joined together, for example
            // "A" and "B" give PlayerIcons/AB. An unknown combination loads null and leaves the
            // icon without a sprite.
            var indx = string.Empty
                       + PrefsControl.getPlayerPrefString(PrefsEnum.PREFERRED_GENRE)
                       + PrefsControl.getPlayerPrefString(PrefsEnum.GENDER);
            SimpleLogger.Log(LogType.UI_DEBUG, "Path to player picture: "
                                           + "Images/Interface/RatingScene/PlayerIcons/" + indx);
            playerIcon.GetComponent<Image>().sprite =
                UnityEngine.Resources.Load<Sprite>(
                    "Images/Interface/RatingScene/PlayerIcons/" + indx);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    public static void setPlayerNick()
    {
        try
        {
            var nick = PrefsControl.getPlayerPrefString(PrefsEnum.NICK);
            playerNick.GetComponent<Text>().text = nick;
            SimpleLogger.Log(LogType.UI_DEBUG, "Player nick set: " + nick);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    /// <summary>
    /// -1 means no value is stored and becomes 0.5 for music and 0.1 for sounds; any other value is
    /// used as given. For example, (-1, 0.3) puts the music slider at 0.5 and the sounds slider at
    /// 0.3. MusicControl receives the same numbers, so the sliders and the audio agree.
    /// </summary>
    public static void loadVolumeSettings(float musicVolume, float soundsVolume)
    {
        try
        {
            musicControl = Object.FindObjectOfType<MusicControl>();
            ErrorUtil.isNotNull(musicControl, "Music control not found!");

            var panel = settingsPanel.gameObject;
            panel.transform.Find("SliderMusicVolume").GetComponent<Slider>().value =
                musicVolume == -1f ? 0.5f : musicVolume;
            panel.transform.Find("SliderSoundsVolume").GetComponent<Slider>().value =
                soundsVolume == -1f ? 0.1f : soundsVolume;

            musicControl.setMusicVolume(musicVolume == -1f ? 0.5f : musicVolume);
            musicControl.setSoundVolume(soundsVolume == -1f ? 0.1f : soundsVolume);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    public static void loadShowRatingUpdatesFlag()
    {
        try
        {
            // Copies the stored SHOW_PLAYER_POSITION_CHANGES flag into the settings toggle.
            // onPlayerSwitchShowRatingUpdatesFlag writes it back.
            settingsPanel.gameObject.transform.Find("ToggleShowRatingChanges").GetComponent<Toggle>()
                    .isOn = PrefsControl.getPlayerPrefBool(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    void Update()
    {
        // On Android the hardware back button is reported as Escape. In the shop scene it resumes
        // the main scene, in the start quest scene it is ignored, and everywhere else it acts like
        // the on-screen back button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SceneControl.pausingScene == TScenes.ShopScene)
                SceneControl.resumeMainScene();
            else if (SceneControl.pausingScene != TScenes.StartQuestScene)
                buttonBackClick();
        }
    }

    private void updateLocalPushNotification(bool appHasFocus)
    {
        // The game is in the foreground, so pending local notifications are cancelled. Leaving the
        // foreground schedules them again.
        if (appHasFocus)
        {
            LocalPushNotifControl.cancelAll();
        }
        else
        {
            LocalPushNotifControl.createLocalPushNotifications();
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        SimpleLogger.Log(LogType.DEBUG, "Focus changed to " + hasFocus);
        // Focus changes during loading are ignored, so no notifications, timer changes or saves
        // happen before start-up has finished.
        if (loading)
            return;
        updateLocalPushNotification(hasFocus);
        GameControl.handleTimerOnDisplayChange(hasFocus);

        if (!hasFocus)
        {
            // Saving happens only when focus is lost, after notifications and the timer have been
            // updated.
            GameControl.saveGameDataWithCondition();
        }
    }

    void OnApplicationQuit()
    {
        // Quitting also schedules notifications and saves, unless loading is still in progress.
        if (loading)
            return;
        LocalPushNotifControl.createLocalPushNotifications();
        GameControl.saveGameDataWithCondition();
    }

    public void switchScenario(int num)
    {
        GameControl.switchScenario(num);
    }

    public void onPlayerSwitchShowRatingUpdatesFlag()
    {
        try
        {
            // Stores the toggle's current state. Because the toggle is found by name under the
            // settings panel, a rename makes this fail, and the failure is logged.
            PrefsControl.savePlayerPref(PrefsEnum.SHOW_PLAYER_POSITION_CHANGES,
                settingsPanel.gameObject.transform.Find("ToggleShowRatingChanges")
                    .GetComponent<Toggle>()
                    .isOn);
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
        }
    }

    public static void tryClickButtonInfo()
    {
        if (buttonInfo != null)
            buttonInfo.GetComponent<Button>().onClick.Invoke();
    }

    public void scenarioClick()
    {
        try
        {
            // A free scenario opens the quest panel first and then the scenario. Otherwise,
            // clicking the info button shows the scenario's info instead. Any other outcome,
            // including an exception, ends in the same generic error toast.
            if (GameControl.isCurrentScenarioFree())
            {
                showQuestsScreen(true);
                GameControl.openCurrentScenario();
            }
            else if (buttonInfo != null)
            {
                buttonInfo.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                MessageControl.showToastMessage(
                    "Возникла непредвиденная ошибка. Попробуйте перезапустить приложение. Отчет отправлен, уже работаем над этим!");
            }
        }
        catch (Exception e)
        {
            SimpleLogger.Error(e);
            MessageControl.showToastMessage(
                "Возникла непредвиденная ошибка. Попробуйте перезапустить приложение. Отчет отправлен, уже работаем над этим!");
        }
    }

    /// <summary>
    /// These three checks return false on any exception, such as a null animator, so
    /// buttonBackClick moves on to its next case instead of failing.
    /// </summary>
    private bool isSettingsOpened()
    {
        try
        {
            return settingsPanel.GetComponent<Animator>().GetBool("isOpen");
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool isScenarioPickerOpened()
    {
        try
        {
            return scenarioPickerAnimator.GetBool("isOpen");
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool isInfoOpened()
    {
        try
        {
            return infoAnimator.GetBool("show");
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static void hideScenarioPickerPanel()
    {
        // Closing the picker also restarts particle emission through ParticleControl.
        scenarioPickerAnimator.SetBool("isOpen", false);
        ParticleControl.startEmitting();
    }

    public void buttonBackClick()
    {
        // Only the first matching case runs, in this order: settings, scenario picker, info panel,
        // quest scene, quest list, and finally the exit dialog. Each press therefore closes only
        // the topmost open layer.
        if (isSettingsOpened())
            settingsPanel.GetComponent<Animator>().SetBool("isOpen", false);
        else if (isScenarioPickerOpened())
        {
            hideScenarioPickerPanel();
        }
        else if (isInfoOpened())
            tryClickButtonInfo();
        else if (SceneControl.pausingScene == TScenes.QuestScene)
            BackButtonClickedInQuestAttacher.buttonBackClickedAction();
        else if (panelQuest.activeSelf)
        {
            // Quests are disposed before their panel is hidden.
            GameControl.callDisposeQuests();
            showQuestsScreen(false);
        }
        else if (Saver.isSavingNowToRemote)
        {
            MessageControl.showDialog("Выход","В данный момент происходит сохранение данных "
                                              + "игры на привязанный аккаунт (10-20 сек). Вы хотите выйти не дожидаясь окончания "
                                              + "сохранения? (часть прогресса может быть утеряна)", Application.Quit, DialogBoxImageEnum.EMPTY);
        }
        else
        {
            MessageControl.showDialog("Выход", "Вы уверены, что хотите выйти?", Application.Quit, DialogBoxImageEnum.EMPTY);
        }
    }

    public void showQuestsScreen(bool flag)
    {
        // The quest panel and the choose panel are always in opposite states. While quests are
        // shown, the info and picker buttons and the score image are hidden and the background
        // button is disabled.
        panelChoose.SetActive(!flag);
        panelQuest.SetActive(flag);
        if (flag)
            PanelInfo.hideScenarioInfo();
        buttonInfo.SetActive(!flag);
        buttonScenarioPicker.SetActive(!flag);
        imageScenarioScore.SetActive(!flag);
        // BackgroundImage is looked up again on every call, so it must be active at that moment or
        // this line throws.
        GameObject.Find("BackgroundImage").GetComponent<Button>().interactable = !flag;
        SimpleLogger.Log(LogType.TRACE_DEBUG, flag ? "Quest panel shown" : "Quest panel hiden");
    }

    public static void updateScenarioScoreText(int score)
    {
        if (imageScenarioScore != null)
            imageScenarioScore.transform.Find("ScenarioScore").GetComponent<Text>().text =
                string.Empty + score;
    }

    public void musicVolumeUpdated()
    {
        // Does nothing while loading. Otherwise it saves the slider value to MUSIC_VOLUME and
        // applies it to the musicControl cached by loadVolumeSettings.
        if (loading)
            return;
        var vol = GameObject.Find("SliderMusicVolume").GetComponent<Slider>().value;
        PrefsControl.savePlayerPref(PrefsEnum.MUSIC_VOLUME, vol);
        musicControl.setMusicVolume(vol);
    }

    public void soundVolumeUpdated()
    {
        // Same as musicVolumeUpdated, using the sounds slider and SOUNDS_VOLUME.
        if (loading)
            return;
        var vol = GameObject.Find("SliderSoundsVolume").GetComponent<Slider>().value;
        PrefsControl.savePlayerPref(PrefsEnum.SOUNDS_VOLUME, vol);
        musicControl.setSoundVolume(vol);
    }

    public void showHelpMessage(int idx)
    {
        var mes = string.Empty;
        // ret marks cases that open something else (index 1 opens the rating scene, 5 opens a
        // confirm dialog), so no toast appears for them. Index 4 also grants 1000 when beta tests
        // are enabled. Unlisted values such as 3 show a toast containing the index.
        var ret = false;
        switch (idx)
        {
            case 1:
                ret = true;
                SceneControl.pauseGameWithScene(TScenes.RatingScene);
                break;
            case 2:
                mes = "Общее количество очков";
                break;
            case 4:
                mes = "Ваши очки за все пройденные квесты в этой истории";
                if (BetaTestSettings.isTestsEnabled())
                    AwardControl.awardPlayer("Тестовая премия", 1000);
                break;
            case 5:
                ret = true;
                MessageControl.showDialog(
                    "Обучение",
                    "Вы уверены, что хотите пройти обучение еще раз?",
                    restartLearning);
                break;
            case 6:
                mes = "Доступ к этой истории заблокирован, необходимо купить пропуск в описании истории (кнопка [i]).\n"
                      + "П.С.: Чтобы продолжать работать над игрой - нам нужна Ваша поддержка! Покупая контент - Вы не только "
                      + "получаете доступ к лучшим квестам нашей игры, но и мотивируете её автора писать новые истории.";
                break;
            default:
                mes = "Неправильный индекс " + idx;
                break;
        }

        if (!ret)
            MessageControl.showToastMessage(mes);
    }

    public void showOfferRepeatPreQuest()
    {
        MessageControl.showDialog("Предыстория",
            "Вы хотите пройти квест-предысторию, чтобы получить свой аватар и ник? Стоимость 30 эссенций.",
            delegate
            {
                // Money is checked before anything else happens. With 29 the player only gets a
                // toast. With 30 the analytics event is sent, 30 is deducted, and the start quest
                // scene opens.
                if (GameControl.getValue(ValueTypeEnum.MONEY) < 30)
                    MessageControl.showToastMessage(
                        "Недостаточно эссенции");
                else
                {
                    AnalyticsClient.sendEvent(EventEnum.start_quest_repeat,
                        new Dictionary<string, string>(), false);
                    GameControl.addMoney(-30, false);
                    SceneControl.pauseGameWithScene(TScenes.StartQuestScene);
                }
            }, DialogBoxImageEnum.MONEY);
    }

    public void openShop(int startPageIdx)
    {
        // The start page is stored before the scene switch, so it is already set when the shop
        // scene starts.
        ShopControl.startPageIdx = startPageIdx;
        SceneControl.pauseGameWithScene(TScenes.ShopScene);
    }

    public static void hideSettings()
    {
        // Invokes the Settings button's click listeners. This throws if no active Settings object
        // with a Button exists.
        GameObject.Find("Settings").GetComponent<Button>().onClick.Invoke();
    }

    private void restartLearning()
    {
        // Closes settings, the picker, the quest panel and the info panel before learning starts,
        // so no other panel stays open over the tutorial.
        hideSettings();
        hideScenarioPickerPanel();
        if (panelQuest.activeSelf)
        {
            GameControl.callDisposeQuests();
            showQuestsScreen(false);
        }

        PanelInfo.hideScenarioInfo();
        GameControl.startMainMenuLearning();
    }

    public static void setMoneyText(int count)
    {
        // Looked up by name on every call, with no try block. For example, 25 is shown as "x 25".
        GameObject.Find("MoneyText").GetComponent<Text>().text = "x " + count;
    }
}
