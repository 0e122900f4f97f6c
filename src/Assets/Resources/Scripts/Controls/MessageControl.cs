/*
 * Shows two kinds of overlay on the current scene's canvas. The first is a toast that appears,
 * stays still for a time based on its length, and then fades out in Update. The second is a dialog
 * box with a title, a scrolling body, a Yes button with an optional icon and an optional No
 * button. All state is static, so the public static methods work from any script, but only after
 * instantiateForNewScene has built both overlays for the scene, destroying the previous ones
 * first. The toast is drawn only while the camera's culling mask includes MessageLayer, which the
 * show and hide paths add and remove.
 */
using Resources.Scripts.Server.Analytics;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Resources.Scripts.Controls;
using Resources.Scripts.Utils;

namespace Assets.Resources.Scripts.Controls
{
    /// <summary>
    /// Класс используется для отображения информации об ошибках и сообщений об успехах
    /// </summary>
    public class MessageControl : MonoBehaviour
    {
        /// <summary>
        /// Camera found by name for the current scene; it renders the toast canvas, and its culling
        /// mask is where the MessageLayer bit is toggled.
        /// </summary>
        private static Camera renderCamera;
        private static GameObject instanceMessageBox;
        private static GameObject buttonYes;
        private static GameObject buttonNo;
        private static GameObject buttonYesImage;
        private static Text title;
        private static TextMeshProUGUI text;
        private static ScrollRect textScroll;
        private static GameObject instanceMessage;
        /// <summary>
        /// Seconds the toast takes to fade out, and the base still time before the fade;
        /// showToastMessage adds 0.04 s per character to the latter.
        /// </summary>
        private static float duration = 1.5f;
        private static float stillMinimalDuration = 0.5f;
        private static bool isShow;
        private static Image messageImage;
        private static Text messageText;
        /// <summary>
        /// These are the fade countdown, the still countdown and the fade length that alpha is
        /// measured against; Update reads them only while isShow is true.
        /// </summary>
        private static float currentShowTime;
        private static float stillTime;
        private static float showTime;
        private static string textTipMessage;

        /// <summary>
        /// Every Start builds the overlays for ScenarioScene; other scenes call
        /// instantiateForNewScene with their own scene value to rebuild them.
        /// </summary>
        void Start()
        {
            isShow = false;
            instantiateForNewScene(TScenes.ScenarioScene);
        }

        /// <summary>
        /// Метод создания объектов
        /// </summary>
        public static void instantiateForNewScene(TScenes scene)
        {
            string cameraName, canvasName;
            // Maps each supported scene to the names of its camera and canvas objects; any other
            // value throws before anything old is destroyed.
            switch (scene)
            {
                case TScenes.QuestScene:
                    cameraName = "Quest Camera";
                    canvasName = "CanvasMiniQuest";
                    break;

                case TScenes.ScenarioScene:
                    cameraName = "Main Camera";
                    canvasName = "CanvasMain";
                    break;

                case TScenes.ShopScene:
                    cameraName = "ShopCamera";
                    canvasName = "Shop";
                    break;

                case TScenes.RatingScene:
                    cameraName = "ScoreCamera";
                    canvasName = "CanvasRating";
                    break;
                case TScenes.StartQuestScene:
                    cameraName = "StartQuestCamera";
                    canvasName = "StartQuestCanvas";
                    break;
                default:
                    throw new Exception("Undefined scene name: " + scene);
            }

            instantiateForNewScene(cameraName, canvasName);
        }

        /// <summary>
        /// Order matters: the old overlays go first, and the camera must be set before the toast
        /// canvas takes it as worldCamera. The final hide leaves the dialog inactive with its body
        /// scrolled to the top.
        /// </summary>
        private static void instantiateForNewScene(string cameraName, string mainCanvasName)
        {
            disposeAll();
            instantiateCamera(cameraName);
            instantiateMessageComponents(mainCanvasName);
            instantiateMessageBoxComponents(mainCanvasName);
            hide();
        }

        /// <summary>
        /// Метод удаляет объекты
        /// </summary>
        private static void disposeAll()
        {
            isShow = false;
            // The old toast is deactivated at once because Destroy takes effect only at the end of
            // the frame. GameObject.Find, used next for MessagePanel and MessageText, returns only
            // active objects, so this keeps the old copies from being found instead of the new
            // ones.
            if (instanceMessage != null)
            {
                instanceMessage.SetActive(false);
            }

            Destroy(instanceMessage);
            Destroy(instanceMessageBox);
        }

