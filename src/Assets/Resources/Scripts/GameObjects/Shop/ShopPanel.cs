/*
 * Builds the list of shop entries shown on one panel: in-game items bought for game currency, and
 * store purchases described by EasyMobile product metadata. Entries are queued with addGameItem
 * and addPurchaseItem. instantiateAll then places each entry whose existence condition holds,
 * passing this panel and the row height. recheckItemConditions later disposes entries whose
 * condition no longer holds, and clearItems disposes every entry and empties the list. Purchase
 * entries get a trimmed display title from getProductTitle and a currency symbol from getCurrency,
 * and all of them share the purchaser component found in the scene at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.GameObjects.Shop.Items;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Resources.Scripts.GameObjects.Shop
{
    public class ShopPanel
    {
        // Константа указывает на то, что с помощью данного символа надо обрезать название продукта
        // Например для "Вы получили камушки - 6 шт (Квестоманьяк - Текстовые Квесты)" - результат "Вы получили камушки - 6 шт"
        private const string CUT_OF_SYMBOL = "шт";

        private readonly GameObject instance;
        //Нужно для размещения предметов
        private readonly float itemHeight;
        //Содержит список элементов для отображения на игровом экране
        private readonly List<BaseItem> items;

        /// <summary>
        /// Button sprites are loaded once and handed to every entry of the matching kind: the
        /// yellow one for game items, the green one for store purchases.
        /// </summary>
        private Sprite gameItemSprite;
        private Sprite purchaseSprite;

        /// <summary>
        /// The first active EMPurchaser found in the scene at construction, or null if there is
        /// none; it is passed unchanged to every PurchaseItem.
        /// </summary>
        private CompleteProject.EMPurchaser purchaser;
    
        public ShopPanel(GameObject panel, float itemHeight)
        {
            instance = panel;
            this.itemHeight = itemHeight;

            items = new List<BaseItem>();

            // спрайт для игровых предметов
            gameItemSprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/Shop/button_buy_yellow");

            // спрайт для покупок
            purchaseSprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/Shop/button_buy_green");
        
            purchaser = UnityEngine.Object.FindObjectOfType<CompleteProject.EMPurchaser>();
        }

        public void clearItems()
        {
            // Disposes every entry first, then empties the list, so a later instantiateAll starts
            // from an empty set.
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.dispose();
                }
                items.Clear();
            }
        }

        public void instantiateAll()
        {
            foreach (var item in items)
            {
                // Entries whose condition fails stay in the list but are not placed; a later
                // recheck or clear still reaches them.
                if (item.checkItemExistsCondition())
                {
                    item.instantiate(this, itemHeight);
                }
            }
        }

        /// <summary>
        /// Перепроверить все условия для каждого айтема, который находится на экране
        /// </summary>
        public void recheckItemConditions()
        {
            // Entries that fail are disposed but stay in the list, so getItemsCount still counts
            // them.
            foreach (var item in items)
            {
                // если условие не выполнится - то удаляем элемент из панели
                if (!item.checkItemExistsCondition())
                {
                    //удаляем элемент
                    item.dispose();
                }
            }
        }
    
    
        public int getItemsCount()
        {
            // Counts every queued entry, including ones never placed or already disposed.
            return items?.Count ?? 0;
        }

        public void addGameItem(string mainText, string secondaryText, string description, int cost, GameItems itemName, Func<int, bool> checking, Action<int> buyAction, int changingValue)
        {
            // The game-item sprite is attached here, so callers never supply one.
            items.Add(new GameItem(mainText, secondaryText, description, cost, itemName, checking, buyAction, changingValue, gameItemSprite));
        }
    
        public void addPurchaseItem(EasyMobile.IAPProduct product)
        {
            try
            {
                // Store metadata is looked up by the product's name; the localized price is then
                // cast to float for display.
                var productMetadata = EasyMobile.InAppPurchasing.GetProductLocalizedData(product.Name);
                var productCost = (float) productMetadata.localizedPrice;
                var productCurrency = getCurrency(productMetadata.isoCurrencyCode);
                var productName = getProductTitle(productMetadata.localizedTitle);
                var productDescription = productMetadata.localizedDescription;

                // The product name must match a PurchaseItems member, ignoring case; otherwise
                // Enum.Parse throws and the catch below handles it.
                var purchaseType = (PurchaseItems)Enum.Parse(typeof(PurchaseItems), product.Name, true);

                items.Add(new PurchaseItem(purchaser, productName, productDescription, productCost, purchaseType, purchaseSprite, productCurrency));
            }
            catch (Exception e)
            {
                // Any failure leaves the product out of the shop. Failures whose message contains
                // "not defined!" are dropped without logging; all others are logged.
                if (e.Message != null && !e.Message.Contains("not defined!"))
                {
                    SimpleLogger.Error("Error: "+e.Message);
                }
            }
        }
    

        /// <summary>
        /// Maps an ISO currency code to a display symbol; an unlisted code such as "KZT" is
        /// returned unchanged.
        /// </summary>
        private static string getCurrency(string currency)
        {
            try
            {
                switch (currency)
                {
                    case "RUB":
                        return "₽";
                    case "BYN":
                        return "₽";
                    case "USD":
                        return "$";
                    case "EUR":
                        return "€";
                    case "PLN":
                        return "zł";
                    case "UAH":
                        return "₴";
                    default:
                        return currency;
                }
            }
            catch (Exception)
            {
                throw new Exception(currency + " not defined! getCurrency");
            }
        }

        /// <summary>
        /// Keeps only the text before the first occurrence of CUT_OF_SYMBOL. If the marker is
        /// absent, it instead removes the two known store-appended suffixes in parentheses. On
        /// failure, for example a null title, the error is logged and the title is returned as it
        /// came in.
        /// </summary>
        public static string getProductTitle(string title)
        {
            try
            {
                // 1. Обрезать название покупки
                // витрины apple and google добавляют к названию продукта окончание - туда же и нужно вставить.
                // Пример ПРАВИЛЬНОГО названия "Вы получили камушки - 6 шт"
                // Пример названия из витрин "Вы получили камушки - 6 шт (Квестоманьяк - Текстовые Квесты)
                int charLocation = title.IndexOf(CUT_OF_SYMBOL);
                if (charLocation != -1)
                {
                    title = title.Substring(0, charLocation);
                }
                else
                {
                    // Both spellings of the suffix are removed, so titles in either language lose
                    // the store tag.
                    title = title.Replace("(Questomaniac - Текстовые Квесты)", string.Empty);
                    title = title.Replace("(Квестоманьяк - Текстовые Квесты)", string.Empty);
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during cutting title text", e);
            }

            return title;
        }

        public GameObject getPanelObject()
        {
            return instance;
        }
    }
}
