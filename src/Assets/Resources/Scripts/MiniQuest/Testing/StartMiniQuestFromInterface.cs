/*
 * Unity component exposing a quest name that can be set in the inspector; its Start hook is empty,
 * so attaching it does nothing at runtime.
 */
using System;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using Assets.Resources.Scripts.MiniQuest.Structure;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Resources.Scripts.MiniQuest.Testing
{
    public class StartMiniQuestFromInterface : MonoBehaviour
    {
        public string questName;

        [UsedImplicitly]
        void Start()
        {
        }
    }
}