        /// <summary>
        /// Метод инициализиррует камеру
        /// </summary>
        private static void instantiateCamera(string name)
        {
            // GameObject.Find finds only active objects, so the scene's camera must be active when
            // this runs.
            renderCamera = GameObject.Find(name).GetComponent<Camera>();
            if (renderCamera == null)
            {
                throw new Exception("Not found camera with name: " + name);
            }
        }

        /// <summary>
        /// Метод создания компонентов для всплывающих подказок
        /// </summary>
        private static void instantiateMessageComponents(string canvasName)
        {
            // Установка всплывающих подсказок
            instanceMessage =
                (GameObject)Instantiate(UnityEngine.Resources.Load("Prefabs/CanvasMessage"), Vector3.zero,
                    Quaternion.identity);
            // Parenting under the scene canvas, then setting anchors from 0 to 1 with zero
            // offsets, stretches the overlay over the whole canvas at unit scale.
            instanceMessage.transform.SetParent(GameObject.Find(canvasName).transform);
            RectTransform rectTransform = instanceMessage.GetComponent<RectTransform>();
            rectTransform.anchoredPosition3D = Vector3.zero;
            rectTransform.offsetMin = rectTransform.anchorMin = Vector2.zero;
            rectTransform.offsetMax = rectTransform.anchorMax = Vector2.one;
            rectTransform.localScale = Vector3.one;
            instanceMessage.GetComponent<Canvas>().worldCamera = renderCamera;
            // These lookups run while the new toast is still active, which GameObject.Find needs;
            // the toast is deactivated only after them.
            messageImage = GameObject.Find("MessagePanel").GetComponent<Image>();
            GameObject messageTextObj = GameObject.Find("MessageText");
            messageText = messageTextObj.GetComponent<Text>();
            // The best-fit font size is capped at 35% of the text box height, rounded down; a
            // 100-unit-high box allows at most 35.
            float messageTextHeight = messageTextObj.GetComponent<RectTransform>().rect.height;
            messageText.GetComponent<Text>().resizeTextMaxSize = Mathf.FloorToInt(messageTextHeight * 0.35f);
            instanceMessage.SetActive(false);
        }

        private static void instantiateMessageBoxComponents(string canvasName)
        {
            // Установка MessageBox
            instanceMessageBox =
                (GameObject)Instantiate(UnityEngine.Resources.Load("Prefabs/CanvasDialogBox"), Vector3.zero,
                    Quaternion.identity);
            // Same full-canvas stretch as for the toast canvas.
            instanceMessageBox.transform.SetParent(GameObject.Find(canvasName).transform);
            RectTransform rectTransform = instanceMessageBox.GetComponent<RectTransform>();
            rectTransform.anchoredPosition3D = Vector3.zero;
            rectTransform.offsetMin = rectTransform.anchorMin = Vector2.zero;
            rectTransform.offsetMax = rectTransform.anchorMax = Vector2.one;
            rectTransform.localScale = Vector3.one;

            // Child paths are fixed by the dialog prefab; transform.Find searches only under this
            // instance, so older copies still awaiting destruction are not picked up.
            title = instanceMessageBox.transform.Find("Panel/Panel/PanelTitle/Text").gameObject
                .GetComponent<Text>();
            text = instanceMessageBox.transform.Find("Panel/Panel/PanelText/Text").gameObject
                .GetComponent<TextMeshProUGUI>();
            textScroll = instanceMessageBox.transform.Find("Panel/Panel/PanelText").gameObject
                .GetComponent<ScrollRect>();
            // buttonYes and buttonNo hold the Text children of the two buttons; setYesButton and
            // setNoButton read the caption and the Button component from these objects.
            buttonYes = instanceMessageBox.transform.Find("Panel/Panel/PanelButtons/ButtonYes/Text")
                .gameObject;
            buttonNo = instanceMessageBox.transform.Find("Panel/Panel/PanelButtons/ButtonNo/Text")
                .gameObject;
            buttonYesImage = instanceMessageBox.transform
                .Find("Panel/Panel/PanelButtons/ButtonYes/Image").gameObject;
        }

        void Update()
        {
            // A toast's life has two phases: first stillTime counts down with the toast fully
            // visible, then currentShowTime counts down while alpha fades.
            if (isShow)
            {
                if (stillTime > 0)
                {
                    stillTime -= Time.deltaTime;
                }
                else
                {
                    currentShowTime = currentShowTime - Time.deltaTime;
                    // When the fade ends the toast is hidden and MessageLayer is removed from the
                    // mask; ~(1 << layer) clears only that bit and leaves the other layers as they
                    // were.
                    if (currentShowTime < 0)
                    {
                        currentShowTime = 0;
                        isShow = false;
                        instanceMessage.SetActive(false);
                        renderCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("MessageLayer"));
                    }

                    // Alpha goes linearly from 0.8 to 0 over showTime, and the image and the text
                    // both take this value. With the 1.5 s duration, 0.75 s into the fade it is
                    // 0.75 / 1.5 * 0.8 = 0.4.
                    float alpha = currentShowTime / showTime * 0.8f;
                    messageImage.color = changeAlpfa(messageImage.color, alpha);
                    messageText.color = changeAlpfa(messageText.color, alpha);
                }
            }
        }

