/*
 * Shop entry bought with in-game currency. Clicking the row or its buy button opens a confirmation
 * dialog showing the description. Confirming runs buttonBuyClicked, which checks the player's
 * money, runs the buy action, deducts the cost, refreshes the money text and the panel's item
 * conditions, and sends an analytics event. setItemImage puts a prefab in the image slot for the
 * three gold items and a named sprite for all others.
 */
using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server.Analytics;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.Shop.Items {

    public class GameItem : BaseItem {
        private const string DIALOG_BUY_TITLE = "Приобретение товара";
        private static readonly Color TEXT_PRICE_COLOR = new Color(0.31f, 0.1f, 0.01f, 1f);

        /// <summary>
        /// The item kind. It selects the picture, the dialog image and the closing toast.
        /// </summary>
        private readonly GameItems value;
        private readonly string description;

        public GameItem(string mainText, string secondaryText, string description, int cost, GameItems value, Func<int, bool> checking, Action<int> buyAction, int changingValue, Sprite butSprite) 
            : base(mainText, secondaryText, cost, buyAction, checking, changingValue, butSprite) {
            this.value = value;
            this.description = description;
        }

        public GameItems getItemName() {
            return value;
        }

        protected override bool getBonusImageFlag() {
            return false;
        }

        protected override void setItemImage() {
            GameObject itemSpritePlace = instance.transform.Find("Image").gameObject;

            switch (value) {
                // For each gold item, a prefab is placed inside the slot and the slot's own Image
                // is removed, so only the prefab is drawn.
                case GameItems.GoldInk:
                    ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldInk", itemSpritePlace, true);
                    UnityEngine.Object.Destroy(itemSpritePlace.GetComponent<Image>());
                    break;
                case GameItems.GoldEye:
                    ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldEye", itemSpritePlace, true);
                    UnityEngine.Object.Destroy(itemSpritePlace.GetComponent<Image>());
                    break;
                case GameItems.GoldBookmark:
                    ObjectCreateUtil.simplePrefabInstantiate("Prefabs/GoldItems/GoldBookmark", itemSpritePlace, true);
                    UnityEngine.Object.Destroy(itemSpritePlace.GetComponent<Image>());
                    break;
                default:
                    Image itemSprite = itemSpritePlace.GetComponent<Image>();
                    // Other items load a sprite named after the enum value.
                    itemSprite.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/Shop/ItemsImages/" + value);
                    break;
            }
        }

        private DialogBoxImageEnum getImageType() {
            // AdWatch uses the ad picture; every other item uses the collectible picture.
            return value == GameItems.AdWatch ? DialogBoxImageEnum.AD : DialogBoxImageEnum.COLLECTIBLE;
        }

        protected override void setCostButton(float cost, Sprite butSprite) {

            Button buyButton = instance.transform.Find("BuyButton").gameObject.GetComponent<Button>();
            // The buy button and the whole row open the same confirmation dialog.
            buyButton.onClick.AddListener(() =>
            {
                MessageControl.showDialog(
                    DIALOG_BUY_TITLE,
                    description,
                    buttonBuyClicked,
                    getImageType(),
                    TMPro.TextAlignmentOptions.Left
                );
            });

            Button buttonMain = instance.GetComponent<Button>();
            buttonMain.onClick.AddListener(() =>
            {
                MessageControl.showDialog(
                    DIALOG_BUY_TITLE,
                    description,
                    buttonBuyClicked,
                    getImageType(),
                    TMPro.TextAlignmentOptions.Left
                );
            });

            Image buySprite = instance.transform.Find("BuyButton").gameObject.GetComponent<Image>();
            buySprite.sprite = butSprite;

            Text buyText = instance.transform.Find("BuyButton/Text").gameObject.GetComponent<Text>();
            // A cost of 0 shows "FREE"; any other cost shows its number as text.
            buyText.text = cost == 0 ? "FREE" : Convert.ToString(cost);
            buyText.color = TEXT_PRICE_COLOR;
        }

        private void buttonBuyClicked() {
            // If the player is short of money, a toast appears and a click is simulated on the
            // money control's tab. It then returns without buying.
            if (cost > GameControl.getValue(ValueTypeEnum.MONEY)) {
                MessageControl.showToastMessage("Недостаточно эссенции для покупки");
                GameObject.Find("MoneyControl").transform.Find("Tab").GetComponent<Button>().onClick.Invoke();
                return;
            }

            // The buy action runs before any deduction. A free item returns right after it, with
            // no deduction, toast, recheck or analytics event.
            invokeBuyAction();

            if (cost == 0) return;
            
            // The cost is a float and is floored before deduction. A cost of 9.7 deducts 9,
            // although the money check compared against 9.7.
            GameControl.addMoney(-Mathf.FloorToInt(cost), true);

            ShopControl.updateMoneyText();

            if (value == GameItems.MegaBundle) {
                MessageControl.showToastMessage("Поздравляем с покупкой PREMIUM набора! Благодарин за поддержку. Ощутите максимальное удовольствие от игры!");
            } else {
                MessageControl.showToastMessage("Поздравляем с покупкой!");
            }

            // The panel rechecks every item's condition, so an item this purchase affects can be
            // shown or hidden.
            parent.recheckItemConditions();
            var parameters = new Dictionary<string, string> {
                {"item", $"{value}"},
                {"money", $"{cost}"}
            };
            AnalyticsClient.sendEvent(EventEnum.shop_item_bought, parameters);
        }

        private static string getCostText(float cost) {
            if (cost == 0) {
                return string.Empty;
            }
            int value = Mathf.CeilToInt(cost) % 10;
            string result = " <color=#00000085>Стоимость " + cost;
            if (value == 1 && cost != 11) {
                result += " эссенция";
            } else if (value >= 2 && value <= 4) {
                result += " эссенции";
            } else result += " эссенций";

            return result + "</color>";
        }
    }
}
