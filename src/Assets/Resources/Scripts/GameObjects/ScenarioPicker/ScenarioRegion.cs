/*
 * One genre section of the scenario picker. It instantiates the region prefab, adds a
 * ScenarioElement under its Body for each scenario, and sets the header text from the genre.
 */
using System.Collections.Generic;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Scripts.GameObjects.ScenarioPicker {
    public class ScenarioRegion {
        private GameObject instance;
        private ScenarioGenreEnum genre;

        public ScenarioRegion(GameObject parent, ScenarioGenreEnum genre, List<Scenario> scenarios) {
            this.genre = genre;
            instance = ObjectCreateUtil.simplePrefabInstantiate(
                "Prefabs/ScenarioPicker/ScenarioRegion", parent, false);
            initScenarios(scenarios);
            initGenreText();
        }

        public void dispose() {
            // Destroying the region root also removes the scenario tiles, since they are children
            // of Body.
            UnityEngine.Object.Destroy(instance);
        }

        private void initScenarios(List<Scenario> scenarios) {
            var body = instance.transform.Find("Body").gameObject;
            foreach (var scenario in scenarios) {
                // The element object is not kept. It lives on only through its GameObject and the
                // click listener it registered.
                new ScenarioElement(body, scenario);
            }
        }

        private void initGenreText() {
            var valueText = instance.transform.Find("Header/Text").gameObject.GetComponent<Text>();
            valueText.text = GameStaticData.getGenreText(genre);
        }
    }
}