        /// <summary>
        /// Скрывает MessageBox
        /// </summary>
        public static void hideMessageBox()
        {
            // Acts on the toast, not the dialog, with the same steps as hideToastMessage. Any
            // exception, such as one raised before the overlays exist, is logged here instead of
            // thrown.
            try
            {
                isShow = false;
                currentShowTime = 0;
                instanceMessage.SetActive(false);
                renderCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("MessageLayer"));
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during hiding message box.", e);
            }
        }

        /// <summary>
        /// Метод вызывает MessageBox длля вывода ошибки или информации. Устанавливается одна кнопка, которая закрывает MessageBox.
        /// </summary>
        public static void showMessageBox(string titleText, string bodyText)
        {
            // A null action leaves only the hide listener on the Ok button.
            showMessageBox(titleText, bodyText, null);
        }
        public static void showMessageBox(string titleText, string bodyText, UnityEngine.Events.UnityAction yesPressed, TMPro.TextAlignmentOptions alignment = TextAlignmentOptions.Center)
        {
            try
            {
                title.text = titleText;
                text.text = bodyText;
                text.alignment = alignment;
                // setYesButton already adds hide as a listener before this action, so a dialog
                // that yesPressed opens stays shown.
                setYesButton("Ok", () =>
                {
                    yesPressed?.Invoke();
                }, DialogBoxImageEnum.EMPTY);
                // Only one button is shown, so the No button is deactivated.
                setNoButtonActive(false);
                show();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers get no signal that the box did
                // not appear.
                SimpleLogger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Метод вызывает MessageBox длля вывода информацияи. Устанавливаются кнопки "Да" и "Отмена". 
        /// </summary>
        public static void showDialog(string titleText, string bodyText, UnityEngine.Events.UnityAction yesPressed, DialogBoxImageEnum image = DialogBoxImageEnum.EMPTY, TMPro.TextAlignmentOptions alignment = TextAlignmentOptions.Center)
        {
            // The short form passes no No action, so Отмена only closes the box.
            showDialog(titleText, bodyText, "Да", "Отмена", yesPressed, null, image, alignment);
        }

        /// <summary>
        /// Метод вызывает MessageBox длля вывода информацияи.
        /// </summary>
        public static void showDialog(string titleText, string bodyText, string yesText, string noText, UnityEngine.Events.UnityAction yesPressed, UnityEngine.Events.UnityAction noPressed = null, DialogBoxImageEnum image = DialogBoxImageEnum.EMPTY, TMPro.TextAlignmentOptions alignment = TextAlignmentOptions.Center)
        {
            try
            {
                title.text = titleText;
                text.text = bodyText;
                text.alignment = alignment;
                // Both buttons are rebuilt on every call, which clears the listeners left by the
                // previous dialog.
                setYesButton(yesText, yesPressed, image);
                setNoButton(noText, noPressed);
                show();
            }
            catch (Exception ex)
            {
                SimpleLogger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Keeps red, green and blue and replaces only alpha.
        /// </summary>
        public static Color changeAlpfa(Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// Метод вызывает всплывающее окно подсказки.
        /// </summary>
        public static void showToastMessage(string message)
        {
            try
            {
                // Calling again while a toast is showing restarts both countdowns with the new
                // text.
                instanceMessage.SetActive(true);
                textTipMessage = message;
                // Adding the MessageLayer bit lets renderCamera draw the toast; the end of the
                // fade or a hide call removes it.
                renderCamera.cullingMask |= 1 << LayerMask.NameToLayer("MessageLayer");
                messageText.text = textTipMessage;
                // The panel starts at alpha 0.8 and the text at 1, until the fade phase in Update
                // sets both from its formula.
                messageImage.color = changeAlpfa(messageImage.color, 0.8f);
                messageText.color = changeAlpfa(messageText.color, 1);
                showTime = duration;
                currentShowTime = duration;
                // Still time grows with length: a 25-character message stays still for 0.5 + 25 *
                // 0.04 = 1.5 s before its 1.5 s fade. The length is read here, before
                // textTipMessage is cleared on the next line.
                stillTime = stillMinimalDuration + textTipMessage.Length * 0.04f;
                textTipMessage = string.Empty;
                isShow = true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Метод скрывает  всплывающее окно подсказки.
        /// </summary>
        public static void hideToastMessage()
        {
            // Unlike hideMessageBox, this has no try/catch, so it throws if called before the
            // overlays are built.
            currentShowTime = 0;
            isShow = false;
            instanceMessage.SetActive(false);
            renderCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("MessageLayer"));
        }

        /// <summary>
        /// Установка значений для кнопки Да.
        /// </summary>
        private static void setYesButton(string text, UnityEngine.Events.UnityAction onClick, DialogBoxImageEnum image = DialogBoxImageEnum.EMPTY)
        {
            buttonYes.GetComponent<Text>().text = text;
            // RemoveAllListeners clears the listeners added from code, so actions from an earlier
            // dialog do not fire again.
            buttonYes.GetComponent<Button>().onClick.RemoveAllListeners();
            // hide is added first, so the box closes before onClick runs.
            buttonYes.GetComponent<Button>().onClick.AddListener(hide);
            buttonYes.GetComponent<Button>().onClick.AddListener(onClick);
            // EMPTY hides the icon object entirely; any other value shows it with either a sprite
            // or a gold prefab.
            if (image != DialogBoxImageEnum.EMPTY)
            {
                buttonYesImage.SetActive(true);
                // A gold prefab left by an earlier dialog is removed, so icons do not stack.
                ObjectCreateUtil.deleteChildren(buttonYesImage);
                string imagePath = null;
                switch (image)
                {
                    case DialogBoxImageEnum.INK:
                        // With the gold upgrade a prefab is placed on the image object instead of
                        // a sprite, and imagePath stays null so the plain Image is hidden below.
                        if (SaveLoad.PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_INK))
                        {
                            ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldInk", buttonYesImage, true);
                        }
                        else
                        {
                            imagePath = "Images/Interface/MainScreen/StatsPanel/Inc";
                        }
                        break;
                    case DialogBoxImageEnum.MONEY:
                        imagePath = "Images/Interface/Shop/Money";
                        break;
                    case DialogBoxImageEnum.TIME:
                        imagePath = "Images/Interface/Shop/clock_progress";
                        break;
                    case DialogBoxImageEnum.BOOKMARK:
                        if (SaveLoad.PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_BOOKMARK))
                        {
                            ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldBookmark", buttonYesImage, true);
                        }
                        else
                        {
                            imagePath = "Images/Interface/MainScreen/StatsPanel/bookmark";
                        }
                        break;
                    case DialogBoxImageEnum.EYE:
                        if (SaveLoad.PrefsControl.getPlayerPrefBool(PrefsEnum.GOLD_EYE))
                        {
                            ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldEye", buttonYesImage, true);
                        }
                        else
                        {
                            imagePath = "Images/Interface/MainScreen/StatsPanel/eye";
                        }
                        break;
                }
                // imagePath stays null in the gold prefab cases and for any value without a case
                // in the switch.
                if (imagePath != null)
                {
                    buttonYesImage.GetComponent<Image>().enabled = true;
                    buttonYesImage.GetComponent<Image>().sprite =
                        UnityEngine.Resources.Load<Sprite>(imagePath);
                }
                else
                {
                    // The Image component is disabled, not destroyed, so a later dialog can set a
                    // sprite on buttonYesImage and show it again.
                    buttonYesImage.GetComponent<Image>().enabled = false;
                }
            }
            else
            {
                buttonYesImage.SetActive(false);
            }
        }

        /// <summary>
        /// Установка значений для кнопки Нет.
        /// </summary>
        private static void setNoButton(string text, UnityEngine.Events.UnityAction onClick)
        {
            // The No button may have been hidden by showMessageBox, so it is reactivated for every
            // two-button dialog.
            setNoButtonActive(true);
            buttonNo.GetComponent<Text>().text = text;
            buttonNo.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonNo.GetComponent<Button>().onClick.AddListener(hide);
            // With no action given, the No button only closes the box.
            if (onClick != null)
            {
                buttonNo.GetComponent<Button>().onClick.AddListener(onClick);
            }
        }

        /// <summary>
        /// Убрать или добавить кнопку Нет.
        /// </summary>
        private static void setNoButtonActive(bool active)
        {
            buttonNo.SetActive(active);
        }

        private static void setTitle(string text)
        {
            title.text = text;
        }

        private static void setText(string text)
        {
        }

        private static void show()
        {
            instanceMessageBox.SetActive(true);
        }

        private static void hide()
        {
            // The body is scrolled back to the top so the next dialog opens at its first line.
            textScroll.verticalNormalizedPosition = 1;
            instanceMessageBox.SetActive(false);
        }
    }
}
