/*
 * Runs the main-menu tutorial as a chain of tips, shown one at a time on an overlay panel.
 * startLearning builds the panel from the TipsPanel prefab, fills the tips list and shows tip 0.
 * Each showTip call moves the highlight frame onto its target, sets the mascot sprite and the
 * text, and wires one button. That button's click runs the tip's action, clears both buttons'
 * listeners and calls showTip with the next index. Running past the last index, or skipping, ends
 * in stopLearning, which destroys the panel, empties tips and shows the sign-in message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Shop;
using Resources.Scripts.Controls.GoogleServices;
using Resources.Scripts.Controls.Learning;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLearning : MonoBehaviour
{
    /// <summary>
    /// References to children of the instantiated panel; instantiateObjects sets them and showTip
    /// reads them, so they are stale once dispose destroys the panel.
    /// </summary>
    private GameObject learnPanel;
    private GameObject textObject;
    private GameObject highlightObject;
    private GameObject buttonNextObject;
    private Image image;

    private static PlayerLearning _instance;
    /// <summary>
    /// Ordered tip queue that showTip indexes into; stopLearning clears it, so a later
    /// startLearning rebuilds it from empty instead of appending a second copy.
    /// </summary>
    private IList<TipObject> tips = new List<TipObject>();

    /// <summary>
    /// Protected so other code cannot construct the component with new; Unity creates
    /// MonoBehaviours itself.
    /// </summary>
    protected PlayerLearning()
    {
    }

    public void startLearning()
    {
        // Objects come first because showTip(0) reads the image, text and buttons cached there.
        instantiateObjects();
        instantiateTips();
        showTip(0);
    }

    /// <summary>
    /// Adds 15 tips at indices 0 to 14, each pointing at the scene object named by its second
    /// argument; the ones passed true wait for a click on the highlighted element instead of the
    /// next button.
    /// </summary>
    public void instantiateTips()
    {
        addNextTip(
            "Добро пожаловать в мир свободы и воображения! Мы рады приветствовать Вас в этом увлекательном приключении Квестоманьяк!",
            "ButtonNextTip", SmileEnum.full_smile);

        addNextTip("Давайте разберемся как работает главное меню - попробуйте переключить текущую историю с помощью выделенной стрелки.",
            "ImageRight", SmileEnum.bigEyes, true);
        addNextTip(
            "Отлично! Вы можете переключаться между историями и быстрее! Просто откройте список...",
            "ButtonScenarioPicker", SmileEnum.smile);
        addNextTip(
            "Каждая картинка здесь - это история, состоящая из нескольких квестов. В игре более 100 квестов, написанных в 15 жанрах, от 10 различных авторов, чтобы каждый мог найти подходящую историю!\nА теперь, давайте вернемся назад...",
            "BackButton", SmileEnum.shock, true);
        addNextTip(
            "Замечательно! Остановимся на этой истории. Давайте посмотрим, какие квесты она скрывает. Для этого, просто нажмите на картинку... ",
            "BackgroundImage", SmileEnum.teethSmile, true);
        addNextTip(
            "Это список квестов открытой истории. Вы можете попробовать пройти разблокированный квест \"Белый меч\". Квесты проходятся по порядку, начиная с самого верхнего.",
            "ButtonNextTip", SmileEnum.bigEyes);
        addNextTip("Для того чтобы начать квест, Вам нужны чернила.", "IncText",
            SmileEnum.pokerFace);
        addNextTip(
            "За каждый пройденный квест Вы получаете очки. Чем меньше неудач Вы потерпели, тем больше очков получите.",
            "ScoreText", SmileEnum.smile);
        addNextTip(
            "Чуть не вылетело из головы! Вы можете переносить некоторые предметы из предыдущего квеста, в следующий по списку. Чтобы узнать какие предметы перенесутся, используйте кнопку в виде рюкзака.",
            "ShowItems", SmileEnum.bigEyes);
        addNextTip("А здесь можно посмотреть список лучших из лучших. Людей, кто без труда раскрывает даже самые запутанные истории! Сможете ли Вы стать одним из них?",
            "RecordsImage", SmileEnum.dontKnow);
        addNextTip("Конечно сможете! А это настройки игры. Вы можете сыграть там в квест-предысторию, который расскажет Вам о том, как и почему Вы тут оказались, а еще он поможет Вам определить иконку и ник персонажа (рекомендуется к прохождению после ознакомления с другими квестами)", 
            "Settings", SmileEnum.boring);
        addNextTip(
            "СОВЕТ: Чтобы получить подсказку о каком-то элементе интерфейса - просто кликните на него!",
            "ButtonNextTip", SmileEnum.smile_blink);
        addNextTip("Давайте теперь вернемся назад, к экрану выбора истории", "BackButton", SmileEnum.smile, true);
        addNextTip("Ну, вот и все. Как просто, правда? Желаем приятной игры! Команда Квестоманьяк.", "ButtonNextTip", SmileEnum.full_smile);
        addNextTip("Ах да! Загляните в магазин, там Вас ждет приятный подарок!\nПримечание: Вы можете повторно запустить обучение на панели настроек.", "ShopButton", SmileEnum.teethSmile);  // в конце
    }

    public static PlayerLearning instance
    {
        get
        {
            // Unity's == also treats a destroyed component as null, so the lookup repeats after
            // destruction; the getter returns null when no PlayerLearning is in the scene.
            if (_instance == null)
            {
                _instance = FindObjectOfType<PlayerLearning>();
            }

            return _instance;
        }
    }

    public void addNextTip(string text, string clickObject, SmileEnum smile = SmileEnum.defaultValue,
        bool isClickable = false, string highlightedObject = null)
    {
        // A missing or empty highlight name falls back to the click target, so addNextTip(t,
        // "ImageRight", bigEyes, true) highlights ImageRight.
        if (string.IsNullOrEmpty(highlightedObject))
        {
            highlightedObject = clickObject;
        }

        // The delay is passed as 0, so showTip displays these tips without going through sleep.
        var newTip = new TipObject(text, clickObject, highlightedObject, 0, isClickable, smile);

        tips.Add(newTip);
    }

    public void instantiateObjects()
    {
        learnPanel = Instantiate(UnityEngine.Resources.Load("Prefabs/TipsPanel"),
            Vector3.zero,
            Quaternion.identity) as GameObject;

        // SetParent keeps the world position and scale, so the lines below reset the scale and
        // stretch the panel: anchors from 0 to 1 with zero offsets make it fill CanvasMain.
        learnPanel.transform.SetParent(GameObject.Find("CanvasMain").transform);

        RectTransform currentRectTransform = learnPanel.GetComponent<RectTransform>();
        currentRectTransform.localScale = Vector3.one;
        currentRectTransform.anchoredPosition3D = Vector3.zero;
        currentRectTransform.anchorMin = Vector2.zero;
        currentRectTransform.anchorMax = Vector2.one;
        currentRectTransform.offsetMin = Vector2.zero;
        currentRectTransform.offsetMax = Vector2.zero;

        textObject = learnPanel.transform.Find("Text").gameObject;

        // Caps auto-sized text at a tenth of the text box height, floored: a box 305 units high
        // gives a maximum size of 30.
        float dims = textObject.GetComponent<RectTransform>().rect.height;
        textObject.GetComponent<Text>().resizeTextMaxSize = Mathf.FloorToInt(dims * 0.1f);

        image = learnPanel.transform.Find("Image").GetComponent<Image>();

        highlightObject = learnPanel.transform.Find("ButtonTip").gameObject;

        buttonNextObject = learnPanel.transform.Find("ButtonNextTip").gameObject;
        // The skip button is wired once here and keeps its listener, because removeAllListeners
        // only clears ButtonTip and ButtonNextTip.
        learnPanel.transform.Find("SkipLearningButton").gameObject.GetComponent<Button>().onClick.AddListener(skipLearning);
    }

    public void stopLearning()
    {
        dispose();
        tips.Clear();
        AuthenticationControl.showSignInMessage();
    }

    void dispose()
    {
        Destroy(learnPanel);
    }

    /// <summary>
    /// Shows the same index again after the delay; showTip zeroes the tip's delay before starting
    /// this, so the second pass displays the tip instead of waiting again.
    /// </summary>
    IEnumerator sleep(float time, int idx)
    {
        yield return new WaitForSeconds(time);
        showTip(idx);
    }

    public void skipLearning() {
        // Sets the same passed flag that showing the last tip sets, then tears the tutorial down.
        Assets.Resources.Scripts.SaveLoad.PrefsControl.savePlayerPref(PrefsEnum.LEARNING_PASSED, true);
        stopLearning();
    }

    void showTip(int idx)
    {
        // An index past the end finishes the tutorial: with 15 tips, showTip(15) calls
        // stopLearning.
        if (idx >= tips.Count)
        {
            stopLearning();
            return;
        }

        TipObject tip = tips[idx];

        try
        {
            // Если надо подождать перед тем как показать совет...
            if (tips[idx].getTipAwaiting() != 0)
            {
                float timeToAwait = tips[idx].getTipAwaiting();
                tips[idx].setTipAwaiting(0);
                StartCoroutine(sleep(timeToAwait, idx));
                return;
            }

            // Ставим профиль (нам машет)
            image.sprite = SmileProvider.getSmileSprite(tip.getSmileValue());

            // Если кликабельный объект - не надо показывать кнопку "Далее"
            if (!tip.isClickable())
            {
                buttonNextObject.SetActive(true);
            }

            // Где выделить на экране кружком
            RectTransform buttonRectTransform = tip.getHighlightingObject().GetComponent<RectTransform>();
            RectTransform highlightObjectRecTransform = highlightObject.GetComponent<RectTransform>();
            // sizeDelta equals the frame's size only while its anchors coincide; the frame is then
            // moved onto the target's world position.
            highlightObjectRecTransform.sizeDelta = new Vector2(buttonRectTransform.rect.width, buttonRectTransform.rect.height);
            highlightObject.transform.position = buttonRectTransform.position;

            // Установка текста
            Text text = textObject.GetComponent<Text>();
            text.font = UnityEngine.Resources.FindObjectsOfTypeAll<Font>()[0];
            text.text = tip.getText();

            // При нажатии нужно вызвать следующий совет
            Button button;
            // Clickable tips take the click on the highlight frame placed over the target, and the
            // next button is hidden.
            if (tip.isClickable())
            {
                button = highlightObject.GetComponent<Button>();
                buttonNextObject.SetActive(false);
            }
            else if (tip.getHighlightingObject() != null && tip.getHighlightingObject().name == "ButtonScenarioPicker") {
                buttonNextObject.SetActive(true);
                button = buttonNextObject.GetComponent<Button>(); 
                button.onClick.AddListener(tip.getHighlightingObject().GetComponent<Button>().onClick.Invoke);
            }
            else
            {
                button = buttonNextObject.GetComponent<Button>();
                buttonNextObject.SetActive(true);

                //На последнем туториале
                if (idx == tips.Count - 1) {
                    Text nextText = buttonNextObject.transform.Find("Text").gameObject.GetComponent<Text>();
                    nextText.text = "Начать свою историю!";
                    Assets.Resources.Scripts.SaveLoad.PrefsControl.savePlayerPref(PrefsEnum.LEARNING_PASSED, true);
                }
            }

            // Listener order is tip action, then clearing both buttons, then advancing. Both
            // buttons are reused for every tip, so the clear keeps earlier tips' listeners from
            // firing on later clicks.
            button.onClick.AddListener(() => tip.click());
            button.onClick.AddListener(removeAllListeners);
            // A local copy is captured so the click advances from this tip: for idx 5 it calls
            // showTip(6).
            int idxForLyambda = idx;
            button.onClick.AddListener(() => showTip(++idxForLyambda));
        }
        catch (Exception e)
        {
            Debug.Log("Problem in showing tip " + idx + ". " + e.Message);
            // Any exception while showing a tip logs it and moves to the next index, so that tip
            // is skipped; from index 14 this reaches stopLearning.
            showTip(++idx);
        }
    }

    /// <summary>
    /// Each clear is guarded on its own, so a failure on one button still lets the other be
    /// cleared.
    /// </summary>
    private void removeAllListeners()
    {
        try
        {
            Button button = highlightObject.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
        }
        catch (Exception e)
        {
        }

        try
        {
            Button nextButton = buttonNextObject.GetComponent<Button>();
            nextButton.onClick.RemoveAllListeners();
        }
        catch (Exception e)
        {
        }
    }
}
