/*
 * Connects EasyMobile in-app purchasing to the game's essence currency. Start subscribes the
 * completion and failure handlers, and OnEnable grants essence for a money product the store
 * reports as owned. purchaseConsumable stores a completion callback and a user-initiated flag in
 * static fields, then starts the purchase using the enum name as the product ID. On completion the
 * product name is mapped to an amount, and giveMoney passes it to the stored callback or, when
 * none is stored, to the award stack.
 */
using System.Collections.Generic;
using UnityEngine;
using EasyMobile;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.Controls;
using UnityEngine.Events;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.GameObjects.Enums;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace CompleteProject
{
    public class EMPurchaser : MonoBehaviour
    {
        /// <summary>
        /// Essence granted for money1. The next constant is what checkOwnership grants for money2,
        /// and the completion handler grants the same 300 as a literal.
        /// </summary>
        public  static int MIN_BUY_ESSENCE_AMOUNT = 100;
        public static int MIN_BUY_ESSENCE_FOR_EYES = 300;
        /// <summary>
        /// Static, so these are shared by every EMPurchaser and outlive a single purchase call. The
        /// callback changes only when the next purchaseConsumable replaces it.
        /// </summary>
        private static UnityAction<int> callBackOnComplete;
        private static bool purchaseInitiatedByUser;

        // Start is called before the first frame update
        void Start()
        {
            SimpleLogger.Log(LogType.DEBUG, "EMPurchaser Start called");

            //Subscribe to the Purchase Events
            InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
            InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;
        }

        void OnEnable()
        {
            SimpleLogger.Log(LogType.DEBUG, "EMPurchaser OnEnable called");
            checkOwnership();
        }

        /// <summary>
        /// The else-if chain grants for at most one product: the first owned one in the order
        /// money1 to money6.
        /// </summary>
        private void checkOwnership()
        {
            if (InAppPurchasing.IsProductOwned(PurchaseItems.money1.ToString()))
                giveMoney(MIN_BUY_ESSENCE_AMOUNT);
            else if (InAppPurchasing.IsProductOwned(PurchaseItems.money2.ToString()))
                giveMoney(MIN_BUY_ESSENCE_FOR_EYES);
            else if (InAppPurchasing.IsProductOwned(PurchaseItems.money3.ToString()))
                giveMoney(550);
            else if (InAppPurchasing.IsProductOwned(PurchaseItems.money4.ToString()))
                giveMoney(1200);
            else if (InAppPurchasing.IsProductOwned(PurchaseItems.money5.ToString()))
                giveMoney(2500);
            else if (InAppPurchasing.IsProductOwned(PurchaseItems.money6.ToString()))
                giveMoney(5000);
        }

        /// <summary>
        /// Stores the callback before starting the purchase so the completion handler can reach it.
        /// An item outside money1 to money6 is only logged, and no purchase starts.
        /// </summary>
        public void purchaseConsumable(PurchaseItems item, UnityAction<int> callBackOnComplete)
        {
            EMPurchaser.callBackOnComplete = callBackOnComplete;
            purchaseInitiatedByUser = true;
            switch (item)
            {
                case PurchaseItems.money1:
                    InAppPurchasing.Purchase(PurchaseItems.money1.ToString());
                    break;
                case PurchaseItems.money2:
                    InAppPurchasing.Purchase(PurchaseItems.money2.ToString());
                    break;
                case PurchaseItems.money3:
                    InAppPurchasing.Purchase(PurchaseItems.money3.ToString());
                    break;
                case PurchaseItems.money4:
                    InAppPurchasing.Purchase(PurchaseItems.money4.ToString());
                    break;
                case PurchaseItems.money5:
                    InAppPurchasing.Purchase(PurchaseItems.money5.ToString());
                    break;
                case PurchaseItems.money6:
                    InAppPurchasing.Purchase(PurchaseItems.money6.ToString());
                    break;
                default:
                    SimpleLogger.Error("Attempt tp buy undefined item: " + item);
                    break;
            }
        }

        /// <summary>
        /// Product names are matched as strings. The money cases match the PurchaseItems names, the
        /// two code_award products grant 25 and 50, and unknown names grant nothing.
        /// </summary>
        void PurchaseCompletedHandler(IAPProduct product)
        {
            SimpleLogger.Log(LogType.DEBUG, "PurchaseCompletedHandler called for product " + product.Name);
            switch (product.Name)
            {
                case "code_award_1":
                    giveMoney(25);
                    SimpleLogger.Log(LogType.DEBUG, "code_award_1 was purchased");
                    break;
                case "code_award_2":
                    giveMoney(50);
                    SimpleLogger.Log(LogType.DEBUG, "code_award_2 was purchased");
                    break;
                case "money1":
                    giveMoney(MIN_BUY_ESSENCE_AMOUNT);
                    SimpleLogger.Log(LogType.DEBUG, PurchaseItems.money1 + " was purchased");
                    break;
                case "money2":
                    giveMoney(300);
                    SimpleLogger.Log(LogType.DEBUG, PurchaseItems.money2 + " was purchased");
                    break;
                case "money3":
                    giveMoney(550);
                    SimpleLogger.Log(LogType.DEBUG, PurchaseItems.money3 + " was purchased");
                    break;
                case "money4":
                    giveMoney(1200);
                    SimpleLogger.Log(LogType.DEBUG, PurchaseItems.money4 + " was purchased");
                    break;
                case "money5":
                    giveMoney(2500);
                    SimpleLogger.Log(LogType.DEBUG, PurchaseItems.money5 + " was purchased");
                    break;
                case "money6":
                    giveMoney(5000);
                    SimpleLogger.Log(LogType.DEBUG, PurchaseItems.money6 + " was purchased");
                    break;
            }
            return;
        }

        /// <summary>
        /// Marks the player as a purchaser, then passes the amount to the stored callback. Without
        /// a callback, the amount is stacked and handed out at once unless the interface is
        /// loading.
        /// </summary>
        private void giveMoney(int num)
        {
            SimpleLogger.Log(LogType.TRACE_DEBUG, "GiveMoney called for amount " + num);
            PrefsControl.savePlayerPref(PrefsEnum.PURCHASING_PLAYER, true);
            if (callBackOnComplete != null)
            {
                callBackOnComplete.Invoke(num);
                SimpleLogger.Log(LogType.TRACE_DEBUG, "Call back not null, calling");
            }
            else
            {
                SimpleLogger.Log(LogType.TRACE_DEBUG, "Call back is null, stacking award");
                AwardControl.stackPlayerAward(num);
                if (!InterfaceControl.loading)
                {
                    AwardControl.giveStackedAward();
                }
            }
            // A grant that did not come through purchaseConsumable, such as a code_award product
            // or an owned product found by OnEnable before any purchase, is reported to analytics
            // as a promo-code activation with its amount.
            if (!purchaseInitiatedByUser)
            {
                purchaseInitiatedByUser = false;
                AnalyticsClient.sendEvent(global::EventEnum.promo_code_activated, new Dictionary<string, string> { { "money", "" + num } });
            }
        }

        /// <summary>
        /// Clears the user-initiated flag and reports the name of the failing product to analytics.
        /// </summary>
        void PurchaseFailedHandler(IAPProduct product)
        {
            purchaseInitiatedByUser = false;
            SimpleLogger.Log(LogType.DEBUG, "Purchase failed for product " + product.Name);
            AnalyticsClient.sendEvent(global::EventEnum.purchase_error, new Dictionary<string, string> { { "failed", "The purchase of product " + product.Name + " has failed" } });
        }
    }
}
