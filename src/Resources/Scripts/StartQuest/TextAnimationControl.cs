/*
 * Runs the intro text as a state machine driven by Update. animationInProgress gates all work,
 * hiding picks fade-out over fade-in, and timeCounter counts seconds down or up. Lines come from
 * StartQuestTextSource.getNextText until it returns an empty string, and then the TextPanel
 * animator's "hide" flag is set.
 */
using System;
using Assets.Resources.Scripts.Sources;
using Assets.Resources.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace Resources.Scripts.StartQuest {
    /// <summary>
    /// Fades intro lines in and out: each click fades the current line out over HIDE_TIME_SECONDS, then
    /// the next line fades in over APPEAR_TIME_SECONDS.
    /// </summary>
    public class TextAnimationControl : MonoBehaviour {
        private TextMeshProUGUI textObj;
        private const float HIDE_TIME_SECONDS = 1;
        private const float APPEAR_TIME_SECONDS = 3;
        private float timeCounter;
        private bool hiding;
        private bool animationInProgress;
        private bool panelClicked;
        private bool block;
        /// <summary>
        /// Only the first fade-out also sets the TextPanel animator's "flash" flag.
        /// </summary>
        private bool firstClick = true;

        void Start () {
            try {
                textObj = GameObject.Find ("StartingText").GetComponent<TextMeshProUGUI> ();
                // Starting at 1 second in the fade-in phase means the first line appears at alpha
                // 1/3 and reaches full opacity after 2 more seconds.
                timeCounter = HIDE_TIME_SECONDS;
                hiding = false;
                animationInProgress = true;
            } catch (Exception e) {
                SimpleLogger.CriticalError (e);
            }
        }

        /// <summary>
        /// A click during an animation is stored in panelClicked, and Update replays it once the
        /// animation finishes. A click while idle starts a fade-out.
        /// </summary>
        public void blackPanelClicked () {
            panelClicked = animationInProgress;
            if (animationInProgress) {
                return;
            }

            timeCounter = HIDE_TIME_SECONDS;
            hiding = true;
            animationInProgress = true;
        }

        void Update () {
            if (!animationInProgress) {
                if (!panelClicked) {
                    return;
                }

                blackPanelClicked ();
            }

            if (hiding) {
                if (firstClick) {
                    firstClick = false;
                    var textPanel = GameObject.Find ("TextPanel");
                    textPanel.GetComponent<Animator> ().SetBool ("flash", true);
                }

                timeCounter -= Time.deltaTime;

                if (timeCounter > 0) {
                    var currentTimeInAlpha = timeCounter / HIDE_TIME_SECONDS;
                    textObj.color = changeAlpfa (Color.white, currentTimeInAlpha);
                } else {
                    var text = StartQuestTextSource.getNextText ();
                    if (text != String.Empty) {
                        textObj.text = text;
                        hiding = false;
                        timeCounter = 0;
                    } else {
                        textObj.text = String.Empty;
                        var textPanel = GameObject.Find ("TextPanel");
                        textPanel.GetComponent<Animator> ().SetBool ("hide", true);
                    }
                }
            } else {
                timeCounter += Time.deltaTime;

                if (timeCounter < APPEAR_TIME_SECONDS) {
                    var currentTimeInAlpha = timeCounter / APPEAR_TIME_SECONDS;
                    textObj.color = changeAlpfa (Color.white, currentTimeInAlpha);
                } else {
                    textObj.color = changeAlpfa (Color.white, 1);
                    animationInProgress = false;
                }
            }
        }

        /// <summary>
        /// Copies the RGB channels and replaces alpha; white with 0.5 gives half-transparent white.
        /// </summary>
        private static Color changeAlpfa (Color color, float alpha) {
            Color newColor;
            newColor.a = alpha;
            newColor.b = color.b;
            newColor.r = color.r;
            newColor.g = color.g;
            return newColor;
        }
    }
}
