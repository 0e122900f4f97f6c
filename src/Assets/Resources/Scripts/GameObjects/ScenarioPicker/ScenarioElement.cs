/*
 * Builds one clickable tile in the scenario picker from a prefab under the given parent. The tile
 * shows the scenario's background image and hides the lock icon when access is free. Clicking it
 * opens that scenario by name through GameControl and hides the picker panel.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.ScenarioPicker {
    public class ScenarioElement {
        private GameObject instance;

        public ScenarioElement(GameObject parent, Scenario scenario) {
            instance = ObjectCreateUtil.simplePrefabInstantiate(
                "Prefabs/ScenarioPicker/PickScenarioElement", parent, false);
            initImage(scenario.getImageName());
            initButton(scenario.getName());
            initLockButton(scenario.isAccessFree());
        }

        private void initLockButton(bool isScenarioOpen) {
            // The lock image stays visible for locked scenarios and is hidden only when access is
            // free.
            if (!isScenarioOpen) return;

            instance.transform.Find("ImageLock").gameObject.SetActive(false);
        }

        private void initImage(string imageName) {
            var imageComponent = instance.transform.Find("Image").gameObject.GetComponent<Image>();
            imageComponent.sprite = UnityEngine.Resources.Load<Sprite>("Images/Interface/MainScreen/ScenarioBackgrounds/" + imageName);
        }

        private void initButton(string name) {
            var button = instance.transform.Find("Image").gameObject.GetComponent<Button>();
            // The closure captures only the name, so the click looks the scenario up again through
            // GameControl rather than using this Scenario object.
            button.onClick.AddListener(() => {
                GameControl.showScenario(name);
                InterfaceControl.hideScenarioPickerPanel();
            });
        }
    }
}
