/*
 * At scene start, checks that scriptContainer is assigned and carries each required control
 * component. It throws on the first missing one, so a misconfigured scene fails at once.
 * Subclasses can override runChecks to change the list.
 */
using System;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.InterfaceObjects;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Resources.Scripts.GameObjects {
    public class ScriptContainerChecker : MonoBehaviour {
        public GameObject scriptContainer;
        
        [UsedImplicitly]
        void Start () {
            if (scriptContainer == null) {
                throw new Exception("No script container found");
            }
            
            runChecks();
        }

        protected virtual void runChecks() {
            check<MessageControl>();
            check<InterfaceControl>();
            check<PlayerLearning>();
            check<AnimStarter>();
            check<FPSDisplay>();
            check<AnalyticsClient>();
        }

        protected void check<T>() where T : Component {
            // Only the container object itself is searched, not its children.
            var component = scriptContainer.GetComponent<T>();
            if (component == null) {
                throw new Exception($"Not found {typeof(T).FullName} in {scriptContainer.name}");
            }
        }
    }
}
