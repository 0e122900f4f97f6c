/*
 * Static controller that builds the scenario picker: one region for each genre key in static data,
 * each filled with the scenarios of that genre. The picker root and its regions live in static
 * fields. init disposes any earlier picker first, so repeated calls replace the picker rather than
 * stacking copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using UnityEngine;

namespace Assets.Resources.Scripts.GameObjects.ScenarioPicker {
    public class ScenarioPickerControl {
        private static GameObject instance;
        private static List<ScenarioRegion> regions;

        public static void init(GameObject parent, List<Scenario> scenarios) {
            dispose();
            regions = new List<ScenarioRegion>();
            instance = ObjectCreateUtil.simplePrefabInstantiate(
                "Prefabs/ScenarioPicker/ScenarioPicker", parent, true);
            initScenarioRegions(scenarios);
        }

        public static void dispose() {
            // The null-conditional covers the first call, before regions exist. Regions are
            // disposed before the root they sit under is destroyed.
            regions?.ForEach(region => region.dispose());

            UnityEngine.Object.Destroy(instance);
        }

        private static void initScenarioRegions(List<Scenario> scenarios) {
            var parent = instance.transform.Find("Scroll").gameObject;
            // Regions follow the key order of SCENARIO_GENRE. A genre with no scenarios still gets
            // an empty region, and a scenario whose genre is not a key gets no tile.
            foreach (var scenarioGenre in GameStaticData.SCENARIO_GENRE.Keys) {
                var inRegionScenarios = scenarios
                    .FindAll(scenario => GameStaticData.getGenre(scenario.getName()) == scenarioGenre).ToList();
                regions.Add(new ScenarioRegion(parent, scenarioGenre, inRegionScenarios));
            }
        }
    }
}
