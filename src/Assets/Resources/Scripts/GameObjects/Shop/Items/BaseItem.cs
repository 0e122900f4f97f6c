/*
 * Shared base for shop entries. It holds display text, cost, a button sprite and the value passed
 * to an optional buy callback, and builds a row from the ShopItem prefab inside a ShopPanel.
 * instantiate fills the texts, then leaves the cost button, the picture and the bonus badge to the
 * subclass hooks. checkItemExistsCondition lets the panel filter items by calling an optional
 * predicate with changingValue.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

using System;
        
namespace Assets.Resources.Scripts.GameObjects.Shop.Items {
    public abstract class BaseItem {
        protected string mainText, secondaryText;
        protected float cost;
        protected int changingValue;
        protected GameObject instance;
        protected ShopPanel parent;
        protected readonly Sprite butSprite;
        /// <summary>
        /// May be null, as PurchaseItem passes; only invokeBuyAction calls it.
        /// </summary>
        private readonly Action<int> buyAction;
        private readonly Func<int, bool> checking;

        protected BaseItem(string mainText, string secondaryText, float cost, Action<int> buyAction, Func<int, bool> checking, int changingValue, Sprite butSprite) {
            this.mainText = mainText;
            this.secondaryText = secondaryText;
            this.cost = cost;
            this.changingValue = changingValue;
            this.buyAction = buyAction;
            this.checking = checking;
            this.butSprite = butSprite;
        }

        protected void invokeBuyAction() {
            buyAction(changingValue);
        }

        public bool checkItemExistsCondition() {
            // With no predicate the item always qualifies; otherwise the predicate decides, given
            // changingValue.
            return checking == null || checking(changingValue);
        }

        public void instantiate(ShopPanel parent, float height) {
            instance = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/ShopItem"), Vector3.zero, Quaternion.identity);
            // The panel is kept so subclasses can reach it after a purchase, for example to
            // recheck item conditions.
            this.parent = parent;
            instance.transform.SetParent(parent.getPanelObject().transform);
            LayoutElement visualElement = instance.GetComponent<LayoutElement>();
            visualElement.preferredHeight = height;

            RectTransform itemRect = instance.GetComponent<RectTransform>();
            // SetParent keeps the world transform by default, so the local position and scale are
            // reset for the layout.
            itemRect.anchoredPosition3D = Vector3.zero;
            itemRect.localScale = Vector3.one;

            setText(mainText, secondaryText);
            setCostButton(cost, butSprite);
            setItemImage();

            // The hooks run after the texts are set, and the badge check runs last.
            showOrHidBonusImage(getBonusImageFlag());
        }

        private void showOrHidBonusImage(bool show) {
            try {
                // A prefab without a DoubleBonusImage child is logged instead of thrown, so the
                // row still builds.
                instance.transform.Find("DoubleBonusImage").gameObject.SetActive(show);
            }catch (Exception exc) {
                SimpleLogger.Error("Problem during hiding double bonus image", exc);
            }
        }

        public void dispose() {
            // Only valid after instantiate has created the row.
            UnityEngine.Object.Destroy(instance);
        }

        private void setText(string mainText, string descrText) {
            Text mainTextElement = instance.transform.Find("MainText").gameObject.GetComponent<Text>();
            mainTextElement.text = mainText;

            Text descrTextElement = instance.transform.Find("SecondaryText").gameObject.GetComponent<Text>();
            descrTextElement.text = descrText;
        }

        protected abstract bool getBonusImageFlag();
        protected abstract void setItemImage();
        protected abstract void setCostButton(float cost, Sprite butSprite);

    }
}
