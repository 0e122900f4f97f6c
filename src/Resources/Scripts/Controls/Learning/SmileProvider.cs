/* Для создания персонажа-помощника используем спрайты */

using UnityEngine;

namespace Resources.Scripts.Controls.Learning {
    /// <summary>
    /// Maps mascot expressions to sprites from the LearningSmileSprites sheet, for use on the
    /// tutorial panels.
    /// </summary>
    public class SmileProvider {

        /// <summary>
        /// Loaded once, when the class is first used, and searched by name on every call.
        /// </summary>
        private static Sprite[] sprites =  UnityEngine.Resources.LoadAll<Sprite>("Images/Interface/MainScreen/LearningSmileSprites");

        public static Sprite getSmileSprite(SmileEnum smile) {
            string spriteName;
            // defaultValue and any value not listed get the same sprite as full_smile.
            switch (smile) {
                case SmileEnum.wide_smile:
                    spriteName = "LearningSmileSprites_0";
                    break;
                case SmileEnum.smile:
                    spriteName = "LearningSmileSprites_1";
                    break;
                case SmileEnum.smile_blink:
                    spriteName = "LearningSmileSprites_2";
                    break;
                case SmileEnum.pokerFace:
                    spriteName = "LearningSmileSprites_3";
                    break;
                case SmileEnum.shock:
                    spriteName = "LearningSmileSprites_4";
                    break;
                case SmileEnum.upset:
                    spriteName = "LearningSmileSprites_5";
                    break;
                case SmileEnum.dontKnow:
                    spriteName = "LearningSmileSprites_6";
                    break;
                case SmileEnum.disgusting:
                    spriteName = "LearningSmileSprites_7";
                    break;
                case SmileEnum.boring:
                    spriteName = "LearningSmileSprites_8";
                    break;
                case SmileEnum.bigEyes:
                    spriteName = "LearningSmileSprites_12";
                    break;
                case SmileEnum.full_smile:
                    spriteName = "LearningSmileSprites_13";
                    break;
                case SmileEnum.teethSmile:
                    spriteName = "LearningSmileSprites_14";
                    break;
                case SmileEnum.mad:
                    spriteName = "LearningSmileSprites_15";
                    break;
                default: //случай defaultValue
                    spriteName = "LearningSmileSprites_13";
                    break;
            }
            
            // A linear search by sprite name, so the result does not depend on the order in which
            // LoadAll returns the sprites.
            for (var i = 0; i < sprites.Length; ++i) {
                if (sprites[i].name == spriteName) return sprites[i];
            }

            // If no sprite has the wanted name, the second loaded sprite is returned, whatever its
            // name is.
            return sprites[1]; // smile
        }
    }
}
