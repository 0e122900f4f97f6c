/*
 * Switches between the shop's three tab pages, each a GameObject with Tab, Text and Panel
 * children. Start loads the selected and default sprites and wires every tab button to
 * pageClicked. pageClicked resets the two other pages and then highlights the clicked one, so only
 * its panel stays active. ShopControl.openPage drives the same path by invoking a tab's onClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Assets.Resources.Scripts.Utils;
using UnityEngine.EventSystems;
using Assets.Resources.Scripts.SaveLoad;

namespace CompleteProject
{
    public class PageControl : MonoBehaviour
    {
        new public GameObject adPage;
        public GameObject inkPage;
        public GameObject moneyPage;
        /// <summary>
        /// Resources paths loaded in Start; if a sprite is missing, Resources.Load returns null and
        /// that sprite field stays null.
        /// </summary>
        public const string PATH_DEFAULT_IMAGE = "Images/Interface/Shop/page_default";
        public const string PATH_SELECTED_IMAGE = "Images/Interface/Shop/page_selected";
        private Sprite selected;
        private Sprite normal;

        void Start()
        {
            selected = UnityEngine.Resources.Load<Sprite>(PATH_SELECTED_IMAGE);
            normal = UnityEngine.Resources.Load<Sprite>(PATH_DEFAULT_IMAGE);
            adPage.transform.Find("Tab").gameObject.GetComponent<Button>().onClick.AddListener(delegate { pageClicked(adPage); });
            inkPage.transform.Find("Tab").gameObject.GetComponent<Button>().onClick.AddListener(delegate { pageClicked(inkPage); });
            moneyPage.transform.Find("Tab").gameObject.GetComponent<Button>().onClick.AddListener(delegate { pageClicked(moneyPage); });
        }

        /// <summary>
        /// The two pages that were not clicked are reset first and the clicked page is selected
        /// last; clicking the tab that is already open simply applies its selected state again.
        /// </summary>
        public void pageClicked(GameObject page)
        {
            if (page != adPage) setDefaultPage(adPage);
            if (page != moneyPage) setDefaultPage(moneyPage);
            if (page != inkPage) setDefaultPage(inkPage);
            setSelectedPage(page);
        }

        /// <summary>
        /// Restores the normal look: unit tab scale, normal font, default sprite and a hidden
        /// panel.
        /// </summary>
        private void setDefaultPage(GameObject page)
        {
            RectTransform tab = page.transform.Find("Tab").gameObject.GetComponent<RectTransform>();
            tab.localScale = new Vector3(1f, 1f, 1f);
            Text text = page.transform.Find("Text").gameObject.GetComponent<Text>();
            text.fontStyle = FontStyle.Normal;
            Image image = page.transform.Find("Tab").gameObject.GetComponent<Image>();
            image.sprite = normal;

            page.transform.Find("Panel").gameObject.SetActive(false);
        }

        /// <summary>
        /// Stretches the tab to 1.6 times its height, makes the label bold, swaps in the selected
        /// sprite and shows the panel.
        /// </summary>
        private void setSelectedPage(GameObject page)
        {
            RectTransform tab = page.transform.Find("Tab").gameObject.GetComponent<RectTransform>();
            tab.localScale = new Vector3(1f, 1.6f, 1f);
            Text text = page.transform.Find("Text").gameObject.GetComponent<Text>();
            text.fontStyle = FontStyle.Bold;
            Image image = page.transform.Find("Tab").gameObject.GetComponent<Image>();
            image.sprite = selected;

            page.transform.Find("Panel").gameObject.SetActive(true);
        }
    }
}
