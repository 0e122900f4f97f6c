/*
 * Runs the shop tutorial with the same overlay-panel pattern as the main-menu one, parented to the
 * Shop object. startLearning resets the purchase flag, builds the panel and 9 tips, awards 150
 * through AwardControl and refreshes ShopMoneyText before showing tip 0. Each shown tip wires a
 * button to run the tip's action, clear both buttons and show the next index; the tip whose text
 * equals BUT_ITEM_TIP_TEXT also buys six inks. Finishing or skipping destroys the panel and clears
 * tips, and skipping also makes the purchase, so the player gets the inks either way.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Shop;
using Resources.Scripts.Controls.Learning;
using UnityEngine;
using UnityEngine.UI;

public class PlayerShopLearning : MonoBehaviour {
    private GameObject learnPanel;
    private GameObject textObject;
    private GameObject highlightObject;
    private GameObject buttonNextObject;
    private Image image;
    /// <summary>
    /// Guards buyInks so the charge and the six inks happen at most once per startLearning, whether
    /// they come from the tip or from skipping after it.
    /// </summary>
    private bool inksBought;
    /// <summary>
    /// Also serves as the marker for the purchase tip: showTip compares each tip's text against
    /// this constant.
    /// </summary>
    private const string BUT_ITEM_TIP_TEXT = "Нажмите \"Далее\" и мы с Вами купим чернила! Они добавятся к тем, что у вас уже есть.";

    private static PlayerShopLearning _instance;
    private IList<TipObject> tips = new List<TipObject>();

    protected PlayerShopLearning()
    {
    }

    public void startLearning()
    {
        // Reset before anything else, so a repeated run of the tutorial can make the purchase
        // again.
        inksBought = false;
        instantiateObjects();
        instantiateTips();
        AwardControl.awardPlayer("За первый вход в магазин!", 150);
        GameObject.Find("ShopMoneyText").GetComponent<Text>().text = "x " + GameControl.getValue(Resources.Scripts.GameObjects.Enums.ValueTypeEnum.MONEY);
        showTip(0);
    }

    public void instantiateTips()
    {
        addNextTip("Приветствуем Вас в нашем скромном магазине!", "ButtonNextTip", SmileEnum.full_smile);
        addNextTip("Здесь можно покупать различные предметы, которые помогут получить максимальное удовольствие от игры!", "ButtonNextTip", SmileEnum.smile_blink);
        addNextTip("Для покупок Вам нужна Эссенция - основа самой материи!",
            "ShopMoneyImage", SmileEnum.full_smile);

        // Uses the GameObject overload so the highlight targets the Tab child of InkControl; that
        // object is looked up while the tips are built, so it must already be in the scene.
        addNextTip(
            "Давайте попробуйем преобразовать её в чернила! Для этого зайдите на вкладку \"Предметы\"",
            "ButtonNextTip", GameObject.Find("InkControl").transform.Find("Tab").gameObject, false, SmileEnum.bigEyes);
        addNextTip(BUT_ITEM_TIP_TEXT, "ButtonNextTip", SmileEnum.pokerFace);
        addNextTip("Поздравляем с первым приобретением! Вы можете посмотреть количество чернил в главном меню.", "ButtonNextTip", SmileEnum.teethSmile);
        addNextTip("Чтобы посмотреть подробности покупки, просто кликните на предмет!", "ButtonNextTip", SmileEnum.smile_blink);
        addNextTip("Рекомендуем Вам изучить магазин - это пригодится в игре!", "ButtonNextTip", SmileEnum.smile);
        addNextTip("На этом обучение заканчивается, желаем приятной игры!", "ButtonNextTip", SmileEnum.full_smile);
    }

    public void addNextTip(string text, string clickObject, SmileEnum smile = SmileEnum.defaultValue,
        bool isClickable = false, string highlightedObject = null)
    {
        if (string.IsNullOrEmpty(highlightedObject))
        {
            highlightedObject = clickObject;
        }

        var newTip = new TipObject(text, clickObject, highlightedObject, 0, isClickable, smile);

        tips.Add(newTip);
    }

    /// <summary>
    /// Overload for targets held as objects rather than names; TipObject receives the text, the
    /// object, the name, delay 0, clickability and smile.
    /// </summary>
    public void addNextTip(string text, string clickObject, GameObject highlightedObject, bool isClickable, SmileEnum smile = SmileEnum.defaultValue) {
        var newTip = new TipObject(text, highlightedObject, clickObject, 0, isClickable, smile);

        tips.Add(newTip);
    }

    /// <summary>
    /// Charges COST_6_INKS, refreshes the money label, shows a toast and adds six inks, then sets
    /// inksBought so any later call does nothing.
    /// </summary>
    private void buyInks() {
        if (!inksBought) {
            GameControl.addMoney(-ShopControl.COST_6_INKS, true);
            ShopControl.updateMoneyText();
            Assets.Resources.Scripts.Controls.MessageControl.showToastMessage("Поздравляем с покупкой чернил!");
            GameControl.addInk(6, true);
            inksBought = true;
        }
    }

    public static PlayerShopLearning instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PlayerShopLearning>();
            }

            return _instance;
        }
    }

    public void instantiateObjects()
    {
        learnPanel = Instantiate(UnityEngine.Resources.Load("Prefabs/TipsPanel"),
            Vector3.zero,
            Quaternion.identity) as GameObject;

        // Parented to Shop rather than CanvasMain; the stretch below makes the panel cover the
        // shop.
        learnPanel.transform.SetParent(GameObject.Find("Shop").transform);

        RectTransform currentRectTransform = learnPanel.GetComponent<RectTransform>();
        currentRectTransform.localScale = Vector3.one;
        currentRectTransform.anchoredPosition3D = Vector3.zero;
        currentRectTransform.anchorMin = Vector2.zero;
        currentRectTransform.anchorMax = Vector2.one;
        currentRectTransform.offsetMin = Vector2.zero;
        currentRectTransform.offsetMax = Vector2.zero;

        textObject = learnPanel.transform.Find("Text").gameObject;

        float dims = textObject.GetComponent<RectTransform>().rect.height;
        // The same tenth-of-height cap as the main tutorial: a box 300 units high gives 30.
        textObject.GetComponent<Text>().resizeTextMaxSize = Mathf.FloorToInt(dims * 0.1f);

        image = learnPanel.transform.Find("Image").GetComponent<Image>();

        highlightObject = learnPanel.transform.Find("ButtonTip").gameObject;

        buttonNextObject = learnPanel.transform.Find("ButtonNextTip").gameObject;
        learnPanel.transform.Find("SkipLearningButton").gameObject.GetComponent<Button>().onClick.AddListener(skipLearning);
    }

    /// <summary>
    /// Saves the same LEARNING_PASSED pref as the main tutorial's skip and makes the purchase if it
    /// is still pending, then tears down without the sign-in message the main tutorial shows.
    /// </summary>
    void skipLearning() {
        Assets.Resources.Scripts.SaveLoad.PrefsControl.savePlayerPref(PrefsEnum.LEARNING_PASSED, true);
        buyInks();
        dispose();
        tips.Clear();
    }

    void dispose()
    {
        Destroy(learnPanel);
    }

    IEnumerator sleep(float time, int idx)
    {
        yield return new WaitForSeconds(time);
        showTip(idx);
    }

    void showTip(int idx)
    {
        // With 9 tips, showTip(9) ends the tutorial; unlike skipping, this path neither buys nor
        // saves the pref.
        if (idx >= tips.Count)
        {
            dispose();
            tips.Clear();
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

            // Где выделить на экране кружком
            RectTransform buttonRectTransform = tip.getHighlightingObject().GetComponent<RectTransform>();
            RectTransform highlightObjectRecTransform = highlightObject.GetComponent<RectTransform>();
            // Sets the frame's actual size on each axis whatever its anchors are, then moves it
            // onto the target's world position.
            highlightObjectRecTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonRectTransform.rect.height);
            highlightObjectRecTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonRectTransform.rect.width);
            highlightObject.transform.position = buttonRectTransform.transform.position;

            // Установка текста
            Text text = textObject.GetComponent<Text>();
            text.font = UnityEngine.Resources.FindObjectsOfTypeAll<Font>()[0];
            text.text = tip.getText();

            // При нажатии на "Далее" нужно вызвать следующий совет
            Button button;
            if (tip.isClickable())
            {
                button = highlightObject.GetComponent<Button>();
                buttonNextObject.SetActive(false);
            }
            else
            {
                button = buttonNextObject.GetComponent<Button>();
                buttonNextObject.SetActive(true);

                // Переименование кнопки при последней презентации
                if (idx == tips.Count - 1)
                {
                    Text nextText = buttonNextObject.transform.Find("Text").gameObject.GetComponent<Text>();
                    nextText.text = "Закончить обучение!";
                }
            }

            button.onClick.AddListener(() => tip.click());
            // A text comparison picks the purchase tip, so editing that tip's text anywhere but
            // through BUT_ITEM_TIP_TEXT drops the purchase. The buy listener runs after the tip
            // action and before the listeners are cleared.
            if (tip.getText() == BUT_ITEM_TIP_TEXT)
            {
                button.onClick.AddListener(() => buyInks());
            }

            button.onClick.AddListener(removeAllListeners);

            // A captured copy, so a click on tip 4 buys the inks and then calls showTip(5).
            int idxForLyambda = idx;
            button.onClick.AddListener(() => showTip(++idxForLyambda));
        }
        catch (System.Exception e)
        {
            Debug.Log("Problem in showing tip " + idx + ". " + e.Message);
            // Errors skip to the next tip; from index 8 this closes the tutorial.
            showTip(++idx);
        }
    }

    /// <summary>
    /// Each clear is guarded on its own, so a failure on one button does not stop the other from
    /// being cleared.
    /// </summary>
    private void removeAllListeners()
    {
        try
        {
            Button button = highlightObject.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
        }
        catch (System.Exception e)
        {
        }

        try
        {
            Button nextButton = buttonNextObject.GetComponent<Button>();
            nextButton.onClick.RemoveAllListeners();
        }
        catch (System.Exception e)
        {
        }
    }
}
