/*
 * Shop entry bought with real money through EMPurchaser. It passes no buy action or predicate to
 * the base, so the item always qualifies and changingValue is 0. Clicking the row or its buy
 * button starts a consumable purchase for this item. The completion callback credits essence,
 * doubled once if the first-purchase bonus is on, reports analytics and refreshes the money text.
 * The price label shows the cost followed by the currency string.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Enums;
using System;
using System.Collections.Generic;
using Resources.Scripts.GameObjects.Enums;
using Resources.Scripts.Server.Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Parameters = Resources.Scripts.GameObjects.Enums.Parameters;

namespace Assets.Resources.Scripts.GameObjects.Shop.Items {
    public class PurchaseItem : BaseItem {
        private static readonly Color TEXT_PRICE_COLOR = new Color(0.28f, 0.25f, 0.28f, 1f);

        /// <summary>
        /// Passed to the purchaser as the product to buy, and also used as the name of the item
        /// sprite.
        /// </summary>
        private readonly PurchaseItems value;
        private readonly CompleteProject.EMPurchaser purchaser;
        private readonly string currency;

        public PurchaseItem(CompleteProject.EMPurchaser purchaser, string mainText, string secondaryText, float cost, PurchaseItems value, Sprite butSprite, string currency)
                    : base(mainText, secondaryText, cost, null, null, 0, butSprite) {

            this.value = value;
            this.currency = currency;
            this.purchaser = purchaser;
        }

        public string getItemName() {
            return value.ToString();
        }

        protected override bool getBonusImageFlag() {
            // The badge reflects the shop flag at the moment the row is built.
            return ShopControl.firstPurchaseBonusEnabled;
        }

        protected override void setItemImage() {
            Image itemSprite = instance.transform.Find("Image").gameObject.GetComponent<Image>();
            itemSprite.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/Shop/ItemsImages/" + value);
        }

        private void callBackOnCompletPurchase(int amount) {
            // With the bonus on, a purchase of 100 awards 200 and ends the bonus, so the next
            // purchase of 100 awards 100. In both cases the analytics number is the undoubled
            // amount, with "x2" added only in the bonus case.
            if (ShopControl.firstPurchaseBonusEnabled) {
                // The bonus is marked finished before the doubled award is granted.
                ShopControl.firstPurchaseFinished();
                AwardControl.awardPlayer("Поздравляем с покупкой! Вы получили удвоенную эссенцию!", amount * 2);

                var par = new Dictionary<string, string> {
                    { Parameters.number, $"{amount}" },
                    { Parameters.message, "x2"},
                };
                AnalyticsClient.sendEvent(EventEnum.essence_bought, par);
            } else {
                AwardControl.awardPlayer("Приятной игры! Ваша поддержка очень важна для нас.", amount);
                var par = new Dictionary<string, string> {
                    { Parameters.number, $"{amount}" },
                };
                AnalyticsClient.sendEvent(EventEnum.essence_bought, par);
            }

            ShopControl.updateMoneyText();
        }

        protected override void setCostButton(float cost, Sprite butSprite) {
            Button buyButton = instance.transform.Find("BuyButton").gameObject.GetComponent<Button>();
            buyButton.onClick.AddListener(() =>{
                // Both buttons start the same purchase. The purchaser passes the amount to the
                // callback on completion.
                purchaser.purchaseConsumable(value, callBackOnCompletPurchase);
            });
            Button buttonMain = instance.GetComponent<Button>();
            buttonMain.onClick.AddListener(() => {
                purchaser.purchaseConsumable(value, callBackOnCompletPurchase);
            });

            Image buySprite = instance.transform.Find("BuyButton").gameObject.GetComponent<Image>();
            buySprite.sprite = butSprite;

            Text buyText = instance.transform.Find("BuyButton/Text").gameObject.GetComponent<Text>();
            // The cost is formatted as a float followed by the currency. For example, a cost of
            // 0.99 with currency "USD" shows "0.99 USD".
            buyText.text = $"{cost} {currency}";
            buyText.color = TEXT_PRICE_COLOR;

        }
    }
}
