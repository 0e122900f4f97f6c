/*
 * Switches between the main scenario scene and one overlay scene loaded on top of it. pausingScene
 * records which overlay is open: pauseGameWithScene sets it, resumeMainScene uses it to unload the
 * overlay and then resets it, and getMainSceneCanvas uses it to pick a canvas. Pausing stops the
 * display timer and particle emission, and resuming turns them back on and rebuilds messages for
 * the scenario scene.
 */
using Resources.Scripts.GameObjects.InterfaceShortScripts.Particles;
using Assets.Resources.Scripts.Utils;
using Resources.Scripts.Controls;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Resources.Scripts.Controls
{
    public static class SceneControl
    {
        /// <summary>
        /// Holds ScenarioScene whenever no overlay is open, which makes getMainSceneCanvas fall
        /// back to "CanvasMain".
        /// </summary>
        public static TScenes pausingScene= TScenes.ScenarioScene;

        private static readonly GameObject mainCamera;
        /// <summary>
        /// Runs once, on the first use of the class, and finds the camera by name, so "Main Camera"
        /// must exist in a loaded scene at that moment or the cached reference stays null.
        /// </summary>
        static SceneControl(){
            mainCamera = GameObject.Find("Main Camera");


            ErrorUtil.isNotNull(mainCamera, "Main camera object not found!");
        }


        public static void pauseGameWithScene(TScenes scene)
        {
            GameControl.handleTimerOnDisplayChange(false);
            pausingScene = scene;

            // Additive mode keeps the scenario scene loaded underneath, so resuming only has to
            // unload this overlay.
            SceneManager.LoadScene(pausingScene.ToString(), LoadSceneMode.Additive);

            ParticleControl.stopEmitting();
        }

        
        public static void resumeMainScene()
        {

            mainCamera.SetActive(true);

            // Unloads by the stored name, so pausingScene must still hold the overlay here;
            // resetting it first would unload ScenarioScene instead.
            SceneManager.UnloadScene(pausingScene.ToString());
           
            pausingScene = TScenes.ScenarioScene;

            GameControl.handleTimerOnDisplayChange(true);


            MessageControl.instantiateForNewScene(TScenes.ScenarioScene);
            ParticleControl.startEmitting();
        }

        /// <summary>
        /// Maps the open overlay to its root canvas, for example "Shop" after
        /// pauseGameWithScene(ShopScene). Any other value, including ScenarioScene, maps to
        /// "CanvasMain". If the object is not found, the method logs an error and returns null.
        /// </summary>
        public static GameObject getMainSceneCanvas()
        {
            string canvasName;
            switch (pausingScene)
            {
                case TScenes.QuestScene:
                    canvasName = "CanvasMiniQuest";
                    break;
                case TScenes.ShopScene:
                    canvasName = "Shop";
                    break;
                case TScenes.RatingScene:
                    canvasName = "CanvasRating";
                    break;
                default:
                    canvasName = "CanvasMain";
                    break;
            }
            var canvasGameobject =  GameObject.Find(canvasName);
            if (canvasGameobject == null)
            {
                SimpleLogger.Error("Not found main scene object, with pausing scene: " + pausingScene);
            }

            return canvasGameobject;
        }
    }
}
