/*
 * Unity component that adds up physics-step time and calls StartRandomQuest once more than TIMEOUT
 * seconds have built up, counting only while pauseTimer is false.
 */
using System;
using System.Linq;
using System.Threading;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.MiniQuest.Structure;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Resources.Scripts.MiniQuest.Testing
{
    public class StartQuestRandomTime : MonoBehaviour
    {
        public float timeSinceLastQuest;

        public float TIMEOUT = 100;

        public int START_DELAY = 10;
        /// <summary>
        /// This starts as true, so the timer stays idle until something clears it.
        /// </summary>
        public bool pauseTimer = true;

        private System.Random random = new System.Random();

        [UsedImplicitly]
        void Start()
        {
            // Thread.Sleep takes milliseconds, so Start pauses for START_DELAY milliseconds.
            Thread.Sleep(START_DELAY);
        }

        [UsedImplicitly]
        void FixedUpdate()
        {
            if (!pauseTimer)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step length, so this sums
                // seconds of physics time.
                timeSinceLastQuest += Time.deltaTime;
                if (timeSinceLastQuest > TIMEOUT)
                {
                    StartRandomQuest();
                }
            }
        }

        public void StartRandomQuest()
        {
            var quests = MiniQuestCatalog.instance.questsMap.Values.ToList();
            var qCount = quests.Count;
            // The upper bound of Random.Next is exclusive, so the index lies between 0 and qCount
            // - 1. With no quests, Next(0, 0) returns 0.
            int currentQId = random.Next(0, qCount);
        }
    }
}
